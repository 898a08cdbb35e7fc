using System.Collections.Generic;
using UnityEngine;

public class PassiveTextureUpdater : MonoBehaviour
{
    private class PassiveFloodFill : FloodFill<PassiveElementType>
    {
        public PassiveTextureUpdater updater;

        public override PassiveElementType GetElement(Vec2i p)
        {
            return updater.GetElement(p);
        }

        public override bool IsValid(Vec2i p)
        {
            return updater.passiveElements.isValid(p);
        }
    }

    private static Color[] colors = { new Color(0f, 0f, 0f, 0f), new Color(1f, 0f, 0f, 0.5f), new Color(0f, 0f, 1f, 0.5f) };

    public PassiveElements passiveElements;
    public bool FadeAnimation;
    public Renderer topLayer;
    private Texture2D texture;
    private Texture2D topTexture;

    private void Start()
    {
        int subdivisions = passiveElements.Subdivisions;
        transform.localScale = new Vector3(passiveElements.Width * subdivisions, passiveElements.Height * subdivisions, 1);
        transform.position = new Vector3(transform.localScale.x * 0.5f, transform.localScale.y * 0.5f, transform.position.z);
        texture = CreateTexture(renderer);
        topTexture = CreateTexture(topLayer);
        SetTopLayerEnabled(false);
    }

    private Texture2D CreateTexture(Renderer target)
    {
        Texture2D t = new Texture2D(passiveElements.Width, passiveElements.Height, TextureFormat.ARGB32, false);
        t.filterMode = FilterMode.Point;
        t.SetPixels(new Color[passiveElements.Width * passiveElements.Height]);
        t.Apply();
        target.material.mainTexture = t;
        return t;
    }

    public PassiveElementType GetElement(Vec2i p)
    {
        return passiveElements.isValid(p) ? (PassiveElementType)((int)passiveElements.GetElement(p) & 0b11) : PassiveElementType.None;
    }

    public void SetElement(Vec2i p, PassiveElementType type)
    {
        if (passiveElements.isValid(p))
        {
            passiveElements.SetElement(p, type);
            texture.SetPixel(p.x, p.y, colors[(int)type]);
            texture.Apply();
        }
    }

    public void SetElements(List<Vec2i> elements, PassiveElementType type)
    {
        foreach (Vec2i p in elements)
        {
            SetElement(p, type);
        }
    }

    public List<Vec2i> DeleteFloodFill(Vec2i p)
    {
        PassiveElementType type = GetElement(p);
        List<Vec2i> elements = type == PassiveElementType.None ? new List<Vec2i>() : new PassiveFloodFill { updater = this }.Fill(p, type);
        SetElements(elements, PassiveElementType.None);
        return elements;
    }

    public void SetTopContent(List<Vec2i> elements, Vec2i delta, PassiveElementType type)
    {
        foreach (Vec2i p in elements)
        {
            if (passiveElements.isValid(p + delta))
            {
                topTexture.SetPixel(p.x + delta.x, p.y + delta.y, colors[(int)type]);
            }
        }
        topTexture.Apply();
    }

    public void SetTopLayerEnabled(bool enabled)
    {
        topLayer.enabled = enabled;
    }

    public void ForceSetDeselected()
    {
        topTexture.SetPixels(new Color[passiveElements.Width * passiveElements.Height]);
        topTexture.Apply();
    }
}
