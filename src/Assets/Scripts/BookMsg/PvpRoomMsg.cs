/*
 * Holds the face-to-face room messages and the in-match messages. Req classes write the header,
 * their fields in declared order, and the patched tail. Rec classes read the header and then the
 * same order back. Room replies carry RoomMemberInfo records, which include memberType. Response
 * ids are request ids plus 10000: ReqRoomInfo 1300 pairs with RecRoomInfo 11300, and ReqMatchReady
 * 1400 pairs with RecMatchInfo 11400.
 */
using System.Collections.Generic;

namespace BookMsg
{
    // 发送消息格式（面对面创建房间）
    public class ReqFaceCreateRoom : MsgHead
    {
        public uint userID;
        public uint bookID;

        public ReqFaceCreateRoom()
        {
            protocol_id = 1301;
        }
        public ReqFaceCreateRoom(byte[] buf)
        {
            ByteArray ba = new ByteArray(buf);
            getData(ba);
        }
        public override void packData(ByteArray ba)
        {
            packHeader(ba);
            ba.write(userID);
            ba.write(bookID);
            packTail(ba);
        }
    }

    // 上行消息格式（面对面创建房间）
    public class RecFaceCreateRoom : MsgHead
    {
        public sbyte result;        // 1 成功
        public uint roomID;         // 6 位房间号

        public RecFaceCreateRoom()
        {
            protocol_id = 11301;
        }
        public RecFaceCreateRoom(byte[] buf)
        {
            ByteArray ba = new ByteArray(buf);
            getData(ba);
        }
        public override void getData(ByteArray ba)
        {
            getHeader(ba);
            ba.read(ref result);
            // roomID is read after result whatever the result, so a failed reply still consumes
            // that field.
            ba.read(ref roomID);
        }
    }

    // 发送消息格式（面对面加入房间）
    public class ReqFaceJoinRoom : MsgHead
    {
        public uint userID;
        public uint roomID;

        public ReqFaceJoinRoom()
        {
            protocol_id = 1302;
        }
        public ReqFaceJoinRoom(byte[] buf)
        {
            ByteArray ba = new ByteArray(buf);
            getData(ba);
        }
        public override void packData(ByteArray ba)
        {
            packHeader(ba);
            ba.write(userID);
            ba.write(roomID);
            packTail(ba);
        }
    }

    // 上行消息格式（面对面加入房间）
    public class RecFaceJoinRoom : MsgHead
    {
        public sbyte result;        // 1 成功 -1 房间不存在 -2 房间已满 -3 比赛已开始

        public RecFaceJoinRoom()
        {
            protocol_id = 11302;
        }
        public RecFaceJoinRoom(byte[] buf)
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

    // 发送消息格式（面对面观战）
    public class ReqFaceWatchRoom : MsgHead
    {
        public uint userID;
        public uint roomID;

        public ReqFaceWatchRoom()
        {
            protocol_id = 1303;
        }
        public ReqFaceWatchRoom(byte[] buf)
        {
            ByteArray ba = new ByteArray(buf);
            getData(ba);
        }
        public override void packData(ByteArray ba)
        {
            packHeader(ba);
            ba.write(userID);
            ba.write(roomID);
            packTail(ba);
        }
    }

    // 上行消息格式（面对面观战）
    public class RecFaceWatchRoom : MsgHead
    {
        public sbyte result;        // 1 成功 2 (客户端不处理) -1 房间不存在 -2 观战人数已满

        public RecFaceWatchRoom()
        {
            protocol_id = 11303;
        }
        public RecFaceWatchRoom(byte[] buf)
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

    // 发送消息格式（房间信息）
    public class ReqRoomInfo : MsgHead
    {
        public uint userID;
        public uint roomID;

        public ReqRoomInfo()
        {
            // Room info uses 1300, one below ReqFaceCreateRoom's 1301, so its response is 11300.
            protocol_id = 1300;
        }
        public ReqRoomInfo(byte[] buf)
        {
            ByteArray ba = new ByteArray(buf);
            getData(ba);
        }
        public override void packData(ByteArray ba)
        {
            packHeader(ba);
            ba.write(userID);
            ba.write(roomID);
            packTail(ba);
        }
    }

    // 上行消息格式（房间信息）
    public class RecRoomInfo : MsgHead
    {
        public uint roomID;
        public uint bookID;
        public List<RoomMemberInfo> listMember = new List<RoomMemberInfo>();

