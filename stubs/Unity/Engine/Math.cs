// Stands in for UnityEngine's value types and math: Vector2, Vector3, Quaternion (it holds the Euler
// angles only), Color (exact ==), Mathf and Random.
using System;

namespace UnityEngine;

public struct Vector2
{
    public float x;
    public float y;

    public Vector2(float x, float y)
    {
        this.x = x;
        this.y = y;
    }
}

public struct Vector3
{
    public float x;
    public float y;
    public float z;

    public Vector3(float x, float y, float z)
    {
        this.x = x;
        this.y = y;
        this.z = z;
    }

    public static Vector3 zero { get { return new Vector3(0, 0, 0); } }
    public static Vector3 one { get { return new Vector3(1, 1, 1); } }
    public static Vector3 operator +(Vector3 a, Vector3 b) { return new Vector3(a.x + b.x, a.y + b.y, a.z + b.z); }
    public static Vector3 operator -(Vector3 a, Vector3 b) { return new Vector3(a.x - b.x, a.y - b.y, a.z - b.z); }
    public override string ToString() { return FormattableString.Invariant($"({x:F1}, {y:F1}, {z:F1})"); }
}

public struct Quaternion
{
    /// <summary>
    /// Only the Euler angles are kept, unlike Unity's Quaternion, which stores x, y, z and w; Euler
    /// and identity just set or zero them.
    /// </summary>
    public Vector3 eulerAngles;

    public static Quaternion identity { get { return new Quaternion(); } }
    public static Quaternion Euler(Vector3 euler) { return new Quaternion { eulerAngles = euler }; }
}

public struct Color
{
    public float r;
    public float g;
    public float b;
    public float a;

    public Color(float r, float g, float b, float a)
    {
        this.r = r;
        this.g = g;
        this.b = b;
        this.a = a;
    }

    public Color(float r, float g, float b) : this(r, g, b, 1)
    {
    }

    public static Color white { get { return new Color(1, 1, 1); } }
    public static Color red { get { return new Color(1, 0, 0); } }
    public static Color gray { get { return new Color(0.5f, 0.5f, 0.5f); } }
    /// <summary>
    /// Compares each channel exactly, unlike Unity, whose Color equality lets a tiny difference
    /// through.
    /// </summary>
    public static bool operator ==(Color x, Color y) { return x.r == y.r && x.g == y.g && x.b == y.b && x.a == y.a; }
    public static bool operator !=(Color x, Color y) { return !(x == y); }
    public override bool Equals(object other) { return other is Color c && this == c; }
    public override int GetHashCode() { return HashCode.Combine(r, g, b, a); }
}

public static class Mathf
{
    public static float Min(float a, float b) { return a < b ? a : b; }
}

public static class Random
{
    static readonly System.Random random = new System.Random();

    // max exclusive
    public static int Range(int min, int max) { return min >= max ? min : random.Next(min, max); }

    // max inclusive
    public static float Range(float min, float max) { return min + (float)random.NextDouble() * (max - min); }
}
