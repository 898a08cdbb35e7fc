using UnityEngine;

public class TopologySelector : MonoBehaviour
{
    public TopologyApplication topologyApplication;
    public GameObject loadPrefab;
    public GameObject slidingSupportPrefab;
    public GameObject fixedSupportPrefab;
    public GameObject grid;
    private SKStateMachine<TopologySelector> stateMachine;
    private string error;
    private float errorTime;

    private void Awake()
    {
        topologyApplication.topOptModel.OnComponentCreated += HandleOnComponentCreated;
    }

    private void Start()
    {
        stateMachine = new SKStateMachine<TopologySelector>(this, new SelectionNoneState());
    }

    private void Update()
    {
        stateMachine.update(Time.deltaTime);
    }

    private void OnGUI()
    {
        GUI.Label(new Rect(topologyApplication.topologyApplicationGUI.topOptMenu.GetMenuWidth(), Screen.height - 30, 400, 30), Time.time < errorTime ? error : SelectionStateAbstract.selectionText);
    }

    private void HandleOnComponentCreated(ModelComponent component)
    {
        ModelComponentSupport support = component as ModelComponentSupport;
        GameObject prefab = support == null ? loadPrefab : support.fixedSupport ? fixedSupportPrefab : slidingSupportPrefab;
        TopologyComponent topComponent = (Instantiate(prefab, Vector3.zero, Quaternion.identity) as GameObject).GetComponent<TopologyComponent>();
        topComponent.ModelComponent = component;
        topComponent.GravityLoad = support == null && ((ModelComponentLoad)component).Gravity;
        SelectionStateAbstract.topComponent = topComponent;
    }

    public void AddNewComponent()
    {
        Menu tool = GetSelectedTool();
        Vec2i position = SelectionStateAbstract.GetCoordinates(Camera.main.ScreenToWorldPoint(Input.mousePosition));
        if (tool == Menu.ADD_LOAD_INDEX || tool == Menu.ADD_LOAD_GRAVITY_INDEX)
        {
            topologyApplication.topOptModel.CreateLoad(position, 90, tool == Menu.ADD_LOAD_GRAVITY_INDEX);
        }
        else
        {
            topologyApplication.topOptModel.CreateSupport(position, 0, tool == Menu.ADD_FIXED_SUPPORT_INDEX);
        }
    }

    public void DeleteComponent(TopologyComponent component)
    {
        topologyApplication.topOptModel.DeleteComponent(component.ModelComponent);
        Destroy(component.gameObject);
    }

    public bool DeletePassive(Vector3 position)
    {
        return GetPassiveTextureUpdater().DeleteFloodFill(SelectionStateAbstract.GetCoordinates(position)).Count > 0;
    }

    public PassiveTextureUpdater GetPassiveTextureUpdater()
    {
        return topologyApplication.passiveTextureUpdater;
    }

    public void SetGridVisible(bool visible)
    {
        grid.SetActive(visible);
    }

    public bool IsMenuPanel(Vector3 mousePosition)
    {
        return topologyApplication.topologyApplicationGUI.IsMenuPanel(mousePosition);
    }

    public Menu GetSelectedTool()
    {
        return topologyApplication.selectedTool;
    }

    public bool CanCreateNewLoad()
    {
        return topologyApplication.topOptModel.Loads.Count < 6;
    }

    public void SetError(string error)
    {
        this.error = error;
        errorTime = Time.time + 3;
    }
}
