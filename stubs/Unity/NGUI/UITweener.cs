// Stand-in for NGUI's UITweener and TweenPosition: tweens run in Update over game time (Time.deltaTime).
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Playback is one-shot only. NGUI's Loop and PingPong styles, its animation curve and its Bounce
/// easings are absent here.
/// </summary>
public abstract class UITweener : MonoBehaviour
{
    public enum Method { Linear, EaseIn, EaseOut, EaseInOut }

    public Method method = Method.Linear;
    public float duration = 1f;
    public float delay;
    public List<EventDelegate> onFinished = new List<EventDelegate>();
    float mFactor;
    float mDirection = 1f;
    float mDelayLeft = -1f;

    public float tweenFactor { get { return mFactor; } set { mFactor = System.Math.Clamp(value, 0f, 1f); Sample(); } }

    public void SetOnFinished(EventDelegate.Callback del)
    {
        onFinished.Clear();
        EventDelegate.Add(onFinished, del);
    }

    public void PlayForward() { Play(true); }
    public void PlayReverse() { Play(false); }

    public void Play(bool forward)
    {
        mDirection = forward ? 1f : -1f;
        mDelayLeft = delay;
        enabled = true;
    }

    public void ResetToBeginning()
    {
        mDelayLeft = delay;
        tweenFactor = mDirection < 0f ? 1f : 0f;
    }

    void Update()
    {
        float dt = Time.deltaTime;
        if (mDelayLeft < 0f) mDelayLeft = delay;
        if (mDelayLeft > 0f)
        {
            mDelayLeft -= dt;
            if (mDelayLeft > 0f) return;
            dt = -mDelayLeft;
        }
        mFactor += mDirection * (duration > 0f ? dt / duration : 1f);
        bool finished = mDirection > 0f ? mFactor >= 1f : mFactor <= 0f;
        tweenFactor = mFactor;
        if (!finished) return;
        mDelayLeft = -1f;
        enabled = false;
        EventDelegate.Execute(onFinished);
    }

    void Sample()
    {
        float f = mFactor;
        const float pi = (float)System.Math.PI;
        if (method == Method.EaseIn) f = 1f - (float)System.Math.Sin(0.5f * pi * (1f - f));
        else if (method == Method.EaseOut) f = (float)System.Math.Sin(0.5f * pi * f);
        else if (method == Method.EaseInOut) f = f - (float)System.Math.Sin(2f * pi * f) / (2f * pi);
        OnUpdate(f);
    }

    protected abstract void OnUpdate(float factor);

    protected static Vector3 Lerp(Vector3 a, Vector3 b, float t)
    {
        return new Vector3(a.x + (b.x - a.x) * t, a.y + (b.y - a.y) * t, a.z + (b.z - a.z) * t);
    }
}

public class TweenPosition : UITweener
{
    public Vector3 from;
    public Vector3 to;
    public bool worldSpace;

    public Vector3 value
    {
        get { return worldSpace ? transform.position : transform.localPosition; }
        set { if (worldSpace) transform.position = value; else transform.localPosition = value; }
    }

    protected override void OnUpdate(float factor) { value = Lerp(from, to, factor); }

    /// <summary>
    /// NGUI's Begin clears onFinished, but here the existing list is kept. A duration of zero or
    /// less does not jump to pos at once as in NGUI; the move completes on the next Update.
    /// </summary>
    public static TweenPosition Begin(GameObject go, float duration, Vector3 pos, bool worldSpace)
    {
        TweenPosition comp = NGUIConsole.Peek<TweenPosition>(go);
        if (comp == null) comp = go.AddComponent<TweenPosition>();
        comp.worldSpace = worldSpace;
        comp.from = comp.value;
        comp.to = pos;
        comp.duration = duration;
        comp.Play(true);
        comp.tweenFactor = 0f;
        return comp;
    }
}
