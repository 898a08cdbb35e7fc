using System.Collections.Generic;

public static class PixelLine
{
    public static IEnumerable<Vec2i> GetPointsOnLine(Vec2i from, Vec2i to, bool includeEnd)
    {
        List<Vec2i> points = new List<Vec2i>();
        new Line1Painter<bool>((point, t) => { points.Add(point); return true; }).DrawLine(from, to, 1, true);
        if (!includeEnd)
        {
            points.RemoveAt(points.Count - 1);
        }
        return points;
    }
}
