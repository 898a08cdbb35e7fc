using System;
using System.Collections.Generic;
using UnityEngine;

public class TopologyApplicationGUI
{
    public TopOptMenu topOptMenu = new TopOptMenu();
    private List<Func<Vector3, bool>> menuPanels = new List<Func<Vector3, bool>>();

    public void AddMenuPanel(Func<Vector3, bool> isMenuPanel)
    {
        menuPanels.Add(isMenuPanel);
    }

    public bool IsMenuPanel(Vector3 mousePosition)
    {
        return mousePosition.x < topOptMenu.GetMenuWidth() || menuPanels.Exists(isMenuPanel => isMenuPanel(mousePosition));
    }

    public static Rect GetRect(Rect rect, float width, float height, float margin, float yOffset)
    {
        return new Rect(margin, margin + yOffset, rect.width * width - 2 * margin, rect.height * height - 2 * margin);
    }
}
