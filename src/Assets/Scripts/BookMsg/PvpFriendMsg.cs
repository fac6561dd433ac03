/*
 * Holds the friend messages. Each Req class sets its request id in its constructor, and its
 * packData writes the header, its fields in declared order, and the patched tail. Each Rec class
 * reads the header and then its body in the same fixed order. List bodies are a ushort count
 * followed by that many entries, so one message holds at most 65535. The byte[] constructors parse
 * through getData, so protocol_id then comes from the received header.
 */
using System.Collections.Generic;

namespace BookMsg
{
    // 发送消息格式（好友列表）
    public class ReqFriendList : MsgHead
    {
        public uint userID;

        public ReqFriendList()
        {
            // Response ids are the request id plus 10000, so 1500 pairs with RecFriendList's
            // 11500.
            protocol_id = 1500;
        }
        /// <summary>
        /// Req classes keep the header-only getData, so parsing one from bytes leaves userID at 0.
        /// </summary>
        public ReqFriendList(byte[] buf)
        {
            ByteArray ba = new ByteArray(buf);
            getData(ba);
        }
        public override void packData(ByteArray ba)
        {
            packHeader(ba);
            ba.write(userID);
            packTail(ba);
        }
    }

    // 上行消息格式（好友列表）
    public class RecFriendList : MsgHead
    {
        /// <summary>
        /// The list starts empty and getData appends to it, so calling getData twice on one object
        /// doubles the entries.
        /// </summary>
        public List<PlayerInfo> listFriend = new List<PlayerInfo>();

        public RecFriendList()
        {
            protocol_id = 11500;
        }
        public RecFriendList(byte[] buf)
        {
            ByteArray ba = new ByteArray(buf);
            getData(ba);
        }
        public override void getData(ByteArray ba)
        {
            getHeader(ba);
            ushort size = 0;
            ba.read(ref size);
            // A count of 0 leaves the list empty. The ushort index cannot wrap, because it stops
            // at size, which is at most 65535.
            for (ushort i = 0; i < size; i++)
            {
                PlayerInfo info = new PlayerInfo();
                // Each PlayerInfo reads its nine fields in order, so entries are packed back to
                // back with nothing between them.
                info.getData(ba);
                listFriend.Add(info);
            }
        }
    }

    // 发送消息格式（好友状态）
    public class ReqFriendState : MsgHead
    {
        public uint userID;

        public ReqFriendState()
        {
            protocol_id = 1501;
        }
        public ReqFriendState(byte[] buf)
        {
            ByteArray ba = new ByteArray(buf);
            getData(ba);
        }
        public override void packData(ByteArray ba)
        {
            packHeader(ba);
            ba.write(userID);
            packTail(ba);
        }
    }

    // 上行消息格式（好友状态）
    public class RecFriendState : MsgHead
    {
        public List<FriendState> listState = new List<FriendState>();

        public RecFriendState()
        {
            protocol_id = 11501;
        }
        public RecFriendState(byte[] buf)
        {
            ByteArray ba = new ByteArray(buf);
            getData(ba);
        }
        public override void getData(ByteArray ba)
        {
            getHeader(ba);
            ushort size = 0;
            ba.read(ref size);
            for (ushort i = 0; i < size; i++)
            {
                FriendState info = new FriendState();
                // FriendState has no getData, so its two fields are read inline here, friendID
                // first, then state.
                ba.read(ref info.friendID);
                ba.read(ref info.state);
                listState.Add(info);
            }
        }
    }

    // 发送消息格式（搜索玩家）
    public class ReqSearchPlayer : MsgHead
    {
        public string content = string.Empty;

        public ReqSearchPlayer()
        {
            protocol_id = 1502;
        }
        public ReqSearchPlayer(byte[] buf)
        {
            ByteArray ba = new ByteArray(buf);
            getData(ba);
        }
        public override void packData(ByteArray ba)
        {
            packHeader(ba);
            // content is the only string among these request bodies.
            ba.write(content);
            packTail(ba);
        }
    }

    // 上行消息格式（搜索玩家）
    public class RecSearchPlayer : MsgHead
    {
        public List<PlayerInfo> listPlayer = new List<PlayerInfo>();

        public RecSearchPlayer()
        {
            protocol_id = 11502;
        }
        public RecSearchPlayer(byte[] buf)
        {
            ByteArray ba = new ByteArray(buf);
            getData(ba);
        }
        public override void getData(ByteArray ba)
        {
            getHeader(ba);
            ushort size = 0;
            ba.read(ref size);
            for (ushort i = 0; i < size; i++)
            {
                PlayerInfo info = new PlayerInfo();
                info.getData(ba);
                listPlayer.Add(info);
            }
        }
    }

