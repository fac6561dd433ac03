// Stand-in for NGUI's UIGrid: a parent for cells; layout is not computed (nothing is drawn).
using System.Collections.Generic;
using UnityEngine;

public class UIGrid : MonoBehaviour
{
    public bool repositionNow;

    public List<Transform> GetChildList()
    {
        List<Transform> list = new List<Transform>();
        for (int i = 0; i < transform.childCount; i++) list.Add(transform.GetChild(i));
        return list;
    }

    public void Reposition() { repositionNow = false; }

    void Update()
    {
        if (repositionNow) Reposition();
    }
}
