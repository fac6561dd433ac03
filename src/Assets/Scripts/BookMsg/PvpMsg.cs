/*
 * Holds the arena hall, ranking, brain-point and matching messages, plus the shared records they
 * embed. Req classes write a header, their fields in declared order, and the patched tail. Rec
 * classes read the header and then the same fields in the same order. Lists are a ushort count
 * followed by entries. PlayerInfo and RoomMemberInfo are read by embedding messages in this file
 * and in the friend and room files.
 */
using System.Collections.Generic;

namespace BookMsg
{
    // 竞技场下行消息号（请求号 = 下行号 - 10000）
    public enum MsgID
    {
        /// <summary>
        /// Each value equals the protocol_id set in the matching Rec constructor. For example,
        /// RecFaceJoinRoomID 11302 matches RecFaceJoinRoom, and its request ReqFaceJoinRoom uses
        /// 1302.
        /// </summary>
        RecMatchID = 11202,
        RecFaceCreateRoomID = 11301,
        RecFaceJoinRoomID = 11302,
        RecFaceWatchRoomID = 11303,
        RecFriendListID = 11500,
        RecFriendStateID = 11501,
        RecSearchPlayerID = 11502,
        RecAddFriendID = 11503,
        RecFriendApplyID = 11504,
        RecReplyFriendApplyID = 11505,
        RecChallengeFriendID = 11506,
        RecServerPvpFriendApplyID = 11510,   // 推送：收到好友申请
        RecServerPvpFriendReplyID = 11511,   // 推送：好友申请被回复
    }

    // 竞技场大厅下行消息号
    public enum SocketCmdEnum
    {
        /// <summary>
        /// These values match the Rec constructors too: REC_ENTER_HALL is RecEnterHall's 11100, and
        /// REC_CANCEL_AUTO_MATCH is RecCancelAutoMatch's 11201.
        /// </summary>
        REC_ENTER_HALL = 11100,
        REC_PVP_RANK = 11101,
        REC_PVP_INFO = 11102,
        REC_PVP_BOOKS = 11103,
        REC_BRAIN_POINT = 11104,
        REC_AUTO_MATCH = 11200,
        REC_CANCEL_AUTO_MATCH = 11201,
    }

    // 房间成员身份
    public enum RoomMemberType
    {
        /// <summary>
        /// These numbers are the values carried in RoomMemberInfo.memberType.
        /// </summary>
        Owner = 0,
        Participant = 1,
        Watcher = 2,
    }

    // 房间成员（顺序与 SchoolMsg 中 RecSchoolActivityInfo 一致）
    public class RoomMemberInfo
    {
        public uint userID;
        public string name = string.Empty;
        public uint schoolID;
        public byte gradeNo;
        public byte classNo;
        public uint clothID;
        public byte sex;
        public uint petID;
        public uint pvpScore;
        public byte memberType;     // RoomMemberType

        /// <summary>
        /// Reads ten fields in fixed order with memberType last. The first nine are exactly what
        /// PlayerInfo.getData reads, so swapping the two record types shifts every field after the
        /// first entry.
        /// </summary>
        public void getData(ByteArray ba)
        {
            ba.read(ref userID);
            ba.read(ref name);
            ba.read(ref schoolID);
            ba.read(ref gradeNo);
            ba.read(ref classNo);
            ba.read(ref clothID);
            ba.read(ref sex);
            ba.read(ref petID);
            ba.read(ref pvpScore);
            ba.read(ref memberType);
        }
    }

    // 玩家信息（排行、好友、搜索、申请）：RoomMemberInfo 去掉 memberType
    public class PlayerInfo
    {
        public uint userID;
        public string name = string.Empty;
        public uint schoolID;
        public byte gradeNo;
        public byte classNo;
        public uint clothID;
        public byte sex;
        public uint petID;
        public uint pvpScore;

        /// <summary>
        /// Used for rank, friend, search and apply lists, and for RecPvpRank.selfRank and
        /// RecReplyFriendApply.friend.
        /// </summary>
        public void getData(ByteArray ba)
        {
            ba.read(ref userID);
            ba.read(ref name);
            ba.read(ref schoolID);
            ba.read(ref gradeNo);
            ba.read(ref classNo);
            ba.read(ref clothID);
            ba.read(ref sex);
            ba.read(ref petID);
            ba.read(ref pvpScore);
        }
    }

