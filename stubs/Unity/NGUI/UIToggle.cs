// Stand-in for NGUI's UIToggle: a check box; toggles of the same group under one parent act as radio buttons.
using System.Collections.Generic;
using UnityEngine;

public class UIToggle : MonoBehaviour
{
    public int group;
    public bool startsActive;
    public List<EventDelegate> onChange = new List<EventDelegate>();
    bool mValue;
    bool mStarted;

    public bool value { get { return mValue; } set { Set(value, true); } }

    // Before Start only the starting state is kept; Start applies it with notification.
    public void Set(bool state, bool notify)
    {
        if (!mStarted)
        {
            mValue = startsActive = state;
            return;
        }
        if (mValue == state) return;
        mValue = state;
        if (state)
            foreach (UIToggle t in Partners()) t.Set(false, notify);
        if (notify) EventDelegate.Execute(onChange);
    }

    // The other toggles with the same group on this object's siblings.
    List<UIToggle> Partners()
    {
        List<UIToggle> list = new List<UIToggle>();
        Transform parent = transform.parent;
        if (parent == null) return list;
        for (int i = 0; i < parent.childCount; i++)
        {
            UIToggle t = NGUIConsole.Peek<UIToggle>(parent.GetChild(i).gameObject);
            if (t != null && t != this && t.group == group) list.Add(t);
        }
        return list;
    }

    void Start()
    {
        mStarted = true;
        mValue = !startsActive;
        Set(startsActive, true);
    }

    void OnClick()
    {
        if (Partners().Count > 0) value = true;
        else value = !mValue;
    }
}
