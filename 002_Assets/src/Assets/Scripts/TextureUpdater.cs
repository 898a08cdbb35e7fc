using UnityEngine;

public class TextureUpdater : MonoBehaviour
{
    public Texture2D texture;
    public int textureWidth;
    public int textureHeight;
    public Rect textureCoordinates = new Rect(0, 0, 1, 1);
    private TopOptModel model;

    public TopOptModel Model
    {
        set
        {
            model = value;
            UpdateSize();
        }
    }

    public void SetMeshRendererEnabled(bool enabled)
    {
        renderer.enabled = enabled;
    }

    private void UpdateSize()
    {
        int subdivisions = model.Ndopt * model.Ndvis;
        textureWidth = model.OptResolution.x * subdivisions;
        textureHeight = model.OptResolution.y * subdivisions;
        Destroy(texture);
        texture = new Texture2D(textureWidth, textureHeight, TextureFormat.ARGB32, false);
        texture.filterMode = FilterMode.Point;
        renderer.material.mainTexture = texture;
        transform.localScale = new Vector3(textureWidth, textureHeight, 1);
        transform.position = new Vector3(textureWidth * 0.5f, textureHeight * 0.5f, transform.position.z);
    }

    public void UpdateTexture(PassiveElements passiveElements)
    {
        UpdateSize();
        int subdivisions = passiveElements.Subdivisions;
        Color[] pixels = new Color[textureWidth * textureHeight];
        for (int i = 0; i < pixels.Length; i++)
        {
            Vec2i element = new Vec2i(i % textureWidth / subdivisions, i / textureWidth / subdivisions);
            pixels[i] = passiveElements.GetElement(element) == PassiveElementType.PassiveVoid ? new Color(0f, 0f, 0f, 0f) : Color.white;
        }
        texture.SetPixels(pixels);
        texture.Apply();
    }
}
