// A plain stand-in for the real game server: the handlers of friends, leisure mode and the school activity:
// friend list, state, search, applications (pushed to the user applied to) and replies (pushed to the applicant);
// matches by book and friend challenges, which pair two waiting players into a room of the 1v1 match (PvpHandlers.cs);
// the school activity's books, its creation and its matches.
using System.Collections.Generic;
using System.Linq;

namespace GameServer
{
    public partial class Server
    {
        // a player waiting to be paired: for a match on a book (friendID 0) or for the friend he challenged
        class Waiting
        {
            public uint userID, bookID, friendID;
        }

        class Activity
        {
            public uint id, creator;
            public List<User> players;      // two a match: blue, red
        }

        Dictionary<uint, List<uint>> applies = new Dictionary<uint, List<uint>>();    // userID -> who applied to him
        List<Waiting> waiting = new List<Waiting>();
        List<Activity> activities = new List<Activity>();

        void registerFriend()
        {
            handlers[1500] = friendList;
            handlers[1501] = friendState;
            handlers[1502] = searchPlayer;
            handlers[1503] = addFriend;
            handlers[1504] = friendApply;
            handlers[1505] = replyFriendApply;
            handlers[1506] = challengeFriend;
            handlers[1202] = match;
            handlers[3001] = schoolActivityBooks;
            handlers[3002] = schoolActivityCreate;
            handlers[3004] = schoolActivityInfo;
        }

        // ---- friends

        void writePlayers(ByteArray ba, IEnumerable<uint> ids)
        {
            ba.write((ushort)ids.Count());
            foreach (uint id in ids)
            {
                writePlayer(ba, state.user(id));
            }
        }

        List<uint> applied(uint userID)
        {
            List<uint> list;
            if (!applies.TryGetValue(userID, out list))
            {
                list = new List<uint>();
                applies[userID] = list;
            }
            return list;
        }

        // ReqFriendList -> RecFriendList
        void friendList(Client c, Reader r)
        {
            ByteArray ba = frame(11500);
            writePlayers(ba, state.user(r.U32()).friends);
            send(c, ba);
        }

        // ReqFriendState -> RecFriendState: each friend, 1 online, 0 not
        void friendState(Client c, Reader r)
        {
            List<uint> friends = state.user(r.U32()).friends;
            ByteArray ba = frame(11501);
            ba.write((ushort)friends.Count);
            foreach (uint f in friends)
            {
                ba.write(f);
                ba.write((byte)(online.ContainsKey(f) ? 1 : 0));
            }
            send(c, ba);
        }

        // ReqSearchPlayer -> RecSearchPlayer: the other users whose name holds the text
        void searchPlayer(Client c, Reader r)
        {
            string content = r.Str();
            ByteArray ba = frame(11502);
            writePlayers(ba, state.users.Where(u => u.userID != c.userID && u.name.Contains(content)).Select(u => u.userID));
            send(c, ba);
        }

        // ReqAddFriend -> RecAddFriend: 1 sent, and the user applied to gets his applications (11510); -1 for himself,
        // no such user or a friend already
        void addFriend(Client c, Reader r)
        {
            User u = state.user(r.U32());
            User player = state.user(r.U32());
            bool ok = player != null && player != u && !u.friends.Contains(player.userID);
            ByteArray ba = frame(11503);
            ba.write((sbyte)(ok ? 1 : -1));
            send(c, ba);
            if (ok && !applied(player.userID).Contains(u.userID))
            {
                applied(player.userID).Add(u.userID);
                push(player.userID, applyList(player.userID, 11510));
            }
        }

        ByteArray applyList(uint userID, int id)
        {
            ByteArray ba = frame(id);
            writePlayers(ba, applied(userID));
            return ba;
        }

        // ReqFriendApply -> RecFriendApply: who applied to the user
        void friendApply(Client c, Reader r)
        {
            send(c, applyList(r.U32(), 11504));
        }

        // ReqReplyFriendApply -> RecReplyFriendApply with the applicant; agreed (1), each is the other's friend. The
        // applicant gets the reply with the user (11511), the user his applications left (11510)
        void replyFriendApply(Client c, Reader r)
        {
            User u = state.user(r.U32());
            User player = state.user(r.U32());
            byte reply = r.U8();
            if (!applied(u.userID).Remove(player.userID))
            {
                return;
            }
            if (reply == 1 && !u.friends.Contains(player.userID))
            {
                u.friends.Add(player.userID);
                player.friends.Add(u.userID);
            }
            send(c, replied(11505, reply, player));
            push(player.userID, replied(11511, reply, u));
            send(c, applyList(u.userID, 11510));
        }

