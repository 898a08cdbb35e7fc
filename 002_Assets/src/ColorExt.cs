using UnityEngine;

// Jet colour map: 0 dark blue, 0.5 green-yellow, 1 dark red.
public static class ColorExt
{
    public static Color GetJetColor(float v)
    {
        v = Mathf.Clamp01(v);
        return new Color(Jet(v - 0.75f), Jet(v - 0.5f), Jet(v - 0.25f));
    }

    static float Jet(float d)
    {
        return Mathf.Clamp01(1.5f - 4f * Mathf.Abs(d));
    }
}
