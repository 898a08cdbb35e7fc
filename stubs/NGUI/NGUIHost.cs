// Stand-in for NGUI: NGUITools, and NGUIHost, through which the host clicks, types and reads the widgets.
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

public static class NGUITools
{
    public static GameObject AddChild(GameObject parent, GameObject prefab)
    {
        GameObject go = UnityEngine.Object.Instantiate(prefab) as GameObject;
        Transform t = go.transform;
        t.parent = parent.transform;
        t.localPosition = Vector3.zero;
        t.localRotation = Quaternion.identity;
        t.localScale = Vector3.one;
        go.layer = parent.layer;
        return go;
    }

    public static void DestroyImmediate(UnityEngine.Object obj)
    {
        UnityEngine.Object.DestroyImmediate(obj);
    }
}

public static class NGUIHost
{
    public static void Drag(GameObject go, Vector2 delta)
    {
        go.SendMessage("OnPress", true, SendMessageOptions.DontRequireReceiver);
        go.SendMessage("OnDrag", delta, SendMessageOptions.DontRequireReceiver);
        go.SendMessage("OnPress", false, SendMessageOptions.DontRequireReceiver);
    }

    public static void Click(GameObject go)
    {
        UIToggle t = go.GetComponent<UIToggle>();
        if (t != null && t.enabled && (t.group == 0 || t.optionCanBeNone || !t.value)) t.value = !t.value;
        UIButton b = go.GetComponent<UIButton>();
        if (b != null && b.enabled) EventDelegate.Execute(b.onClick);
        UIEventListener listener = go.GetComponent<UIEventListener>();
        if (listener != null && listener.onClick != null) listener.onClick(go);
        go.SendMessage("OnClick", SendMessageOptions.DontRequireReceiver);
    }

    public static void Type(GameObject go, string text)
    {
        UIInput input = go.GetComponent<UIInput>();
        if (input != null)
        {
            input.value = text;
            EventDelegate.Execute(input.onSubmit);
        }
        UIPopupList popup = go.GetComponent<UIPopupList>();
        if (popup != null && popup.items.Contains(text)) popup.value = text;
        UISlider slider = go.GetComponent<UISlider>();
        float f;
        if (slider != null && float.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out f)) slider.value = f;
    }

    public static string Describe(GameObject go)
    {
        List<string> parts = new List<string>();
        UILabel label = go.GetComponent<UILabel>();
        if (label != null) parts.Add("\"" + label.text + "\"");
        UISprite sprite = go.GetComponent<UISprite>();
        if (sprite != null && !string.IsNullOrEmpty(sprite.spriteName)) parts.Add("sprite " + sprite.spriteName);
        UIImageButton image = go.GetComponent<UIImageButton>();
        if (image != null) parts.Add("image " + image.normalSprite);
        UIToggle toggle = go.GetComponent<UIToggle>();
        if (toggle != null) parts.Add(toggle.value ? "toggle on" : "toggle off");
        UISlider slider = go.GetComponent<UISlider>();
        if (slider != null) parts.Add("slider " + slider.value.ToString("0.###", CultureInfo.InvariantCulture));
        UIInput input = go.GetComponent<UIInput>();
        if (input != null) parts.Add("input \"" + input.value + "\"");
        UIPopupList popup = go.GetComponent<UIPopupList>();
        if (popup != null) parts.Add("popup \"" + popup.value + "\" of " + string.Join("|", popup.items));
        return parts.Count > 0 ? string.Join(", ", parts) : null;
    }
}
