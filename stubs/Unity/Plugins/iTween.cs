// Stand-in for the iTween plug-in: one iTween component per tween on the target, running in Update over game time.
using System.Collections;
using UnityEngine;

public class iTween : MonoBehaviour
{
    public enum EaseType { linear, easeInQuad, easeOutQuad, easeInOutQuad, easeInCubic, easeOutCubic, easeInOutCubic,
        easeInSine, easeOutSine, easeInOutSine, easeOutExpo }
    public enum LoopType { none, loop, pingPong }

    string type;
    Hashtable args;
    float time = 1f, delayLeft, elapsed;
    bool isLocal, started, pingPong;
    EaseType ease = EaseType.easeOutExpo;
    Vector3 from, to;

    public static Hashtable Hash(params object[] args)
    {
        Hashtable table = new Hashtable();
        // With an odd number of arguments, the last key is dropped silently. iTween's Hash logs an
        // error and returns null.
        for (int i = 0; i + 1 < args.Length; i += 2) table[args[i]] = args[i + 1];
        return table;
    }

    public static void MoveTo(GameObject target, Hashtable args) { Launch(target, args, "move"); }
    public static void RotateTo(GameObject target, Hashtable args) { Launch(target, args, "rotate"); }
    public static void ScaleTo(GameObject target, Vector3 scale, float time) { ScaleTo(target, Hash("scale", scale, "time", time)); }
    public static void ScaleTo(GameObject target, Hashtable args) { Launch(target, args, "scale"); }

    /// <summary>
    /// Only time, delay, islocal, easetype and looptype are read. Keys such as speed, the other
    /// callbacks and ignoretimescale have no effect, and a loop looptype plays once and then
    /// completes.
    /// </summary>
    static void Launch(GameObject target, Hashtable args, string type)
    {
        Hashtable lower = new Hashtable();
        foreach (DictionaryEntry e in args) lower[e.Key.ToString().ToLowerInvariant()] = e.Value;
        iTween tween = target.AddComponent<iTween>();
        tween.type = type;
        tween.args = lower;
        if (lower.Contains("time")) tween.time = Number(lower["time"]);
        if (lower.Contains("delay")) tween.delayLeft = Number(lower["delay"]);
        tween.isLocal = lower.Contains("islocal") && (bool)lower["islocal"];
        if (lower.Contains("easetype")) tween.ease = (EaseType)System.Enum.Parse(typeof(EaseType), lower["easetype"].ToString(), true);
        tween.pingPong = lower.Contains("looptype") && lower["looptype"].ToString() == "pingPong";
    }

    static float Number(object value) { return System.Convert.ToSingle(value, System.Globalization.CultureInfo.InvariantCulture); }

    Vector3 Current
    {
        get
        {
            if (type == "move") return isLocal ? transform.localPosition : transform.position;
            if (type == "rotate") return transform.localEulerAngles;
            return transform.localScale;
        }
        set
        {
            if (type == "move") { if (isLocal) transform.localPosition = value; else transform.position = value; }
            else if (type == "rotate") transform.localEulerAngles = value;
            else transform.localScale = value;
        }
    }

    // Rotations are local Euler angles here.
    // Starts after the delay: the target is the full vector key (position/rotation/scale) or the x/y/z keys over the current value.
    void Begin()
    {
        started = true;
        // A newer tween of the same kind on the object takes over from older ones.
        foreach (Component c in gameObject.components)
            if (c is iTween other && other != this && other.started && other.type == type) Destroy(other);
        from = Current;
        string key = type == "move" ? "position" : type == "rotate" ? "rotation" : "scale";
        to = args.Contains(key) ? (Vector3)args[key] : from;
        if (args.Contains("x")) to.x = Number(args["x"]);
        if (args.Contains("y")) to.y = Number(args["y"]);
        if (args.Contains("z")) to.z = Number(args["z"]);
    }

    void Update()
    {
        float dt = Time.deltaTime;
        if (!started)
        {
            delayLeft -= dt;
            if (delayLeft > 0f) return;
            dt = -delayLeft;
            Begin();
        }
        elapsed += dt;
        float p = time > 0f ? elapsed / time : 1f;
        if (pingPong)
        {
            int n = (int)p;
            p = n % 2 == 0 ? p - n : 1f - (p - n);
        }
        else if (p > 1f) p = 1f;
        float f = Ease(p);
        // Rotation angles blend linearly, so going from 350 to 10 degrees sweeps back 340 degrees.
        // iTween's RotateTo takes the shorter 20-degree turn instead.
        Current = new Vector3(from.x + (to.x - from.x) * f, from.y + (to.y - from.y) * f, from.z + (to.z - from.z) * f);
        if (pingPong || p < 1f) return;
        if (args.Contains("oncomplete"))
        {
            GameObject target = args.Contains("oncompletetarget") ? (GameObject)args["oncompletetarget"] : gameObject;
            if (args.Contains("oncompleteparams")) target.SendMessage((string)args["oncomplete"], args["oncompleteparams"]);
            else target.SendMessage((string)args["oncomplete"]);
        }
        Destroy(this);
    }

    float Ease(float t)
    {
        const float halfPi = (float)(System.Math.PI / 2);
        switch (ease)
        {
            case EaseType.easeInQuad: return t * t;
            case EaseType.easeOutQuad: return t * (2f - t);
            case EaseType.easeInOutQuad: return t < 0.5f ? 2f * t * t : 1f - 2f * (1f - t) * (1f - t);
            case EaseType.easeInCubic: return t * t * t;
            case EaseType.easeOutCubic: return 1f - (1f - t) * (1f - t) * (1f - t);
            case EaseType.easeInOutCubic: return t < 0.5f ? 4f * t * t * t : 1f - 4f * (1f - t) * (1f - t) * (1f - t);
            case EaseType.easeInSine: return 1f - (float)System.Math.Cos(t * halfPi);
            case EaseType.easeOutSine: return (float)System.Math.Sin(t * halfPi);
            case EaseType.easeInOutSine: return (1f - (float)System.Math.Cos(t * 2f * halfPi)) / 2f;
            case EaseType.easeOutExpo: return t >= 1f ? 1f : 1f - (float)System.Math.Pow(2, -10 * t);
            default: return t;
        }
    }
}
