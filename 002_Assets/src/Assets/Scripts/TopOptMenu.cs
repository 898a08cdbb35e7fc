using System;
using UnityEngine;

public class TopOptMenu
{
    public event Action<Menu> menuSelected = delegate { };

    public float GetMenuWidth()
    {
        return 160;
    }

    public void OnGUI()
    {
        float buttonHeight = Screen.height / 15f;
        foreach (Menu menu in Enum.GetValues(typeof(Menu)))
        {
            if (GUI.Button(new Rect(0, (int)menu * buttonHeight, GetMenuWidth(), buttonHeight), menu.ToString().Replace("_INDEX", "")))
            {
                menuSelected(menu);
            }
        }
    }
}
