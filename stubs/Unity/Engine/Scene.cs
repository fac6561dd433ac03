// Stands in for the engine's scene and player loop internals: the root objects, Awake/Start/Update by
// reflection (private methods, most-derived wins), Invoke and coroutine scheduling, deferred Destroy,
// Instantiate's deep copy, and the stand-in's scene rules for serialized fields: when a MonoBehaviour is
// added, its unset public fields of an engine object type get a new child named after the field (arrays:
// a child named after the field holding ten elements), or an asset object outside the scene for fields
// named prefab*/fx* and Object-typed fields; Texture2D/Sprite fields get blank ones (depth-limited).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine;

internal static class Scene
{
    internal static readonly List<GameObject> roots = new List<GameObject>();
    internal static readonly List<MonoBehaviour> live = new List<MonoBehaviour>();
    internal static readonly List<Object> destroyQueue = new List<Object>();
    internal static readonly List<Invocation> invokes = new List<Invocation>();
    internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
    static readonly Dictionary<(Type, string, int), MethodInfo> methods = new Dictionary<(Type, string, int), MethodInfo>();
    const int FillDepth = 3;
    const BindingFlags Declared = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

    internal static void AddRoot(GameObject go)
    {
        roots.Add(go);
        go.sceneRoot = true;
    }

    internal static GameObject NewChild(GameObject parent, string name)
    {
        GameObject go = new GameObject(name, false);
        go.layer = parent.layer;
        go.depth = parent.depth;
        go.transform.parentT = parent.transform;
        parent.transform.children.Add(go.transform);
        return go;
    }

    internal static bool CanAdd(Type type)
    {
        return typeof(Component).IsAssignableFrom(type) && !type.IsAbstract && type != typeof(Transform)
            && type != typeof(Component) && type != typeof(Behaviour) && type != typeof(MonoBehaviour);
    }

    // Lifecycle

    internal static void Activate(GameObject go)
    {
        if (go.activeInHierarchy && go.inScene)
        {
            AwakeTree(go);
        }
    }

    static void AwakeTree(GameObject go)
    {
        if (!go.self || go.destroyed)
        {
            return;
        }
        foreach (Component c in go.components.ToArray())
        {
            MonoBehaviour mb = c as MonoBehaviour;
            if (!ReferenceEquals(mb, null) && !mb.awoken && !mb.destroyed)
            {
                Awake(mb);
            }
        }
        foreach (Transform child in go.transform.children.ToArray())
        {
            AwakeTree(child.go);
        }
    }

    // live: the awoken behaviours that have a Start or an Update
    internal static void Awake(MonoBehaviour mb)
    {
        mb.awoken = true;
        if (Method(mb.GetType(), "Start", 0) != null || Method(mb.GetType(), "Update", 0) != null)
        {
            live.Add(mb);
        }
        Call(mb, "Awake");
    }

    internal static bool Running(MonoBehaviour mb) { return !mb.destroyed && mb.enabled && mb.go.activeInHierarchy; }

    // Start of the behaviours enabled since; a frame begins with it, and input is handled after it
    internal static void StartPending()
    {
        foreach (MonoBehaviour mb in live.ToArray())
        {
            if (!mb.started && Running(mb))
            {
                mb.started = true;
                Call(mb, "Start");
            }
        }
    }

    internal static void Frame()
    {
        MonoBehaviour[] all = live.ToArray();
        StartPending();
        foreach (MonoBehaviour mb in all)
        {
            if (mb.started && Running(mb))
            {
                Call(mb, "Update");
            }
        }
        foreach (Invocation i in invokes.ToArray())
        {
            if (i.done || i.due > Time.now + 1e-4)
            {
                continue;
            }
            if (i.rate > 0)
            {
                i.due += i.rate;
            }
            else
            {
                i.done = true;
            }
            if (i.owner.destroyed)
            {
                i.done = true;
                continue;
            }
            MethodInfo m = Method(i.owner.GetType(), i.name, 0);
            if (m == null)
            {
                Debug.LogError("Trying to Invoke method: " + i.owner.GetType().Name + "." + i.name + " couldn't be called.");
                continue;
            }
            Guard(() => m.Invoke(i.owner, null));
        }
        invokes.RemoveAll(i => i.done);
        foreach (Coroutine c in coroutines.ToArray())
        {
            if (!c.done && (c.owner.destroyed || !c.owner.go.activeInHierarchy))
            {
                c.done = true;
            }
            if (!c.done && Ready(c))
            {
                Advance(c);
            }
        }
        coroutines.RemoveAll(c => c.done);
    }