    // 好友在线状态
    public class FriendState
    {
        /// <summary>
        /// Filled field by field in RecFriendState.getData.
        /// </summary>
        public uint friendID;
        public byte state;
    }

    // 班级排行（未使用）
    public class ClassRankInfo
    {
    }

    // 竞技场图书得分
    public class PvpBookInfo
    {
        /// <summary>
        /// Filled inline in RecPvpBooks.getData, in the order bookName, score, maxScore.
        /// </summary>
        public string bookName = string.Empty;
        public uint score;
        public uint maxScore;
    }

    // 发送消息格式（进入竞技场大厅）
    public class ReqEnterHall : MsgHead
    {
        public uint userID;

        public ReqEnterHall()
        {
            protocol_id = 1100;
        }
        public ReqEnterHall(byte[] buf)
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

    // 上行消息格式（进入竞技场大厅）
    public class RecEnterHall : MsgHead
    {
        public sbyte result;        // -1 没有通关的书
        public uint pvpScore;
        public uint brainPoint;
        public List<uint> listBooks = new List<uint>();

        public RecEnterHall()
        {
            protocol_id = 11100;
        }
        public RecEnterHall(byte[] buf)
        {
            ByteArray ba = new ByteArray(buf);
            getData(ba);
        }
        public override void getData(ByteArray ba)
        {
            getHeader(ba);
            // result is signed so that negative codes fit. pvpScore, brainPoint and the book list
            // are read whatever its value.
            ba.read(ref result);
            ba.read(ref pvpScore);
            ba.read(ref brainPoint);
            ushort size = 0;
            ba.read(ref size);
            // Each book is a bare uint id. A count of 2 followed by ids 5 and 9 yields listBooks
            // [5, 9].
            for (ushort i = 0; i < size; i++)
            {
                uint bookID = 0;
                ba.read(ref bookID);
                listBooks.Add(bookID);
            }
        }
    }

    // 发送消息格式（竞技场排行榜）
    public class ReqPvpRank : MsgHead
    {
        public uint userID;
        public uint schoolID;
        public uint gradeID;

        public ReqPvpRank()
        {
            protocol_id = 1101;
        }
        public ReqPvpRank(byte[] buf)
        {
            ByteArray ba = new ByteArray(buf);
            getData(ba);
        }
        public override void packData(ByteArray ba)
        {
            packHeader(ba);
            ba.write(userID);
            ba.write(schoolID);
            ba.write(gradeID);
            packTail(ba);
        }
    }

    // 上行消息格式（竞技场排行榜）
    public class RecPvpRank : MsgHead
    {
        public List<PlayerInfo> listPvpRank = new List<PlayerInfo>();
        /// <summary>
        /// The field is created up front, so it is never null even before getData runs.
        /// </summary>
        public PlayerInfo selfRank = new PlayerInfo();     // userID 为 0 表示未上榜

