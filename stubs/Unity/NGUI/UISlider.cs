// Stand-in for NGUI's UISlider: a 0..1 value; the foreground widget is the child "Foreground".
using System.Collections.Generic;
using UnityEngine;

public class UISlider : MonoBehaviour
{
    public List<EventDelegate> onChange = new List<EventDelegate>();
    float mValue = 1f;
    UIWidget mForeground;

    public float value
    {
        get { return mValue; }
        set
        {
            float v = System.Math.Clamp(value, 0f, 1f);
            if (mValue == v) return;
            mValue = v;
            EventDelegate.Execute(onChange);
        }
    }

    public UIWidget foregroundWidget
    {
        get
        {
            // Unlike NGUI's assigned field, this stub throws when there is no child named
            // Foreground.
            if (mForeground == null) mForeground = transform.Find("Foreground").GetComponent<UISprite>();
            return mForeground;
        }
    }
}
