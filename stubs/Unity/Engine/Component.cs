// Stands in for UnityEngine.Component, Behaviour and Transform. Transform.Find makes each missing child
// on the path (new children are active), as the scene would have held them. Positions ignore rotation
// and scale: position = parent's position + localPosition.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine;

public class Component : Object
{
    [NonSerialized] internal GameObject go;

    public GameObject gameObject { get { return go; } }
    public Transform transform { get { return go.transform; } }

    public override string name
    {
        get { return go.name; }
        set { go.name = value; }
    }

    public T GetComponent<T>() { return go.GetComponent<T>(); }
    public Component GetComponent(Type type) { return go.GetComponent(type); }
    public T[] GetComponents<T>() { return go.GetComponents<T>(); }

    public T GetComponentInChildren<T>(bool includeInactive = false)
    {
        return go.GetComponentInChildren<T>(includeInactive);
    }

    public T[] GetComponentsInChildren<T>(bool includeInactive = false)
    {
        return go.GetComponentsInChildren<T>(includeInactive);
    }

    public void SendMessage(string methodName) { go.SendMessage(methodName); }
    public void SendMessage(string methodName, object value) { go.SendMessage(methodName, value); }
    public void SendMessage(string methodName, SendMessageOptions options) { go.SendMessage(methodName, options); }
}

public class Behaviour : Component
{
    /// <summary>
    /// This is only a flag, and setting it calls no OnEnable or OnDisable, unlike Unity for
    /// scripts.
    /// </summary>
    public bool enabled { get; set; } = true;
}

public class Transform : Component, IEnumerable
{
    [NonSerialized] internal Transform parentT;
    [NonSerialized] internal readonly List<Transform> children = new List<Transform>();

    internal Transform()
    {
    }

    public Vector3 localPosition { get; set; }
    public Vector3 localScale { get; set; } = Vector3.one;
    public Quaternion localRotation { get; set; } = Quaternion.identity;

    public Vector3 localEulerAngles
    {
        get { return localRotation.eulerAngles; }
        set { localRotation = Quaternion.Euler(value); }
    }

    public Vector3 position
    {
        get { return ReferenceEquals(parentT, null) ? localPosition : parentT.position + localPosition; }
        set { localPosition = ReferenceEquals(parentT, null) ? value : value - parentT.position; }
    }

    public Transform parent
    {
        get { return parentT; }
        set { SetParent(value, true); }
    }

    public void SetParent(Transform parent) { SetParent(parent, true); }

    public void SetParent(Transform parent, bool worldPositionStays)
    {
        if (ReferenceEquals(parent, parentT) && (!ReferenceEquals(parent, null) || go.sceneRoot))
        {
            return;
        }
        Vector3 world = position;
        Detach();
        parentT = parent;
        if (ReferenceEquals(parent, null))
        {
            Scene.AddRoot(go);
        }
        else
        {
            parent.children.Add(this);
        }
        // Only the world position is kept, while Unity also keeps world rotation and scale when
        // worldPositionStays is true.
        if (worldPositionStays)
        {
            position = world;
        }
        Scene.Activate(go);
    }

    internal void Detach()
    {
        if (ReferenceEquals(parentT, null))
        {
            Scene.roots.Remove(go);
            go.sceneRoot = false;
        }
        else
        {
            parentT.children.Remove(this);
        }
        parentT = null;
    }

    public Transform root { get { return ReferenceEquals(parentT, null) ? this : parentT.root; } }
    public int childCount { get { return children.Count; } }

    // A missing child (index past the end) is made, named by its index, as the scene would have held it.
    public Transform GetChild(int index)
    {
        while (children.Count <= index)
        {
            Scene.NewChild(go, children.Count.ToString());
        }
        return children[index];
    }

    // A child name or a slash path; missing children on the path are made.
    public Transform Find(string path)
    {
        Transform current = this;
        foreach (string part in path.Split('/'))
        {
            if (part.Length == 0)
            {
                continue;
            }
            Transform next = null;
            foreach (Transform child in current.children)
            {
                if (child.go.name == part)
                {
                    next = child;
                    break;
                }
            }
            current = ReferenceEquals(next, null) ? Scene.NewChild(current.go, part).transform : next;
        }
        return current;
    }

    public IEnumerator GetEnumerator() { return children.ToArray().GetEnumerator(); }
}
