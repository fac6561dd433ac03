/*
 * Routes each received packet, header included, to every handler registered for its protocol ID,
 * in registration order. Registering the same handler twice makes it run twice, and an ID with no
 * handlers is only logged.
 */
using System.Collections.Generic;

/// <summary>
/// 消息分发：按协议号登记处理函数，收到的整包（含消息头）交给该协议号的全部处理函数
/// </summary>
public static class MessageManager
{
    public delegate void Handler(int id, byte[] data);

    private static Dictionary<int, List<Handler>> handlers = new Dictionary<int, List<Handler>>();

    public static void register(int id, Handler handler)
    {
        List<Handler> list;
        if (!handlers.TryGetValue(id, out list))
        {
            list = new List<Handler>();
            handlers.Add(id, list);
        }
        list.Add(handler);
    }

    public static void dispatch(int id, byte[] data)
    {
        List<Handler> list;
        if (!handlers.TryGetValue(id, out list))
        {
            DebugManager.instance.addLog("no handler for message " + id);
            return;
        }
        // Loops over a copy, so a handler may register more handlers while dispatch runs.
        foreach (Handler handler in list.ToArray())
        {
            handler(id, data);
        }
    }
}
