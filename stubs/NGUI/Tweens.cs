// Stand-in for NGUI: the tweens, which run once over their duration and then disable themselves.
using UnityEngine;

public class UITweener : MonoBehaviour
{
    public float duration = 1f;
    float mFactor;

    protected void Update()
    {
        mFactor += duration > 0f ? Time.deltaTime / duration : 1f;
        Sample(Mathf.Clamp01(mFactor));
        if (mFactor < 1f) return;
        mFactor = 0f;
        enabled = false;
    }

    protected virtual void Sample(float factor) { }
}

public class TweenPosition : UITweener
{
    public Vector3 from;
    public Vector3 to;

    public Vector3 value
    {
        get { return transform.localPosition; }
        set { transform.localPosition = value; }
    }

    protected override void Sample(float factor)
    {
        value = Vector3.Lerp(from, to, factor);
    }
}

public class TweenAlpha : UITweener { }
