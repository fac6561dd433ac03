// Stands in for UnityEngine.MonoBehaviour (Invoke, InvokeRepeating, coroutines), YieldInstruction,
// WaitForSeconds and Coroutine. Scene runs them each frame (see ConsolePlayer.Frame).
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine;

public class MonoBehaviour : Behaviour
{
    [NonSerialized] internal bool awoken;
    [NonSerialized] internal bool started;

    public void Invoke(string methodName, float time)
    {
        Scene.invokes.Add(new Invocation { owner = this, name = methodName, due = Time.now + time, rate = -1 });
    }

    public void InvokeRepeating(string methodName, float time, float repeatRate)
    {
        // Unlike Unity, which throws for a negative or tiny positive repeat rate, this stub takes
        // any rate.
        Scene.invokes.Add(new Invocation { owner = this, name = methodName, due = Time.now + time, rate = repeatRate });
    }

    public void CancelInvoke() { CancelInvoke(null); }

    public void CancelInvoke(string methodName)
    {
        foreach (Invocation i in Scene.invokes)
        {
            if (i.owner == this && (methodName == null || i.name == methodName))
            {
                i.done = true;
            }
        }
        Scene.invokes.RemoveAll(i => i.done);
    }

    public bool IsInvoking(string methodName)
    {
        return Scene.invokes.Exists(i => i.owner == this && i.name == methodName && !i.done);
    }

    public Coroutine StartCoroutine(IEnumerator routine) { return Begin(routine, null); }

    public Coroutine StartCoroutine(string methodName, object value = null)
    {
        System.Reflection.MethodInfo m = Scene.Method(GetType(), methodName, value == null ? 0 : 1);
        if (m == null)
        {
            Debug.LogError("Coroutine '" + methodName + "' couldn't be started!");
            return null;
        }
        return Begin((IEnumerator)m.Invoke(this, value == null ? null : new[] { value }), methodName);
    }

    Coroutine Begin(IEnumerator routine, string methodName)
    {
        if (!go.activeInHierarchy)
        {
            Debug.LogError("Coroutine couldn't be started because the the game object '" + name + "' is inactive!");
            return null;
        }
        Coroutine c = new Coroutine { owner = this, name = methodName };
        c.stack.Push(routine);
        if (Scene.Advance(c))
        {
            Scene.coroutines.Add(c);
        }
        return c;
    }

    public void StopCoroutine(string methodName) { Stop(c => c.name == methodName); }
    public void StopCoroutine(Coroutine routine) { Stop(c => c == routine); }
    public void StopAllCoroutines() { Stop(c => true); }

    void Stop(Predicate<Coroutine> match)
    {
        foreach (Coroutine c in Scene.coroutines)
        {
            if (c.owner == this && match(c))
            {
                c.done = true;
            }
        }
    }
}

public class YieldInstruction
{
}

public sealed class WaitForSeconds : YieldInstruction
{
    internal readonly float seconds;

    public WaitForSeconds(float seconds) { this.seconds = seconds; }
}

public sealed class Coroutine : YieldInstruction
{
    internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
    internal MonoBehaviour owner;
    internal string name;
    internal bool done;
    internal object wait;
    internal double until;
}

internal sealed class Invocation
{
    internal MonoBehaviour owner;
    internal string name;
    internal double due;
    internal float rate;
    internal bool done;
}