        ByteArray replied(int id, byte reply, User friend)
        {
            ByteArray ba = frame(id);
            ba.write(reply);
            writePlayer(ba, friend);
            return ba;
        }

        // ---- leisure mode

        // ReqMatch (type 1, on a book) -> RecMatch 1, then the pairing; -1 on a book the user hasn't passed
        void match(Client c, Reader r)
        {
            uint userID = r.U32();
            uint bookID = r.U32();
            bool ok = passedBooks(state.user(userID)).Contains(bookID);
            ByteArray ba = frame(11202);
            ba.write((sbyte)(ok ? 1 : -1));
            send(c, ba);
            if (ok)
            {
                pair(userID, bookID, 0);
            }
        }

        // ReqChallengeFriend -> 11506 (no body), then the pairing; none on a book the user hasn't passed
        void challengeFriend(Client c, Reader r)
        {
            uint userID = r.U32();
            uint bookID = r.U32();
            send(c, frame(11506));
            if (passedBooks(state.user(userID)).Contains(bookID))
            {
                pair(userID, bookID, r.U32());
            }
        }

        // pairs the user with a player waiting for him (a match on the same book; the friend's challenge back), else the
        // user waits (his last request only). The one who waited owns the room, on his book; the room begins at once
        // and both get RecAutoMatch with it, then play the match as in a face-to-face room
        void pair(uint userID, uint bookID, uint friendID)
        {
            waiting.RemoveAll(w => w.userID == userID || !online.ContainsKey(w.userID));
            Waiting other = waiting.Find(w => friendID == 0 ? w.friendID == 0 && w.bookID == bookID : w.userID == friendID && w.friendID == userID);
            if (other == null)
            {
                waiting.Add(new Waiting { userID = userID, bookID = bookID, friendID = friendID });
                return;
            }
            waiting.Remove(other);
            Room room = newRoom(other.bookID, other.userID);
            room.participant = userID;
            start(room);
            ByteArray ba = frame(11200);
            ba.write((sbyte)1);
            ba.write(room.id);
            pushAll(room, ba);
        }

        // ---- the school activity

        // ReqSchoolActivityBooks -> RecSchoolActivityBooks: the books the user passed
        void schoolActivityBooks(Client c, Reader r)
        {
            List<uint> books = passedBooks(state.user(r.U32()));
            ByteArray ba = frame(13001);
            ba.write((ushort)books.Count);
            foreach (uint id in books)
            {
                ba.write(id);
            }
            send(c, ba);
        }

        // ReqSchoolActivityCreate -> RecSchoolActivityCreate: -1 when the user has created one already; the participants
        // are the first of his grade by PVP score (the device count is not kept)
        void schoolActivityCreate(Client c, Reader r)
        {
            User u = state.user(r.U32());
            r.U32();                        // the book
            int participants = r.U16();
            bool ok = !activities.Exists(a => a.creator == u.userID);
            Activity activity = new Activity { id = (uint)activities.Count + 1, creator = u.userID, players = pvpRanking(u.gradeID).Take(participants).ToList() };
            if (ok)
            {
                activities.Add(activity);
            }
            ByteArray ba = frame(13002);
            ba.write((sbyte)(ok ? 1 : -1));
            ba.write(ok ? activity.id : 0u);
            send(c, ba);
        }

        // ReqSchoolActivityInfo -> RecSchoolActivityInfo: the matches, none played yet (no room, state -1, 0:0)
        void schoolActivityInfo(Client c, Reader r)
        {
            r.U32();
            uint id = r.U32();
            List<User> players = activities.Find(a => a.id == id).players;
            ByteArray ba = frame(13004);
            ba.write((ushort)(players.Count / 2));
            for (int i = 0; i + 1 < players.Count; i += 2)
            {
                ba.write(0u);
                ba.write((sbyte)-1);
                for (int side = 0; side < 2; side++)
                {
                    writePlayer(ba, players[i + side]);
                    ba.write((byte)side);       // member type
                    ba.write((byte)0);          // score
                }
            }
            send(c, ba);
        }
    }
}
