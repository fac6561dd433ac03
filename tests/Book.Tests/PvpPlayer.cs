using System;
using System.Buffers.Binary;
using System.Collections.Generic;
using System.Linq;
using System.Net.Sockets;
using System.Reflection;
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
        /// <summary>
        /// Connects as soon as the player is constructed.
        /// </summary>
        readonly TcpClient tcp = new TcpClient("127.0.0.1", 9100);
        readonly List<byte[]> frames = new List<byte[]>();

        public PvpPlayer(uint userID, string account, string password)
        {
            this.userID = userID;
            // The password goes as an MD5 of userID + "@jalvoto@" + password. Login waits up to
            // 5000 ms for a 22000 frame with result 1.
            Send(new ReqLogin { action = (byte)LoginPanel.LoginWay.Account, code = account, pwd = HttpManager.instance.makeMD5(userID + "@jalvoto@" + password) });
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

        /// <summary>
        /// Parses the newest frame with that id; throws when none has arrived.
        /// </summary>
        public T Last<T>(int id) where T : MsgHead => (T)Activator.CreateInstance(typeof(T), Frames(id).Last());

        List<byte[]> Frames(int id)
        {
            NetworkStream s = tcp.GetStream();
            // Reads whole frames only: 4 length bytes, then that many more. ReadExactly blocks
            // until a frame's rest arrives.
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

        // sends a request and waits (the game playing on) for a frame with the reply's protocol id
        public void Ask(Game game, MsgHead request, int reply)
        {
            // Counting before sending keeps an older reply from passing as this one.
            int before = Count(reply);
            Send(request);
            Assert.True(game.Until(() => Count(reply) > before), "no " + reply + " for " + userID);
        }

        // once the game shows the question this player was sent last, answers it; waits for the decision
        public void Answer(Game game, uint room, bool right)
        {
            // Answers only once the game shows the question index of the last 11401 frame and its
            // mask is gone; right is sent as 1 and wrong as -1.
            Assert.True(game.Until(() => Count(11401) > 0 && Asked()?.questionIndex == Last<RecAnswer>(11401).questionIndex && !Game.Active("UI Root/Anchor/Pvp11Panel/Window/Mask")), "the game does not show the question");
            Ask(game, new ReqAnswer { userID = userID, roomID = room, questionIndex = Last<RecAnswer>(11401).questionIndex, right = (sbyte)(right ? 1 : -1) }, 11401);
        }

        // the question the game's match shows
        public static RecAnswer Asked() => (RecAnswer)typeof(Pvp11Panel).GetField("answerInfo", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Pvp11Panel.instance);

        public void Dispose() => tcp.Close();
    }
}
