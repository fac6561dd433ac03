// Stands in for UnityEngine.GameObject: components, activity, look-ups by path, SendMessage. A new
// GameObject is a root of the scene; objects made for assets (prefabs, placeholders) are outside it.
// Scene rules of the stand-in: GetComponent<T>() adds a T when there is none (concrete T only);
// GetComponentInChildren<T>() falls back to GetComponent<T>(); GetComponentsInChildren<T>() that finds
// none makes ten children holding a T. GameObject.Find only finds.
using System;
using System.Collections.Generic;

namespace UnityEngine;

public enum SendMessageOptions
{
    RequireReceiver,
    DontRequireReceiver
}

public sealed class GameObject : Object
{
    internal readonly List<Component> components = new List<Component>();
    internal bool self = true;
    internal bool sceneRoot;
    internal int depth;
    readonly Transform trans;

    public GameObject() : this("New Game Object")
    {
    }

    public GameObject(string name) : this(name, true)
    {
    }

    internal GameObject(string name, bool inScene)
    {
        this.name = name;
        trans = new Transform();
        trans.go = this;
        components.Add(trans);
        if (inScene)
        {
            Scene.AddRoot(this);
        }
    }

    public Transform transform { get { return trans; } }
    public GameObject gameObject { get { return this; } }
    /// <summary>
    /// Any int is kept here, while Unity accepts only layers 0 to 31.
    /// </summary>
    public int layer { get; set; }
    public bool activeSelf { get { return self; } }

    public bool activeInHierarchy
    {
        get { return self && (ReferenceEquals(trans.parentT, null) || trans.parentT.go.activeInHierarchy); }
    }

    internal bool inScene
    {
        get { return ReferenceEquals(trans.parentT, null) ? sceneRoot : trans.parentT.go.inScene; }
    }

    public void SetActive(bool value)
    {
        if (self == value)
        {
            return;
        }
        self = value;
        if (value)
        {
            Scene.Activate(this);
        }
        else
        {
            Scene.StopCoroutinesUnder(this);
        }
    }

    public T GetComponent<T>() { return (T)(object)GetComponent(typeof(T)); }

    public Component GetComponent(Type type)
    {
        Component c = Existing(type);
        if (ReferenceEquals(c, null) && Scene.CanAdd(type))
        {
            c = AddComponent(type);
        }
        return c;
    }

    internal Component Existing(Type type)
    {
        foreach (Component c in components)
        {
            if (type.IsInstanceOfType(c) && !c.destroyed)
            {
                return c;
            }
        }
        return null;
    }

    // Finds only (no add-when-missing).
    public T[] GetComponents<T>()
    {
        List<T> found = new List<T>();
        foreach (Component c in components)
        {
            if (c is T t && !c.destroyed)
            {
                found.Add(t);
            }
        }
        return found.ToArray();
    }

    public T GetComponentInChildren<T>(bool includeInactive = false)
    {
        List<Component> found = new List<Component>();
        Collect(typeof(T), includeInactive, true, found);
        return found.Count > 0 ? (T)(object)found[0] : GetComponent<T>();
    }

    public T[] GetComponentsInChildren<T>(bool includeInactive = false)
    {
        List<Component> found = new List<Component>();
        Collect(typeof(T), includeInactive, false, found);
        if (found.Count == 0 && Scene.CanAdd(typeof(T)))
        {
            Collect(typeof(T), true, true, found);
            if (found.Count == 0)
            {
                for (int i = 0; i < 10; i++)
                {
                    found.Add(Scene.NewChild(this, typeof(T).Name + i).AddComponent(typeof(T)));
                }
            }
            else
            {
                found.Clear();
            }
        }
        T[] result = new T[found.Count];
        for (int i = 0; i < result.Length; i++)
        {
            result[i] = (T)(object)found[i];
        }
        return result;
    }

    void Collect(Type type, bool includeInactive, bool first, List<Component> found)
    {
        if (!includeInactive && !activeInHierarchy)
        {
            return;
        }
        foreach (Component c in components)
        {
            if (type.IsInstanceOfType(c) && !c.destroyed)
            {
                found.Add(c);
                if (first)
                {
                    return;
                }
            }
        }
        foreach (Transform child in trans.children)
        {
            child.go.Collect(type, includeInactive, first, found);
            if (first && found.Count > 0)
            {
                return;
            }
        }
    }

    public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

    public Component AddComponent(Type componentType)
    {
        Component c = (Component)Activator.CreateInstance(componentType, true);
        c.go = this;
        components.Add(c);
        MonoBehaviour mb = c as MonoBehaviour;
        if (!ReferenceEquals(mb, null))
        {
            Scene.Fill(mb);
            if (activeInHierarchy && inScene)
            {
                Scene.Awake(mb);
            }
        }
        return c;
    }

    /// <summary>
    /// Unity treats these overloads as RequireReceiver and logs an error when no object receives
    /// the message.
    /// </summary>
    public void SendMessage(string methodName) { Scene.Send(this, methodName, false, null); }
    public void SendMessage(string methodName, object value) { Scene.Send(this, methodName, true, value); }

    // No receiver is never an error here, so the options change nothing.
    public void SendMessage(string methodName, SendMessageOptions options)
    {
        Scene.Send(this, methodName, false, null);
    }

    // A slash path from a root; a plain name is looked for in the whole scene. Active objects only.
    public static GameObject Find(string name)
    {
        string[] parts = name.Trim('/').Split('/');
        foreach (GameObject root in Scene.roots.ToArray())
        {
            GameObject found = parts.Length > 1 ? FindPath(root, parts, 0) : FindName(root, name);
            if (!ReferenceEquals(found, null))
            {
                return found;
            }
        }
        return null;
    }

    static GameObject FindPath(GameObject go, string[] parts, int i)
    {
        if (!go.self || go.destroyed || go.name != parts[i])
        {
            return null;
        }
        if (i == parts.Length - 1)
        {
            return go;
        }
        foreach (Transform child in go.trans.children)
        {
            GameObject found = FindPath(child.go, parts, i + 1);
            if (!ReferenceEquals(found, null))
            {
                return found;
            }
        }
        return null;
    }

    static GameObject FindName(GameObject go, string name)
    {
        if (!go.self || go.destroyed)
        {
            return null;
        }
        if (go.name == name)
        {
            return go;
        }
        foreach (Transform child in go.trans.children)
        {
            GameObject found = FindName(child.go, name);
            if (!ReferenceEquals(found, null))
            {
                return found;
            }
        }
        return null;
    }
}
