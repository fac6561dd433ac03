// Stand-in for NGUI's UIPopupList: a drop-down holding its selected value; the console's `select` command sets it.
// As NGUI's, it selects its first item at Start when nothing is selected.
using System.Collections.Generic;
using UnityEngine;

public class UIPopupList : MonoBehaviour
{
    public List<string> items = new List<string>();
    public List<EventDelegate> onChange = new List<EventDelegate>();
    string mValue = "";

    public string value
    {
        get { return mValue; }
        set
        {
            if (value == null) value = "";
            if (mValue == value) return;
            mValue = value;
            EventDelegate.Execute(onChange);
        }
    }

    void Start()
    {
        if (mValue == "" && items.Count > 0) value = items[0];
    }
}