    internal static void EndOfFrame()
    {
        Object[] queue = destroyQueue.ToArray();
        destroyQueue.Clear();
        foreach (Object o in queue)
        {
            DestroyNow(o);
        }
        live.RemoveAll(mb => mb.destroyed);
    }

    static void DestroyNow(Object o)
    {
        if (o.destroyed)
        {
            return;
        }
        GameObject go = o as GameObject;
        Component comp = o as Component;
        if (!ReferenceEquals(go, null))
        {
            // DestroyNow itself sends no OnDisable or OnDestroy to the behaviours it removes; they
            // are only flagged as destroyed. Unity calls these on awoken behaviours as they are
            // destroyed.
            go.transform.Detach();
            MarkDestroyed(go);
        }
        else if (!ReferenceEquals(comp, null))
        {
            // A Transform is left in place without any message; Unity refuses this too, but it
            // logs an error telling the caller to destroy the GameObject instead.
            if (!(comp is Transform))
            {
                comp.go.components.Remove(comp);
                comp.destroyed = true;
            }
        }
        else
        {
            o.destroyed = true;
        }
    }

    static void MarkDestroyed(GameObject go)
    {
        go.destroyed = true;
        foreach (Component c in go.components)
        {
            c.destroyed = true;
        }
        foreach (Transform child in go.transform.children)
        {
            MarkDestroyed(child.go);
        }
    }

    internal static void Reset()
    {
        foreach (GameObject go in roots)
        {
            MarkDestroyed(go);
            go.sceneRoot = false;
        }
        roots.Clear();
        live.Clear();
        destroyQueue.Clear();
        invokes.Clear();
        coroutines.Clear();
    }

    // Coroutines: a stack of IEnumerators (nested ones run inside their parent).

    internal static bool Advance(Coroutine c)
    {
        try
        {
            while (c.stack.Count > 0 && !c.done)
            {
                IEnumerator e = c.stack.Peek();
                if (!e.MoveNext())
                {
                    c.stack.Pop();
                    continue;
                }
                object y = e.Current;
                IEnumerator nested = y as IEnumerator;
                if (nested != null)
                {
                    c.stack.Push(nested);
                    continue;
                }
                c.wait = y;
                WaitForSeconds w = y as WaitForSeconds;
                if (w != null)
                {
                    c.until = Time.now + w.seconds;
                }
                return !c.done;
            }
        }
        catch (Exception e)
        {
            LogException(e);
        }
        c.done = true;
        return false;
    }

    static bool Ready(Coroutine c)
    {
        switch (c.wait)
        {
            case WaitForSeconds w:
                return Time.now + 1e-4 >= c.until;
            case Coroutine other:
                return other.done;
            case WWW www:
                return www.isDone;
            case AsyncOperation op:
                return op.isDone;
            default:
                return true;
        }
    }

    internal static void StopCoroutinesUnder(GameObject go)
    {
        foreach (Coroutine c in coroutines)
        {
            for (Transform t = c.owner.go.transform; !ReferenceEquals(t, null); t = t.parentT)
            {
                if (t.go == go)
                {
                    c.done = true;
                    break;
                }
            }
        }
    }

    // Methods by name (any visibility, most-derived wins) and calls that log exceptions as the engine does.

    internal static MethodInfo Method(Type type, string name, int args)
    {
        (Type, string, int) key = (type, name, args);
        MethodInfo found;
        if (methods.TryGetValue(key, out found))
        {
            return found;
        }
        for (Type t = type; found == null && t != null && t != typeof(MonoBehaviour); t = t.BaseType)
        {
            foreach (MethodInfo m in t.GetMethods(Declared))
            {
                if (m.Name == name && m.GetParameters().Length == args && !m.IsGenericMethodDefinition)
                {
                    found = m;
                    break;
                }
            }
        }
        methods[key] = found;
        return found;
    }

    internal static void Call(MonoBehaviour mb, string name)
    {
        MethodInfo m = Method(mb.GetType(), name, 0);
        if (m != null)
        {
            Guard(() => m.Invoke(mb, null));
        }
    }

