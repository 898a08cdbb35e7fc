// Stand-in for NGUI: the widgets (labels, sprites, panels, layout); nothing is drawn, they keep their values.
using System.Collections.Generic;
using UnityEngine;

public class UIWidget : MonoBehaviour
{
    public enum Pivot { Top = 1, Left = 3, Center, Right, Bottom = 7 }

    public Color color = Color.white;
    public Pivot rawPivot = Pivot.Center;
    public int width = 100;
    public int height = 100;

    public Vector2 pivotOffset
    {
        get { return new Vector2((int)rawPivot % 3 * 0.5f, 1f - (int)rawPivot / 3 * 0.5f); }
    }

    public void SetDimensions(int w, int h)
    {
        width = w;
        height = h;
    }

    public void SetRect(float x, float y, float w, float h)
    {
        Vector2 po = pivotOffset;
        width = Mathf.RoundToInt(w);
        height = Mathf.RoundToInt(h);
        transform.localPosition = new Vector3(x + po.x * w, y + po.y * h, transform.localPosition.z);
    }

    public void MarkAsChanged() { }
    public void SetDirty() { }
}

public class UIBasicSprite : UIWidget
{
    public enum Flip { Nothing, Horizontally, Vertically }

    public Flip flip = Flip.Nothing;
}

public class UISprite : UIBasicSprite
{
    public UIAtlas atlas;
    public string spriteName;

    public UISpriteData GetAtlasSprite()
    {
        return atlas != null ? atlas.GetSprite(spriteName) : null;
    }
}

public class UISpriteData
{
    public string name;
    public int x, y, width, height;
}

public class UIAtlas : MonoBehaviour
{
    public Material spriteMaterial;
    public List<UISpriteData> spriteList = new List<UISpriteData>();

    public UISpriteData GetSprite(string name)
    {
        return spriteList.Find(s => s.name == name);
    }

    public void MarkAsChanged() { }
}

public class UILabel : UIWidget
{
    public string text = "";
}

public class UIPanel : MonoBehaviour { }

public class UIAnchor : MonoBehaviour { }

public class UICamera : MonoBehaviour { }

public class UIRoot : MonoBehaviour
{
    public int manualHeight;

    public float pixelSizeAdjustment
    {
        get { return manualHeight > 0 ? (float)manualHeight / Screen.height : 1f; }
    }
}

public class UIGrid : MonoBehaviour
{
    public int maxPerLine;
    public float cellWidth = 200f;
    public float cellHeight = 200f;

    public void Reposition()
    {
        for (int i = 0; i < transform.childCount; i++)
        {
            int x = maxPerLine > 0 ? i % maxPerLine : i;
            int y = maxPerLine > 0 ? i / maxPerLine : 0;
            transform.GetChild(i).localPosition = new Vector3(x * cellWidth, -y * cellHeight, 0f);
        }
    }
}

public class UIScrollView : MonoBehaviour
{
    public void ResetPosition() { }
}