        public RecRoomInfo()
        {
            protocol_id = 11300;
        }
        public RecRoomInfo(byte[] buf)
        {
            ByteArray ba = new ByteArray(buf);
            getData(ba);
        }
        public override void getData(ByteArray ba)
        {
            getHeader(ba);
            ba.read(ref roomID);
            ba.read(ref bookID);
            ushort size = 0;
            ba.read(ref size);
            // Each member is a RoomMemberInfo, which is one trailing byte longer than PlayerInfo.
            // Reading the wrong type would misalign every later member and the fields after the
            // list.
            for (ushort i = 0; i < size; i++)
            {
                RoomMemberInfo info = new RoomMemberInfo();
                info.getData(ba);
                listMember.Add(info);
            }
        }
    }

    // 上行消息格式（推送：有人进入房间）
    public class RecRoomJoin : MsgHead
    {
        public RoomMemberInfo member = new RoomMemberInfo();

        public RecRoomJoin()
        {
            // This push has no request; its body is a single member record.
            protocol_id = 11310;
        }
        public RecRoomJoin(byte[] buf)
        {
            ByteArray ba = new ByteArray(buf);
            getData(ba);
        }
        public override void getData(ByteArray ba)
        {
            getHeader(ba);
            member.getData(ba);
        }
    }

    // 发送消息格式（退出房间 / 踢人）
    public class ReqQuitRoom : MsgHead
    {
        public uint userID;
        public uint roomID;
        public byte action;         // 1 退出 2 踢出
        public uint memberID;

        public ReqQuitRoom()
        {
            protocol_id = 1311;
        }
        public ReqQuitRoom(byte[] buf)
        {
            ByteArray ba = new ByteArray(buf);
            getData(ba);
        }
        public override void packData(ByteArray ba)
        {
            packHeader(ba);
            ba.write(userID);
            ba.write(roomID);
            ba.write(action);
            // memberID is written for both actions, so its position in the body never changes.
            ba.write(memberID);
            packTail(ba);
        }
    }

    // 上行消息格式（成员退出 / 被踢出，也是推送）
    public class RecQuitRoom : MsgHead
    {
        public byte action;         // 1 退出 2 踢出
        public uint memberID;

        public RecQuitRoom()
        {
            // The same id and layout serve the sender's reply and the push to other members.
            protocol_id = 11311;
        }
        public RecQuitRoom(byte[] buf)
        {
            ByteArray ba = new ByteArray(buf);
            getData(ba);
        }
        public override void getData(ByteArray ba)
        {
            getHeader(ba);
            ba.read(ref action);
            ba.read(ref memberID);
        }
    }

    // 发送消息格式（解散房间，下行 11312 无消息体）
    public class ReqDisbandRoom : MsgHead
    {
        public uint userID;
        public uint roomID;

        public ReqDisbandRoom()
        {
            protocol_id = 1312;
        }
        public ReqDisbandRoom(byte[] buf)
        {
            ByteArray ba = new ByteArray(buf);
            getData(ba);
        }
        /// <summary>
        /// The body is userID then roomID, the same layout ReqBeginMatch and ReqMatchReady use.
        /// </summary>
        public override void packData(ByteArray ba)
        {
            packHeader(ba);
            ba.write(userID);
            ba.write(roomID);
            packTail(ba);
        }
    }

    // 发送消息格式（房主开始对战，下行 11320 无消息体）
    public class ReqBeginMatch : MsgHead
    {
        public uint userID;
        public uint roomID;

        public ReqBeginMatch()
        {
            protocol_id = 1320;
        }
        public ReqBeginMatch(byte[] buf)
        {
            ByteArray ba = new ByteArray(buf);
            getData(ba);
        }
        public override void packData(ByteArray ba)
        {
            packHeader(ba);
            ba.write(userID);
            ba.write(roomID);
            packTail(ba);
        }
    }

    // 发送消息格式（对战加载完成）
    public class ReqMatchReady : MsgHead
    {
        public uint userID;
        public uint roomID;

        public ReqMatchReady()
        {
            // By the plus-10000 rule, the reply to this id is RecMatchInfo at 11400.
            protocol_id = 1400;
        }
        public ReqMatchReady(byte[] buf)
        {
            ByteArray ba = new ByteArray(buf);
            getData(ba);
        }
        public override void packData(ByteArray ba)
        {
            packHeader(ba);
            ba.write(userID);
            ba.write(roomID);
            packTail(ba);
        }
    }