    // 发送消息格式（申请加好友）
    public class ReqAddFriend : MsgHead
    {
        public uint userID;
        public uint playerID;

        public ReqAddFriend()
        {
            protocol_id = 1503;
        }
        public ReqAddFriend(byte[] buf)
        {
            ByteArray ba = new ByteArray(buf);
            getData(ba);
        }
        public override void packData(ByteArray ba)
        {
            packHeader(ba);
            ba.write(userID);
            ba.write(playerID);
            packTail(ba);
        }
    }

    // 上行消息格式（申请加好友）
    public class RecAddFriend : MsgHead
    {
        public sbyte result;        // 1 已发送

        public RecAddFriend()
        {
            protocol_id = 11503;
        }
        public RecAddFriend(byte[] buf)
        {
            ByteArray ba = new ByteArray(buf);
            getData(ba);
        }
        public override void getData(ByteArray ba)
        {
            getHeader(ba);
            ba.read(ref result);
        }
    }

    // 发送消息格式（好友申请列表）
    public class ReqFriendApply : MsgHead
    {
        public uint userID;

        public ReqFriendApply()
        {
            protocol_id = 1504;
        }
        public ReqFriendApply(byte[] buf)
        {
            ByteArray ba = new ByteArray(buf);
            getData(ba);
        }
        public override void packData(ByteArray ba)
        {
            packHeader(ba);
            ba.write(userID);
            packTail(ba);
        }
    }

    // 上行消息格式（好友申请列表；推送 11510 也按此格式解析）
    public class RecFriendApply : MsgHead
    {
        /// <summary>
        /// The body layout matches RecFriendList and RecSearchPlayer: a count, then PlayerInfo
        /// entries.
        /// </summary>
        public List<PlayerInfo> listPlayer = new List<PlayerInfo>();

        public RecFriendApply()
        {
            protocol_id = 11504;
        }
        public RecFriendApply(byte[] buf)
        {
            ByteArray ba = new ByteArray(buf);
            getData(ba);
        }
        public override void getData(ByteArray ba)
        {
            getHeader(ba);
            ushort size = 0;
            ba.read(ref size);
            for (ushort i = 0; i < size; i++)
            {
                PlayerInfo info = new PlayerInfo();
                info.getData(ba);
                listPlayer.Add(info);
            }
        }
    }

    // 发送消息格式（回复好友申请）
    public class ReqReplyFriendApply : MsgHead
    {
        public uint userID;
        public uint playerID;
        public byte reply;          // 1 同意 0 拒绝

        public ReqReplyFriendApply()
        {
            protocol_id = 1505;
        }
        public ReqReplyFriendApply(byte[] buf)
        {
            ByteArray ba = new ByteArray(buf);
            getData(ba);
        }
        /// <summary>
        /// Writes userID, playerID, then the one-byte reply, in that order.
        /// </summary>
        public override void packData(ByteArray ba)
        {
            packHeader(ba);
            ba.write(userID);
            ba.write(playerID);
            ba.write(reply);
            packTail(ba);
        }
    }

    // 上行消息格式（回复好友申请；推送 11511 给申请人也按此格式解析，friend 为回复人）
    public class RecReplyFriendApply : MsgHead
    {
        public byte reply;
        public PlayerInfo friend = new PlayerInfo();

        public RecReplyFriendApply()
        {
            protocol_id = 11505;
        }
        public RecReplyFriendApply(byte[] buf)
        {
            ByteArray ba = new ByteArray(buf);
            getData(ba);
        }
        public override void getData(ByteArray ba)
        {
            getHeader(ba);
            // reply comes before the friend record, and PlayerInfo.getData then reads the rest of
            // the body.
            ba.read(ref reply);
            friend.getData(ba);
        }
    }

    // 发送消息格式（挑战好友，下行 11506 客户端不解析）
    public class ReqChallengeFriend : MsgHead
    {
        public uint userID;
        public uint bookID;
        public uint friendID;

        public ReqChallengeFriend()
        {
            protocol_id = 1506;
        }
        public ReqChallengeFriend(byte[] buf)
        {
            ByteArray ba = new ByteArray(buf);
            getData(ba);
        }
        /// <summary>
        /// Writes userID, bookID, then friendID, in that order. The server reads the fields by
        /// position.
        /// </summary>
        public override void packData(ByteArray ba)
        {
            packHeader(ba);
            ba.write(userID);
            ba.write(bookID);
            ba.write(friendID);
            packTail(ba);
        }
    }
}
