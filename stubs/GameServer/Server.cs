// A plain stand-in for the real game server: one TCP listener on 127.0.0.1, frames as BookMsg.MsgHead and
// CRC64.CheckCrc64 define them, answers computed from the request and an in-memory state seeded from seed.json.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using BookMsg;
using Crc64;

namespace GameServer
{
    public partial class Server
    {
        delegate void Handler(Client c, Reader r);

        State state;
        TcpListener listener;
        List<Client> clients = new List<Client>();
        Dictionary<uint, Client> online = new Dictionary<uint, Client>();    // userID -> connection, after login
        Dictionary<int, Handler> handlers = new Dictionary<int, Handler>();
        object locker = new object();

        public int Port { get; private set; }

        public Server(string seedFile)
        {
            state = State.Load(seedFile);
            register();
        }

        // listens on 127.0.0.1:port (0 = any free port, see Port) and returns
        public void Start(int port)
        {
            listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            Port = ((IPEndPoint)listener.LocalEndpoint).Port;
            Thread thread = new Thread(accept);
            thread.IsBackground = true;
            thread.Start();
        }

        public void Stop()
        {
            listener.Stop();
            lock (locker)
            {
                foreach (Client c in clients)
                {
                    c.tcp.Close();
                }
            }
        }

        void accept()
        {
            try
            {
                while (true)
                {
                    Client c = new Client(listener.AcceptTcpClient());
                    lock (locker)
                    {
                        clients.Add(c);
                    }
                    Thread thread = new Thread(() => { receive(c); });
                    thread.IsBackground = true;
                    thread.Start();
                }
            }
            catch (SocketException)
            {
            }
            catch (ObjectDisposedException)
            {
            }
        }

        // one thread per client: 4-byte big-endian length, then that many bytes; bad check codes are dropped
        void receive(Client c)
        {
            try
            {
                byte[] head = new byte[4];
                while (read(c.stream, head, 0, 4))
                {
                    int length = (head[0] << 24) | (head[1] << 16) | (head[2] << 8) | head[3];
                    if (length < 16)
                    {
                        Console.WriteLine("game server: bad length " + length + ", closing");
                        break;
                    }
                    byte[] data = new byte[length + 4];
                    Array.Copy(head, data, 4);
                    if (!read(c.stream, data, 4, length))
                    {
                        break;
                    }
                    if (!CRC64.CheckCrc64(data))
                    {
                        Console.WriteLine("game server: check code error, frame dropped");
                        continue;
                    }
                    int id = (data[16] << 24) | (data[17] << 16) | (data[18] << 8) | data[19];
                    lock (locker)
                    {
                        dispatch(c, id, data);
                    }
                }
            }
            catch (IOException)
            {
            }
            catch (ObjectDisposedException)
            {
            }
            lock (locker)
            {
                endSession(c);
                clients.Remove(c);
            }
            c.tcp.Close();
        }

        bool read(Stream s, byte[] buffer, int offset, int count)
        {
            return s.ReadAtLeast(buffer.AsSpan(offset, count), count, false) == count;
        }

        void dispatch(Client c, int id, byte[] data)
        {
            Handler h;
            if (!handlers.TryGetValue(id, out h))
            {
                Console.WriteLine("game server: no handler for " + id);
                return;
            }
            try
            {
                h(c, new Reader(data));
            }
            catch (Exception e)
            {
                Console.WriteLine("game server: " + id + " failed: " + e.Message);
            }
        }

        // a response frame: header with placeholders and the protocol id; the body is written after it
        static ByteArray frame(int id)
        {
            ByteArray ba = new ByteArray();
            ba.write((uint)0);
            ba.write(MsgHead.VERSION);
            ba.write(CRC64.DEFAULT_CHECK_CODE);
            ba.write((uint)id);
            return ba;
        }

        // fills in length and check code, then sends
        void send(Client c, ByteArray ba)
        {
            ba.update((uint)(ba.size - 4), 0);
            ba.update(CRC64.DEFAULT_CHECK_CODE, 8);
            ba.update(CRC64.Compute(ba.getBytes()), 8);
            byte[] bytes = ba.getBytes();
            try
            {
                c.stream.Write(bytes, 0, bytes.Length);
            }
            catch (IOException)
            {
            }
            catch (ObjectDisposedException)
            {
            }
        }

        // to another connected client, by user id
        void push(uint userID, ByteArray ba)
        {
            Client c;
            if (online.TryGetValue(userID, out c))
            {
                send(c, ba);
            }
        }

        // after logout or disconnect: the online time comes off the day's time left
        void endSession(Client c)
        {
            User u = state.user(c.userID);
            if (u == null)
            {
                return;
            }
            uint used = (uint)(DateTime.Now - c.loginTime).TotalSeconds;
            u.leftTimeInDay = u.leftTimeInDay > used ? u.leftTimeInDay - used : 0;
            if (online.TryGetValue(u.userID, out Client current) && current == c)
            {
                online.Remove(u.userID);
            }
            c.userID = 0;
        }
    }

    class Client
    {
        public TcpClient tcp;
        public NetworkStream stream;
        public uint userID;
        public DateTime loginTime;

        public Client(TcpClient tcp)
        {
            this.tcp = tcp;
            stream = tcp.GetStream();
        }
    }

    // reads a request body (from offset 20) in the order its packData writes it
    class Reader
    {
        ByteArray ba;

        public Reader(byte[] data)
        {
            ba = new ByteArray(data, 20);
        }

        public byte U8() { byte v = 0; ba.read(ref v); return v; }
        public sbyte S8() { sbyte v = 0; ba.read(ref v); return v; }
        public ushort U16() { ushort v = 0; ba.read(ref v); return v; }
        public uint U32() { uint v = 0; ba.read(ref v); return v; }
        public float F32() { float v = 0; ba.read(ref v); return v; }
        public string Str() { string v = null; ba.read(ref v); return v; }
    }
}
