// Stands in for UnityEngine's built-in components the game touches: Camera (screen = world), colliders,
// renderers (SpriteRenderer, LineRenderer).
using System.Collections.Generic;

namespace UnityEngine;

public class Camera : Behaviour
{
    /// <summary>
    /// Unity maps these points through the camera's transform and projection, while here they pass
    /// through unchanged.
    /// </summary>
    public Vector3 WorldToScreenPoint(Vector3 position) { return position; }
    public Vector3 ScreenToWorldPoint(Vector3 position) { return position; }
}

public class Collider : Component
{
    public bool enabled { get; set; } = true;
}

public class BoxCollider : Collider
{
    public Vector3 center { get; set; }
    public Vector3 size { get; set; }
}

public class Collider2D : Behaviour
{
}

public class Renderer : Component
{
    public bool enabled { get; set; } = true;
}

public class SpriteRenderer : Renderer
{
    public Sprite sprite { get; set; }
}

public class LineRenderer : Renderer
{
    readonly List<Vector3> positions = new List<Vector3> { Vector3.zero, Vector3.zero };

    public void SetPosition(int index, Vector3 position) { positions[index] = position; }
}