    internal static void Send(GameObject go, string name, bool hasValue, object value)
    {
        if (!go.activeInHierarchy)
        {
            return;
        }
        // If no behaviour on the object has the method, nothing is logged. Unity's SendMessage,
        // with its default RequireReceiver option, logs an error that the message has no receiver.
        foreach (Component c in go.components.ToArray())
        {
            MonoBehaviour mb = c as MonoBehaviour;
            if (ReferenceEquals(mb, null) || mb.destroyed)
            {
                continue;
            }
            MethodInfo m = hasValue ? Method(mb.GetType(), name, 1) : null;
            if (m != null)
            {
                Guard(() => m.Invoke(mb, new object[] { value }));
                continue;
            }
            m = Method(mb.GetType(), name, 0);
            if (m != null)
            {
                Guard(() => m.Invoke(mb, null));
            }
        }
    }

    internal static void Guard(Action a)
    {
        try
        {
            a();
        }
        catch (Exception e)
        {
            LogException(e);
        }
    }

    internal static void LogException(Exception e) { Debug.LogError(Describe(e)); }

    internal static string Describe(Exception e)
    {
        while (e is TargetInvocationException && e.InnerException != null)
        {
            e = e.InnerException;
        }
        // where: the first frame outside System and the engine stand-in
        string[] frames = (e.StackTrace ?? "").Split('\n');
        string at = frames[0].Trim();
        foreach (string frame in frames)
        {
            string f = frame.Trim();
            if (!f.StartsWith("at System.") && !f.StartsWith("at UnityEngine.") && f.Length > 0)
            {
                at = f;
                break;
            }
        }
        return e.GetType().Name + ": " + e.Message + (at.Length > 0 ? " (" + at + ")" : "");
    }

    // Filling of unset serialized fields