        public RecPvpRank()
        {
            protocol_id = 11101;
        }
        public RecPvpRank(byte[] buf)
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
                listPvpRank.Add(info);
            }
            // selfRank comes after the whole list, so it can only be read once all size entries
            // have been consumed.
            selfRank.getData(ba);
        }
    }

    // 发送消息格式（玩家竞技信息）
    public class ReqPvpInfo : MsgHead
    {
        public uint userID;     // 要查看的玩家

        public ReqPvpInfo()
        {
            protocol_id = 1102;
        }
        public ReqPvpInfo(byte[] buf)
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

    // 上行消息格式（玩家竞技信息）
    public class RecPvpInfo : MsgHead
    {
        public uint clothID;
        public byte sex;
        public string name = string.Empty;
        public byte gradeNo;
        public byte classNo;
        public uint pvpScore;
        public uint pvpRank;

        public RecPvpInfo()
        {
            protocol_id = 11102;
        }
        public RecPvpInfo(byte[] buf)
        {
            ByteArray ba = new ByteArray(buf);
            getData(ba);
        }
        /// <summary>
        /// clothID and sex come before name here, unlike PlayerInfo, so this body cannot reuse
        /// PlayerInfo.getData.
        /// </summary>
        public override void getData(ByteArray ba)
        {
            getHeader(ba);
            ba.read(ref clothID);
            ba.read(ref sex);
            ba.read(ref name);
            ba.read(ref gradeNo);
            ba.read(ref classNo);
            ba.read(ref pvpScore);
            ba.read(ref pvpRank);
        }
    }

    // 发送消息格式（竞技场图书得分）
    public class ReqPvpBooks : MsgHead
    {
        public uint userID;

        public ReqPvpBooks()
        {
            protocol_id = 1103;
        }
        public ReqPvpBooks(byte[] buf)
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

    // 上行消息格式（竞技场图书得分）
    public class RecPvpBooks : MsgHead
    {
        public List<PvpBookInfo> listBook = new List<PvpBookInfo>();

        public RecPvpBooks()
        {
            protocol_id = 11103;
        }
        public RecPvpBooks(byte[] buf)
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
                PvpBookInfo info = new PvpBookInfo();
                // The string comes first, then score and maxScore as uints.
                ba.read(ref info.bookName);
                ba.read(ref info.score);
                ba.read(ref info.maxScore);
                listBook.Add(info);
            }
        }
    }

    // 发送消息格式（脑力值）
    public class ReqBrainPoint : MsgHead
    {
        public uint userID;

        public ReqBrainPoint()
        {
            protocol_id = 1104;
        }
        public ReqBrainPoint(byte[] buf)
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

    // 上行消息格式（脑力值）
    public class RecBrainPoint : MsgHead
    {
        public uint brainPoint;
        public uint recoverTime;    // 恢复倒计时（秒），0 = 已满

        public RecBrainPoint()
        {
            protocol_id = 11104;
        }
        public RecBrainPoint(byte[] buf)
        {
            ByteArray ba = new ByteArray(buf);
            getData(ba);
        }
        public override void getData(ByteArray ba)
        {
            getHeader(ba);
            ba.read(ref brainPoint);
            ba.read(ref recoverTime);
        }
    }

    // 发送消息格式（自动匹配）
    public class ReqAutoMatch : MsgHead
    {
        public uint userID;

        public ReqAutoMatch()
        {
            protocol_id = 1200;
        }
        public ReqAutoMatch(byte[] buf)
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

    // 上行消息格式（自动匹配）
    public class RecAutoMatch : MsgHead
    {
        public sbyte result;        // -1 脑力值不足
        public uint roomID;

        public RecAutoMatch()
        {
            protocol_id = 11200;
        }
        public RecAutoMatch(byte[] buf)
        {
            ByteArray ba = new ByteArray(buf);
            getData(ba);
        }
        public override void getData(ByteArray ba)
        {
            getHeader(ba);
            // roomID is read even when result is -1, because the body layout is fixed.
            ba.read(ref result);
            ba.read(ref roomID);
        }
    }

    // 发送消息格式（取消自动匹配）
    public class ReqCancelAutoMatch : MsgHead
    {
        public uint userID;

        public ReqCancelAutoMatch()
        {
            protocol_id = 1201;
        }
        public ReqCancelAutoMatch(byte[] buf)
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

    // 上行消息格式（取消自动匹配，无消息体）
    public class RecCancelAutoMatch : MsgHead
    {
        /// <summary>
        /// There is no getData override, so parsing reads only the header.
        /// </summary>
        public RecCancelAutoMatch()
        {
            protocol_id = 11201;
        }
        public RecCancelAutoMatch(byte[] buf)
        {
            ByteArray ba = new ByteArray(buf);
            getData(ba);
        }
    }

    // 发送消息格式（休闲模式按书匹配）
    public class ReqMatch : MsgHead
    {
        public uint userID;
        public uint bookID;
        public byte type;

        public ReqMatch()
        {
            protocol_id = 1202;
        }
        public ReqMatch(byte[] buf)
        {
            ByteArray ba = new ByteArray(buf);
            getData(ba);
        }
        /// <summary>
        /// type is written last, after userID and bookID.
        /// </summary>
        public override void packData(ByteArray ba)
        {
            packHeader(ba);
            ba.write(userID);
            ba.write(bookID);
            ba.write(type);
            packTail(ba);
        }
    }

    // 上行消息格式（休闲模式按书匹配）
    public class RecMatch : MsgHead
    {
        public sbyte result;

        public RecMatch()
        {
            protocol_id = 11202;
        }
        public RecMatch(byte[] buf)
        {
            ByteArray ba = new ByteArray(buf);
            getData(ba);
        }
        public override void getData(ByteArray ba)
        {
            getHeader(ba);
            // result is the whole body of this message.
            ba.read(ref result);
        }
    }
}
