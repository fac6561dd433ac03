// Stand-in for NGUI's NGUITools helpers the game calls.
using UnityEngine;

public static class NGUITools
{
    static Camera sCamera;

    public static GameObject AddChild(GameObject parent)
    {
        return Attach(parent, new GameObject("GameObject"));
    }

    // The clone's Awake has run in Instantiate (as in Unity), before it is parented.
    public static GameObject AddChild(GameObject parent, GameObject prefab)
    {
        return Attach(parent, Object.Instantiate(prefab));
    }

    static GameObject Attach(GameObject parent, GameObject go)
    {
        Transform t = go.transform;
        t.parent = parent.transform;
        t.localPosition = Vector3.zero;
        t.localRotation = Quaternion.identity;
        t.localScale = Vector3.one;
        go.layer = parent.layer;
        return go;
    }

    // The UI camera (there is one UI camera for every layer here).
    public static Camera FindCameraForLayer(int layer)
    {
        GameObject go = GameObject.Find("UI Root/Camera");
        if (go != null) return go.GetComponent<Camera>();
        if (sCamera == null) sCamera = new GameObject("Camera").AddComponent<Camera>();
        return sCamera;
    }

    public static void SetActive(GameObject go, bool state) { go.SetActive(state); }
}
