/*
 * Owns one TCP connection. connect starts a background thread that connects, reads length-prefixed
 * packets, drops any that fail the CRC64 check, and posts work to a locked queue. Update drains
 * that queue on the main thread, so connect callbacks, MessageManager dispatch and disconnect
 * handling all run there. Each posted action carries its TcpClient and is ignored once client
 * points elsewhere, so a thread from an old connection cannot touch a new one.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Threading;
using Crc64;

/// <summary>
/// 与游戏服务器的 TCP 连接。包格式见 BookMsg.MsgHead：4 字节长度（大端，不含自身）+ 长度字节；
/// 接收线程收整包并校验，主线程在 Update 中按协议号（偏移 16，大端 uint32）交给 MessageManager
/// </summary>
public class NetManager : MonoBehaviour
{
    public static NetManager instance;

    private TcpClient client;
    private NetworkStream stream;
    private bool connected;
    private VoidDelegate onConnected;

    // 接收线程交给主线程的事
    private Queue<Action> actions = new Queue<Action>();
    private object locker = new object();

    void Awake()
    {
        instance = this;
    }

    void Update()
    {
        // Dequeues under the lock but runs each action outside it, so the receive thread is not
        // blocked while handlers run.
        while (true)
        {
            Action action;
            lock (locker)
            {
                if (actions.Count == 0)
                {
                    break;
                }
                action = actions.Dequeue();
            }
            action();
        }
    }

    /// <summary>
    /// 连接服务器，连上后在主线程回调；已连上则立即回调，正在连接则连上后一并回调
    /// </summary>
    public void connect(string host, int port, VoidDelegate onConnected)
    {
        if (client != null)
        {
            if (connected)
            {
                onConnected();
            }
            else
            {
                // Callers that arrive while a connect is in progress are chained onto the same
                // callback.
                this.onConnected += onConnected;
            }
            return;
        }

        DebugManager.instance.addLog("connect " + host + ":" + port);
        this.onConnected = onConnected;
        TcpClient c = new TcpClient();
        client = c;
        Thread thread = new Thread(() => { receive(c, host, port); });
        thread.IsBackground = true;
        thread.Start();
    }

    public void disconnect()
    {
        if (client == null)
        {
            return;
        }
        DebugManager.instance.addLog("disconnect");
        close();
    }

    void close()
    {
        client.Close();
        client = null;
        stream = null;
        connected = false;
        onConnected = null;
    }

    public void sendMessage(BookMsg.MsgHead msg, SEVER_TYPE type = SEVER_TYPE.GAME_SERVER)
    {
        // Messages sent before the connection is up are dropped and only logged.
        if (!connected)
        {
            DebugManager.instance.addLog("sendMessage " + msg.protocol_id + ": not connected");
            return;
        }

        ByteArray ba = new ByteArray();
        msg.packData(ba);
        byte[] bytes = ba.getBytes();
        try
        {
            stream.Write(bytes, 0, bytes.Length);
        }
        catch (Exception e)
        {
            // A write failure closes the connection the same way as a server-side drop.
            onClose(client, e.Message);
        }
    }

    // 接收线程：连接，然后逐包读取
    void receive(TcpClient c, string host, int port)
    {
        string reason = "closed by server";
        try
        {
            c.Connect(host, port);
            NetworkStream s = c.GetStream();
            post(() => { onConnect(c, s); });

            byte[] head = new byte[4];
            while (read(s, head, 0, 4))
            {
                // Big-endian length of what follows the four header bytes: 00 00 00 20 gives 32,
                // so data is 36 bytes.
                int length = (head[0] << 24) | (head[1] << 16) | (head[2] << 8) | head[3];
                // Below 16, data would be under 20 bytes and onReceive could not read the protocol
                // ID at offsets 16 to 19.
                if (length < 16)
                {
                    reason = "bad message length " + length;
                    break;
                }
                byte[] data = new byte[length + 4];
                Array.Copy(head, data, 4);
                if (!read(s, data, 4, length))
                {
                    break;
                }
                if (!CRC64.CheckCrc64(data))
                {
                    post(() => { DebugManager.instance.addLog("message crc error, dropped"); });
                    // A bad checksum drops only that packet, and the stream stays open.
                    continue;
                }
                post(() => { onReceive(c, data); });
            }
        }
        catch (Exception e)
        {
            reason = e.Message;
        }
        // Posted on every way out of the loop: server close, short read, bad length or an
        // exception while connecting or reading.
        post(() => { onClose(c, reason); });
    }

    // 读满 count 字节；对方关闭返回 false
    bool read(Stream s, byte[] buffer, int offset, int count)
    {
        while (count > 0)
        {
            // Read may return fewer bytes than asked, so the loop runs until count reaches zero; a
            // return of 0 means the peer closed.
            int n = s.Read(buffer, offset, count);
            if (n <= 0)
            {
                return false;
            }
            offset += n;
            count -= n;
        }
        return true;
    }

    void post(Action action)
    {
        lock (locker)
        {
            actions.Enqueue(action);
        }
    }

    void onConnect(TcpClient c, NetworkStream s)
    {
        if (c != client)
        {
            return;
        }
        stream = s;
        connected = true;
        DebugManager.instance.addLog("connected");
        VoidDelegate callback = onConnected;
        onConnected = null;
        if (callback != null)
        {
            callback();
        }
    }

    void onReceive(TcpClient c, byte[] data)
    {
        if (c != client)
        {
            return;
        }
        int id = (data[16] << 24) | (data[17] << 16) | (data[18] << 8) | data[19];
        MessageManager.dispatch(id, data);
    }

    void onClose(TcpClient c, string reason)
    {
        if (c != client)
        {
            return;
        }
        // Only a connection that was live reports to GameManager, and a failed connect is just
        // logged.
        bool wasConnected = connected;
        close();
        if (wasConnected)
        {
            GameManager.instance.onDisconnect(reason);
        }
        else
        {
            DebugManager.instance.addLog("connect failed: " + reason);
        }
    }
}
