using System;
using System.Buffers.Binary;
using System.Collections.Generic;
using System.Linq;
using System.Net.Sockets;
using System.Threading;
using BookMsg;
using Xunit;

namespace Book.Tests
{
    // The other side of a PVP test: a raw client of the game server (127.0.0.1:9100) logged in as a user. It sends
    // requests built with the game's own Req* classes and keeps the frames it gets, parsed with the game's Rec* classes.
    public sealed class PvpPlayer : IDisposable
    {
        public readonly uint userID;
        readonly TcpClient tcp = new TcpClient("127.0.0.1", 9100);
        readonly List<byte[]> frames = new List<byte[]>();

        public PvpPlayer(uint userID, string account, string password)
        {
            this.userID = userID;
            Send(new ReqLogin { action = 1, code = account, pwd = HttpManager.instatce.makeMD5(userID + "@jalvoto@" + password) });
            Assert.True(SpinWait.SpinUntil(() => Count(22000) > 0, 5000) && Last<RecLogin>(22000).result == 1, "no login " + account);
        }

        public void Send(MsgHead msg)
        {
            ByteArray ba = new ByteArray();
            msg.packData(ba);
            tcp.GetStream().Write(ba.getBytes());
        }

        // the frames got so far with this protocol id (after reading those waiting on the socket): how many, the last
        public int Count(int id) => Frames(id).Count;

        public T Last<T>(int id) where T : MsgHead => (T)Activator.CreateInstance(typeof(T), Frames(id).Last());

        List<byte[]> Frames(int id)
        {
            NetworkStream s = tcp.GetStream();
            while (tcp.Available > 0)
            {
                byte[] frame = new byte[4];
                s.ReadExactly(frame);
                Array.Resize(ref frame, 4 + BinaryPrimitives.ReadInt32BigEndian(frame));
                s.ReadExactly(frame, 4, frame.Length - 4);
                frames.Add(frame);
            }
            return frames.FindAll(f => BinaryPrimitives.ReadInt32BigEndian(f.AsSpan(16)) == id);
        }

        public void Dispose() => tcp.Close();
    }
}
