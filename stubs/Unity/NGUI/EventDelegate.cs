// Stand-in for NGUI's EventDelegate: a callback in a List<EventDelegate> (onChange, onFinished, onClick lists).
using System.Collections.Generic;

public class EventDelegate
{
    public delegate void Callback();

    public Callback callback;
    public bool oneShot;

    public EventDelegate(Callback call) { callback = call; }

    public static EventDelegate Add(List<EventDelegate> list, Callback callback) { return Add(list, callback, false); }

    public static EventDelegate Add(List<EventDelegate> list, Callback callback, bool oneShot)
    {
        foreach (EventDelegate d in list)
            if (d.callback == callback) return d;
        EventDelegate del = new EventDelegate(callback);
        del.oneShot = oneShot;
        list.Add(del);
        return del;
    }

    // Runs the list in order; one-shot entries are removed before they run. Callbacks may change the list.
    public static void Execute(List<EventDelegate> list)
    {
        for (int i = 0; i < list.Count; )
        {
            EventDelegate del = list[i];
            if (del.oneShot) list.RemoveAt(i); else i++;
            if (del.callback != null) del.callback();
        }
    }
}
