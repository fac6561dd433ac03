// Stand-in for NGUI's UIButton: isEnabled switches the object's collider, so clicks no longer arrive.
using System.Collections.Generic;
using UnityEngine;

public class UIButton : MonoBehaviour
{
    public List<EventDelegate> onClick = new List<EventDelegate>();
    bool mEnabled = true;

    public bool isEnabled
    {
        get { return mEnabled; }
        set
        {
            mEnabled = value;
            Collider c = NGUIConsole.Peek<Collider>(gameObject);
            if (c != null) c.enabled = value;
        }
    }

    void OnClick()
    {
        if (mEnabled) EventDelegate.Execute(onClick);
    }
}