    // 上行消息格式（对战信息）
    public class RecMatchInfo : MsgHead
    {
        public uint roomID;
        public uint bookID;
        public List<RoomMemberInfo> listMember = new List<RoomMemberInfo>();
        public ushort totalTime;        // 秒
        public ushort leftTime;         // 秒，等于 totalTime 表示刚开始
        public byte totalQuestion;

        public RecMatchInfo()
        {
            protocol_id = 11400;
        }
        public RecMatchInfo(byte[] buf)
        {
            ByteArray ba = new ByteArray(buf);
            getData(ba);
        }
        public override void getData(ByteArray ba)
        {
            getHeader(ba);
            ba.read(ref roomID);
            ba.read(ref bookID);
            ushort size = 0;
            ba.read(ref size);
            for (ushort i = 0; i < size; i++)
            {
                RoomMemberInfo info = new RoomMemberInfo();
                info.getData(ba);
                listMember.Add(info);
            }
            // The two times follow the member list. With totalTime 180 and leftTime 120, 60
            // seconds of the match have passed.
            ba.read(ref totalTime);
            ba.read(ref leftTime);
            ba.read(ref totalQuestion);
        }
    }

    // 发送消息格式（抢答）
    public class ReqAnswer : MsgHead
    {
        public uint userID;
        public uint roomID;
        public byte questionIndex;
        public sbyte right;         // 1 答对 -1 答错

        public ReqAnswer()
        {
            protocol_id = 1401;
        }
        public ReqAnswer(byte[] buf)
        {
            ByteArray ba = new ByteArray(buf);
            getData(ba);
        }
        public override void packData(ByteArray ba)
        {
            packHeader(ba);
            ba.write(userID);
            ba.write(roomID);
            ba.write(questionIndex);
            // right is signed so that the -1 for a wrong answer fits.
            ba.write(right);
            packTail(ba);
        }
    }

    // 上行消息格式（抢答结果和下一题，answerID 为 0 时只有下一题）
    public class RecAnswer : MsgHead
    {
        public uint answerID;
        public sbyte right;
        public uint punishedID;
        public ushort punishedHP;       // 百分比
        public byte questionIndex;
        public uint nextQuestionID;     // 0 = 没有下一题
        public byte nextQuestionType;   // 1 普通题 2 特殊题 3 加时题

        public RecAnswer()
        {
            protocol_id = 11401;
        }
        public RecAnswer(byte[] buf)
        {
            ByteArray ba = new ByteArray(buf);
            getData(ba);
        }
        public override void getData(ByteArray ba)
        {
            getHeader(ba);
            // Every field is read even when answerID is 0, so the layout stays the same whether or
            // not the message carries an answer result.
            ba.read(ref answerID);
            ba.read(ref right);
            ba.read(ref punishedID);
            // punishedHP is a ushort, so the full percentage range fits.
            ba.read(ref punishedHP);
            ba.read(ref questionIndex);
            ba.read(ref nextQuestionID);
            ba.read(ref nextQuestionType);
        }
    }

    // 上行消息格式（推送：对战结束）
    public class RecMatchOver : MsgHead
    {
        public byte type;               // 3 立即显示结果
        public byte isDraw;
        public uint winnerID;
        public uint loserID;
        public ushort time;             // 秒
        public uint winnerGold;         // 结算后的金币总数
        public uint winnerPvpScore;
        public uint loserGold;
        public uint loserPvpScore;
        public ushort award;            // 本局奖励

        public RecMatchOver()
        {
            protocol_id = 11402;
        }
        public RecMatchOver(byte[] buf)
        {
            ByteArray ba = new ByteArray(buf);
            getData(ba);
        }
        public override void getData(ByteArray ba)
        {
            getHeader(ba);
            // The ten fields are read in fixed order, and award comes last.
            ba.read(ref type);
            ba.read(ref isDraw);
            ba.read(ref winnerID);
            ba.read(ref loserID);
            ba.read(ref time);
            ba.read(ref winnerGold);
            ba.read(ref winnerPvpScore);
            ba.read(ref loserGold);
            ba.read(ref loserPvpScore);
            ba.read(ref award);
        }
    }

    // 上行消息格式（推送：对战数据异常，无消息体）
    public class RecMatchError : MsgHead
    {
        public RecMatchError()
        {
            // This push is header only, so the inherited getData is all it needs.
            protocol_id = 11420;
        }
        public RecMatchError(byte[] buf)
        {
            ByteArray ba = new ByteArray(buf);
            getData(ba);
        }
    }
}
