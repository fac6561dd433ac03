// Stands in for UnityEngine.Object: names, Instantiate (deep copy of a hierarchy), Destroy (deferred to the
// end of the frame) and Unity's null semantics (a destroyed object == null and converts to false).
using System;

namespace UnityEngine;

public class Object
{
    [NonSerialized] internal bool destroyed;
    string objectName = "";

    public virtual string name
    {
        get { return objectName; }
        set { objectName = value; }
    }

    public static Object Instantiate(Object original) { return Scene.Clone(original); }
    public static T Instantiate<T>(T original) where T : Object { return (T)Scene.Clone(original); }

    public static void Destroy(Object obj)
    {
        if (!ReferenceEquals(obj, null))
        {
            Scene.destroyQueue.Add(obj);
        }
    }

    internal static bool IsNull(Object o) { return ReferenceEquals(o, null) || o.destroyed; }
    internal Object ShallowCopy() { return (Object)MemberwiseClone(); }
    public static implicit operator bool(Object o) { return !IsNull(o); }

    public static bool operator ==(Object a, Object b)
    {
        if (IsNull(a) || IsNull(b))
        {
            return IsNull(a) && IsNull(b);
        }
        return ReferenceEquals(a, b);
    }

    public static bool operator !=(Object a, Object b) { return !(a == b); }
    public override bool Equals(object other) { return ReferenceEquals(this, other); }
    public override int GetHashCode() { return base.GetHashCode(); }
    public override string ToString() { return name + " (" + GetType().Name + ")"; }
}
