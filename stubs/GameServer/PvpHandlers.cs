// A plain stand-in for the real game server: the PVP handlers: the hall (passed books, PVP rank and info,
// brain points), face-to-face rooms (create, join, watch, quit, disband) and the 1v1 match (ready, answers, the end).
// Pushes go to the room's members with push(userID, ...). Match time runs in real time (a timer ends the match).
// A match asks questions drawn from the room's book: ids 1 .. chapters * questions, as its question.xml numbers them.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace GameServer
{
    public partial class Server
    {
        const int BrainMax = 5;             // brain points when full; a match spends one of each player's
        const int BrainRecover = 600;       // seconds for one point to come back
        const int MatchQuestions = 10;
        const int MatchTime = 180;          // seconds to answer
        const int Countdown = 4;            // the client's 3-2-1-GO before the first question
        const int HitRight = 20;            // HP (of 100) the other player loses on a right answer
        const int HitWrong = 10;            // HP the answerer loses on a wrong answer
        const int SpecialQuestion = 5;      // index of the special question
        const uint WinGold = 10;
        const uint WinScore = 20;
        const uint LoseScore = 10;

        class Brain
        {
            public int points = BrainMax;
            public DateTime since;          // when the point now coming back began to recover
        }

        class Room
        {
            public uint id, bookID, owner, participant;
            public List<uint> watchers = new List<uint>();
            public bool started;            // begun: nobody joins, the members load the match
            public HashSet<uint> ready = new HashSet<uint>();
            public List<uint> questions;    // set when both players are ready
            public int index;               // 1-based index of the question being answered
            public Dictionary<uint, int> hp = new Dictionary<uint, int>();
            public DateTime begin;          // when the match info went out
            public Timer timer;

            public IEnumerable<uint> members()
            {
                return new[] { owner, participant }.Where(m => m != 0).Concat(watchers);
            }

            public byte type(uint userID)
            {
                return (byte)(userID == owner ? 0 : userID == participant ? 1 : 2);
            }
        }

        Dictionary<uint, Brain> brains = new Dictionary<uint, Brain>();
        Dictionary<uint, Room> rooms = new Dictionary<uint, Room>();

        void registerPvp()
        {
            handlers[1100] = enterHall;
            handlers[1101] = pvpRank;
            handlers[1102] = pvpInfo;
            handlers[1104] = brainPoint;
            handlers[1300] = roomInfo;
            handlers[1301] = faceCreateRoom;
            handlers[1302] = faceJoinRoom;
            handlers[1303] = faceWatchRoom;
            handlers[1311] = quitRoom;
            handlers[1312] = disbandRoom;
            handlers[1320] = beginMatch;
            handlers[1400] = matchReady;
            handlers[1401] = answer;
        }

        // ---- the hall

        // books whose chapters all have a star
        List<uint> passedBooks(User u)
        {
            return state.books.Where(b => state.stars(u, b).All(s => s > 0)).Select(b => b.id).ToList();
        }

        // ReqEnterHall -> RecEnterHall: -1 without a passed book
        void enterHall(Client c, Reader r)
        {
            User u = state.user(r.U32());
            List<uint> books = passedBooks(u);
            ByteArray ba = frame(11100);
            ba.write((sbyte)(books.Count > 0 ? 1 : -1));
            ba.write(u.pvpScore);
            ba.write((uint)brain(u.userID).points);
            ba.write((ushort)books.Count);
            foreach (uint id in books)
            {
                ba.write(id);
            }
            send(c, ba);
        }

        // the users of a grade by PVP score
        List<User> pvpRanking(uint gradeID)
        {
            return state.users.Where(u => u.gradeID == gradeID).OrderByDescending(u => u.pvpScore).ThenBy(u => u.userID).ToList();
        }

        void writePlayer(ByteArray ba, User u)
        {
            ba.write(u.userID);
            ba.write(u.name);
            ba.write(state.school.id);
            ba.write(u.gradeNo);
            ba.write(u.classNo);
            ba.write(u.cloth);
            ba.write(u.sex);
            ba.write(u.pet);
            ba.write(u.pvpScore);
        }

        // ReqPvpRank -> RecPvpRank: the grade's first ten, then the user's own row
        void pvpRank(Client c, Reader r)
        {
            User u = state.user(r.U32());
            r.U32();
            List<User> rank = pvpRanking(r.U32()).Take(10).ToList();
            ByteArray ba = frame(11101);
            ba.write((ushort)rank.Count);
            foreach (User x in rank)
            {
                writePlayer(ba, x);
            }
            writePlayer(ba, u);
            send(c, ba);
        }

        // ReqPvpInfo -> RecPvpInfo: a player's PVP score and place in the grade
        void pvpInfo(Client c, Reader r)
        {
            User u = state.user(r.U32());
            ByteArray ba = frame(11102);
            ba.write(u.cloth);
            ba.write(u.sex);
            ba.write(u.name);
            ba.write(u.gradeNo);
            ba.write(u.classNo);
            ba.write(u.pvpScore);
            ba.write((uint)(pvpRanking(u.gradeID).IndexOf(u) + 1));
            send(c, ba);
        }

        // the user's brain points, recovered up to now
        Brain brain(uint userID)
        {
            Brain b;
            if (!brains.TryGetValue(userID, out b))
            {
                b = new Brain();
                brains[userID] = b;
            }
            while (b.points < BrainMax && (DateTime.Now - b.since).TotalSeconds >= BrainRecover)
            {
                b.points++;
                b.since = b.since.AddSeconds(BrainRecover);
            }
            return b;
        }

        // ReqBrainPoint -> RecBrainPoint: the points and the seconds until the next one (0 when full)
        void brainPoint(Client c, Reader r)
        {
            Brain b = brain(r.U32());
            ByteArray ba = frame(11104);
            ba.write((uint)b.points);
            ba.write(b.points < BrainMax ? (uint)Math.Ceiling(BrainRecover - (DateTime.Now - b.since).TotalSeconds) : 0u);
            send(c, ba);
        }

        // ---- face-to-face rooms

        Room room(uint roomID)
        {
            Room room;
            rooms.TryGetValue(roomID, out room);
            return room;
        }

        void writeMember(ByteArray ba, Room room, uint userID)
        {
            writePlayer(ba, state.user(userID));
            ba.write(room.type(userID));
        }

        // to the room's members (but one)
        void pushAll(Room room, ByteArray ba, uint except = 0)
        {
            foreach (uint m in room.members().Where(m => m != except))
            {
                push(m, ba);
            }
        }

        // ReqFaceCreateRoom -> RecFaceCreateRoom: a room with a new six-digit number for one of the user's passed books
        void faceCreateRoom(Client c, Reader r)
        {
            User u = state.user(r.U32());
            uint bookID = r.U32();
            bool ok = passedBooks(u).Contains(bookID);
            Room room = ok ? newRoom(bookID, u.userID) : new Room();
            ByteArray ba = frame(11301);
            ba.write((sbyte)(ok ? 1 : -1));
            ba.write(room.id);
            send(c, ba);
        }

        // a room with a new six-digit number
        Room newRoom(uint bookID, uint owner)
        {
            Room room = new Room();
            do
            {
                room.id = (uint)Random.Shared.Next(100000, 1000000);
            }
            while (rooms.ContainsKey(room.id));
            room.bookID = bookID;
            room.owner = owner;
            rooms[room.id] = room;
            return room;
        }

        // ReqFaceJoinRoom -> RecFaceJoinRoom: 1, -1 no room, -2 full, -3 started; RecRoomJoin to the others
        void faceJoinRoom(Client c, Reader r)
        {
            uint userID = r.U32();
            Room room = this.room(r.U32());
            sbyte result = (sbyte)(room == null ? -1 : room.started ? -3 : room.participant != 0 || room.owner == userID ? -2 : 1);
            ByteArray ba = frame(11302);
            ba.write(result);
            send(c, ba);
            if (result == 1)
            {
                room.participant = userID;
                joined(room, userID);
            }
        }

        // RecRoomJoin to the members other than the one who came in
        void joined(Room room, uint userID)
        {
            ByteArray ba = frame(11310);
            writeMember(ba, room, userID);
            pushAll(room, ba, userID);
        }

        // ReqFaceWatchRoom -> RecFaceWatchRoom: 1, 2 the match is on (its state follows), -1 no room, -2 ten watchers
        void faceWatchRoom(Client c, Reader r)
        {
            uint userID = r.U32();
            Room room = this.room(r.U32());
            sbyte result = (sbyte)(room == null ? -1 : room.watchers.Count >= 10 || room.members().Contains(userID) ? -2 : room.started ? 2 : 1);
            ByteArray ba = frame(11303);
            ba.write(result);
            send(c, ba);
            if (result > 0)
            {
                room.watchers.Add(userID);
                joined(room, userID);
            }
            if (result == 2 && room.questions != null)
            {
                push(userID, matchInfo(room));
                push(userID, question(room, 0, 0, 0, 0));
            }
        }

        // ReqRoomInfo -> RecRoomInfo
        void roomInfo(Client c, Reader r)
        {
            r.U32();
            Room room = this.room(r.U32());
            if (room == null)
            {
                return;
            }
            ByteArray ba = frame(11300);
            ba.write(room.id);
            ba.write(room.bookID);
            writeMembers(ba, room);
            send(c, ba);
        }

        void writeMembers(ByteArray ba, Room room)
        {
            ba.write((ushort)room.members().Count());
            foreach (uint m in room.members())
            {
                writeMember(ba, room, m);
            }
        }

        // ReqQuitRoom (action 1, the member himself) -> RecQuitRoom to him and to those who stay
        void quitRoom(Client c, Reader r)
        {
            uint userID = r.U32();
            Room room = this.room(r.U32());
            byte action = r.U8();
            uint memberID = r.U32();
            if (room == null || action != 1 || memberID != userID || room.started || userID == room.owner)
            {
                return;
            }
            ByteArray ba = frame(11311);
            ba.write(action);
            ba.write(memberID);
            pushAll(room, ba);
            if (room.participant == userID)
            {
                room.participant = 0;
            }
            room.watchers.Remove(userID);
        }

        // ReqDisbandRoom (the owner) -> 11312 to every member; the room is gone
        void disbandRoom(Client c, Reader r)
        {
            uint userID = r.U32();
            Room room = this.room(r.U32());
            if (room == null || room.owner != userID)
            {
                return;
            }
            pushAll(room, frame(11312));
            close(room);
        }

        void close(Room room)
        {
            if (room.timer != null)
            {
                room.timer.Dispose();
            }
            rooms.Remove(room.id);
        }

        // ReqBeginMatch (the owner, with a participant) -> 11320 to every member
        void beginMatch(Client c, Reader r)
        {
            uint userID = r.U32();
            Room room = this.room(r.U32());
            if (room == null || room.owner != userID || room.participant == 0 || room.started)
            {
                return;
            }
            start(room);
            pushAll(room, frame(11320));
        }

        // the room begins (nobody joins; the players load the match); each player spends a brain point
        void start(Room room)
        {
            room.started = true;
            foreach (uint p in new[] { room.owner, room.participant })
            {
                Brain b = brain(p);
                if (b.points == BrainMax)
                {
                    b.since = DateTime.Now;
                }
                b.points = Math.Max(0, b.points - 1);
            }
        }

        // ---- the match

        ByteArray matchInfo(Room room)
        {
            ByteArray ba = frame(11400);
            ba.write(room.id);
            ba.write(room.bookID);
            writeMembers(ba, room);
            ba.write((ushort)(MatchTime + Countdown));
            ba.write((ushort)Math.Max(0, MatchTime + Countdown - (int)(DateTime.Now - room.begin).TotalSeconds));
            ba.write((byte)room.questions.Count);
            return ba;
        }

        // RecAnswer: who answered (0 = nobody), how, who lost what HP, then the question now to answer (0 = none)
        ByteArray question(Room room, uint answerID, sbyte right, uint punishedID, int punishedHP)
        {
            bool more = room.index <= room.questions.Count;
            ByteArray ba = frame(11401);
            ba.write(answerID);
            ba.write(right);
            ba.write(punishedID);
            ba.write((ushort)punishedHP);
            ba.write((byte)room.index);
            ba.write(more ? room.questions[room.index - 1] : 0u);
            ba.write((byte)(room.index == SpecialQuestion ? 2 : 1));
            return ba;
        }

        // ReqMatchReady -> when both players are ready: RecMatchInfo and the first question to every member, and the
        // match clock; a watcher ready later gets the match as it stands; RecMatchError for a room not playing
        void matchReady(Client c, Reader r)
        {
            uint userID = r.U32();
            Room room = this.room(r.U32());
            if (room == null || !room.started || !room.members().Contains(userID))
            {
                send(c, frame(11420));
                return;
            }
            room.ready.Add(userID);
            if (room.questions == null && room.ready.Contains(room.owner) && room.ready.Contains(room.participant))
            {
                Book b = state.book(room.bookID);
                room.questions = Enumerable.Range(1, b.chapters * b.questions).Select(q => (uint)q)
                    .OrderBy(q => Random.Shared.Next()).Take(MatchQuestions).ToList();
                room.index = 1;
                room.hp[room.owner] = 100;
                room.hp[room.participant] = 100;
                room.begin = DateTime.Now;
                pushAll(room, matchInfo(room));
                pushAll(room, question(room, 0, 0, 0, 0));
                room.timer = new Timer(timeUp, room, (MatchTime + Countdown) * 1000, Timeout.Infinite);
            }
            else if (room.questions != null && room.type(userID) == 2)
            {
                send(c, matchInfo(room));
                send(c, question(room, 0, 0, 0, 0));
            }
        }

        // ReqAnswer -> the first answer to the question now asked decides it: RecAnswer to every member with the next
        // question; after the last question or with an HP bar empty, the match is over. Answers that come late (the
        // question decided, the match over and its room gone) are dropped
        void answer(Client c, Reader r)
        {
            uint userID = r.U32();
            Room room = this.room(r.U32());
            byte index = r.U8();
            sbyte right = r.S8();
            if (room == null || room.questions == null || index != room.index || room.index > room.questions.Count || !room.hp.ContainsKey(userID))
            {
                return;
            }
            uint punished = right == 1 ? (userID == room.owner ? room.participant : room.owner) : userID;
            int lost = Math.Min(room.hp[punished], right == 1 ? HitRight : HitWrong);
            room.hp[punished] -= lost;
            room.index = room.hp[punished] == 0 ? room.questions.Count + 1 : room.index + 1;
            pushAll(room, question(room, userID, right, punished, lost));
            if (room.index > room.questions.Count)
            {
                matchOver(room, 1);
            }
        }

        void timeUp(object o)
        {
            lock (locker)
            {
                Room room = (Room)o;
                if (rooms.ContainsValue(room))
                {
                    matchOver(room, 3);
                }
            }
        }

        // RecMatchOver to every member (type 3: show the result now, else after the last answer's hint): more HP wins,
        // the winner gets gold and PVP score, the loser loses PVP score; equal HP is a draw
        void matchOver(Room room, byte type)
        {
            int ownerHP = room.hp[room.owner], participantHP = room.hp[room.participant];
            bool draw = ownerHP == participantHP;
            User winner = state.user(ownerHP >= participantHP ? room.owner : room.participant);
            User loser = state.user(ownerHP >= participantHP ? room.participant : room.owner);
            if (!draw)
            {
                winner.gold += WinGold;
                winner.pvpScore += WinScore;
                loser.pvpScore -= Math.Min(loser.pvpScore, LoseScore);
            }
            ByteArray ba = frame(11402);
            ba.write(type);
            ba.write((byte)(draw ? 1 : 0));
            ba.write(winner.userID);
            ba.write(loser.userID);
            ba.write((ushort)Math.Clamp((int)(DateTime.Now - room.begin).TotalSeconds - Countdown, 0, MatchTime));
            ba.write(winner.gold);
            ba.write(winner.pvpScore);
            ba.write(loser.gold);
            ba.write(loser.pvpScore);
            ba.write((ushort)(draw ? 0 : WinGold));
            pushAll(room, ba);
            close(room);
        }
    }
}
