using UnityEngine;

public class ScaledLoad : MonoBehaviour
{
    private TopologyComponent load;

    public void LoadSelected(TopologyComponent load)
    {
        this.load = load;
        load.SetSelected(true);
    }

    public void LoadDeselected()
    {
        load.SetSelected(false);
        load = null;
    }

    private void OnGUI()
    {
        if (load != null)
        {
            GUI.Label(new Rect(Screen.width - 200, 0, 200, 30), "Load magnitude " + ((ModelComponentLoad)load.ModelComponent).LoadMagnitude);
        }
    }
}