    internal static void Fill(MonoBehaviour mb)
    {
        GameObject owner = mb.gameObject;
        if (owner.depth >= FillDepth)
        {
            return;
        }
        // A panel's widgets sit in its "Window", so that they hide with it.
        GameObject parent = mb.GetType().Name.EndsWith("Panel") ? mb.transform.Find("Window").gameObject : owner;
        foreach (FieldInfo f in mb.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public))
        {
            if (f.IsInitOnly || f.IsDefined(typeof(HideInInspector), true) || f.IsDefined(typeof(NonSerializedAttribute), true))
            {
                continue;
            }
            Type type = f.FieldType;
            bool asset = f.Name.StartsWith("prefab") || f.Name.StartsWith("fx") || type == typeof(Object);
            if (type.IsArray && Fillable(type.GetElementType()))
            {
                Array current = f.GetValue(mb) as Array;
                if (current != null && current.Length > 0)
                {
                    continue;
                }
                Type element = type.GetElementType();
                Array array = Array.CreateInstance(element, 10);
                GameObject holder = asset ? null : NewChild(parent, f.Name);
                for (int i = 0; i < 10; i++)
                {
                    string name = asset ? f.Name + i : element == typeof(GameObject) ? i.ToString() : char.ToUpperInvariant(f.Name[0]) + i.ToString();
                    array.SetValue(Make(element, holder, name, owner.depth + 1), i);
                }
                f.SetValue(mb, array);
            }
            else if (Fillable(type) && Object.IsNull(f.GetValue(mb) as Object))
            {
                f.SetValue(mb, Make(type, asset ? null : parent, f.Name, owner.depth + 1));
            }
        }
    }

    static bool Fillable(Type type)
    {
        return type == typeof(GameObject) || type == typeof(Object) || type == typeof(Texture) || type == typeof(Texture2D)
            || type == typeof(Sprite) || type == typeof(Transform) || CanAdd(type);
    }

    static Object Make(Type type, GameObject parent, string name, int depth)
    {
        if (type == typeof(Texture) || type == typeof(Texture2D))
        {
            return new Texture2D(2, 2) { name = name };
        }
        if (type == typeof(Sprite))
        {
            return new Sprite { name = name };
        }
        GameObject go = ReferenceEquals(parent, null) ? new GameObject(name, false) : NewChild(parent, name);
        go.depth = depth;
        if (type == typeof(GameObject) || type == typeof(Object))
        {
            return go;
        }
        if (type == typeof(Transform))
        {
            return go.transform;
        }
        return go.AddComponent(type);
    }

    // Instantiate: a deep copy of the hierarchy; fields copied, references into the copied tree remapped.

    internal static Object Clone(Object original)
    {
        GameObject go = original as GameObject;
        Component comp = original as Component;
        if (ReferenceEquals(go, null) && ReferenceEquals(comp, null))
        {
            Object copy = original.ShallowCopy();
            copy.name = original.name + "(Clone)";
            return copy;
        }
        GameObject source = ReferenceEquals(go, null) ? comp.go : go;
        Dictionary<object, object> map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
        GameObject root = CopyTree(source, null, map);
        root.name = source.name + "(Clone)";
        // The clone's root takes the original's world position but copies its local rotation and
        // scale. Unity's Instantiate also gives the clone the original's world rotation.
        root.transform.localPosition = source.transform.position;
        foreach (KeyValuePair<object, object> pair in map)
        {
            if (pair.Key is Component && !(pair.Key is Transform))
            {
                CopyFields(pair.Key, pair.Value, map);
            }
        }
        AddRoot(root);
        Activate(root);
        return (Object)map[original];
    }

    static GameObject CopyTree(GameObject source, Transform parent, Dictionary<object, object> map)
    {
        GameObject go = new GameObject(source.name, false);
        go.self = source.self;
        go.layer = source.layer;
        go.depth = source.depth;
        map[source] = go;
        map[source.transform] = go.transform;
        go.transform.localPosition = source.transform.localPosition;
        go.transform.localScale = source.transform.localScale;
        go.transform.localRotation = source.transform.localRotation;
        if (!ReferenceEquals(parent, null))
        {
            go.transform.parentT = parent;
            parent.children.Add(go.transform);
        }
        foreach (Component c in source.components)
        {
            if (!(c is Transform) && !c.destroyed)
            {
                Component copy = (Component)Activator.CreateInstance(c.GetType(), true);
                copy.go = go;
                go.components.Add(copy);
                map[c] = copy;
            }
        }
        foreach (Transform child in source.transform.children)
        {
            if (!child.go.destroyed)
            {
                CopyTree(child.go, go.transform, map);
            }
        }
        return go;
    }

    static void CopyFields(object source, object copy, Dictionary<object, object> map)
    {
        // Every declared field up to Component is copied unless it is marked NonSerialized, and
        // this includes private fields. Unity's Instantiate copies only serialized fields (public
        // or SerializeField) and leaves the others at their initializer values.
        for (Type t = source.GetType(); t != typeof(Component); t = t.BaseType)
        {
            foreach (FieldInfo f in t.GetFields(Declared))
            {
                if (!f.IsDefined(typeof(NonSerializedAttribute), true))
                {
                    f.SetValue(copy, CopyValue(f.GetValue(source), f.GetValue(copy), map));
                }
            }
        }
    }

    // Engine objects are remapped; arrays and lists are copied; value types and strings kept; other
    // objects (delegates, dictionaries...) stay as the new component's own initializer made them.
    static object CopyValue(object value, object fresh, Dictionary<object, object> map)
    {
        object mapped;
        if (value == null || value is string || value.GetType().IsValueType)
        {
            return value;
        }
        if (value is Object)
        {
            return map.TryGetValue(value, out mapped) ? mapped : value;
        }
        if (value is Array array)
        {
            Array copy = (Array)array.Clone();
            for (int i = 0; i < copy.Length; i++)
            {
                object e = copy.GetValue(i);
                if (e is Object && map.TryGetValue(e, out mapped))
                {
                    copy.SetValue(mapped, i);
                }
            }
            return copy;
        }
        if (value is IList list && value.GetType().IsGenericType && value.GetType().GetGenericTypeDefinition() == typeof(List<>))
        {
            IList copy = (IList)Activator.CreateInstance(value.GetType());
            foreach (object e in list)
            {
                copy.Add(e is Object && map.TryGetValue(e, out mapped) ? mapped : e);
            }
            return copy;
        }
        // An instance of a Serializable class is not deep-copied as Unity would copy it. The clone
        // keeps the object its own initializer made, or shares the original's object when that
        // initializer left the field null.
        return fresh ?? (value is Delegate ? null : value);
    }
}
