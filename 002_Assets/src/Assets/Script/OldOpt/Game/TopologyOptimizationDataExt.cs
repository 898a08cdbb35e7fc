// Flat layout for the native solvers: positionX, positionY, directionX, directionY, loadId per component.
public static class TopologyOptimizationDataExt
{
    public static float[] SerializeToFloat(this TopologyOptimizationComponentData[] data)
    {
        float[] res = new float[data.Length * 5];
        for (int i = 0; i < data.Length; i++)
        {
            res[i * 5] = data[i].positionX;
            res[i * 5 + 1] = data[i].positionY;
            res[i * 5 + 2] = data[i].directionX;
            res[i * 5 + 3] = data[i].directionY;
            res[i * 5 + 4] = data[i].loadId;
        }
        return res;
    }
}
