/*
 * Defines the message classes for exams, classroom lookup by MAC, fingerprint upload and school
 * activity matches, each a MsgHead subclass with its own protocol_id. Requests set their id in the
 * parameterless constructor and override packData, which calls packHeader, writes the fields
 * through ByteArray and ends with packTail. Replies override getData, which calls getHeader and
 * then reads fields in a fixed sequence; that sequence is the wire layout, so it must match the
 * other end byte for byte. Lists arrive as a UInt16 count followed by that many entries. The
 * Byte[] constructors wrap the buffer in a ByteArray and decode at once, without setting
 * protocol_id.
 */
using System;
using System.Collections.Generic;
using BookMsg;

namespace BookMsg
{
    [System.Serializable]
    public class ExamInfo
    {
        public uint examID;
        public string title = string.Empty;
        public string beginTime = string.Empty;
        public string endTime = string.Empty;
        public uint leftTime;
        public List<uint> listBook = new List<uint>();
    }

    public class RecExam : MsgHead
    {
        public List<ExamInfo> listExam = new List<ExamInfo>();

        public RecExam()
        {
            protocol_id = 22300;
        }

        public RecExam(Byte[] buf)
        {
            ByteArray ba = new ByteArray(buf);
            getData(ba);
        }

        /// <summary>
        /// Reads a UInt16 exam count, then for each exam a UInt32 id, three length-prefixed
        /// strings, a UInt32 leftTime and a nested UInt16-counted list of UInt32 book ids. For
        /// example, with a count of 2 whose first exam lists 3 books, 3 ids go into that exam's
        /// listBook before the second exam's examID is read. A count of 0 leaves listExam empty,
        /// and because the list is not cleared first, decoding twice into one instance appends.
        /// </summary>
        public override void getData(ByteArray ba)
        {
            getHeader(ba);
            UInt16 len = 0;
            ba.read(ref len);

            for (UInt16 n = 0; n < len; n++)
            {
                ExamInfo info = new ExamInfo();
                ba.read(ref info.examID);
                ba.read(ref info.title);
                ba.read(ref info.beginTime);
                ba.read(ref info.endTime);
                ba.read(ref info.leftTime);
                // bookCount belongs to this exam alone and must be fully consumed before the next
                // exam's fields start.
                UInt16 bookCount = 0;
                ba.read(ref bookCount);
                for (UInt16 i = 0; i < bookCount; i++)
                {
                    UInt32 id = 0;
                    ba.read(ref id);
                    info.listBook.Add(id);
                }

                listExam.Add(info);
            }
        }
    }

    public class ReqExamBegin : MsgHead
    {
        public UInt32 userID;
        public UInt32 examID;

        public ReqExamBegin()
        {
            protocol_id = 2301;
        }

        /// <summary>
        /// Decodes through the inherited getData, because this class overrides only packData.
        /// </summary>
        public ReqExamBegin(Byte[] buf)
        {
            ByteArray ba = new ByteArray(buf);
            getData(ba);
        }

        /// <summary>
        /// The body is userID then examID, 4 bytes each in network byte order, placed between
        /// packHeader and packTail.
        /// </summary>
        public override void packData(ByteArray ba)
        {
            packHeader(ba);
            ba.write(userID);
            ba.write(examID);
            packTail(ba);
        }
    }

    /// <summary>
    /// A book and question id pair; RecExamBegin reads bookID before questionID for each pair.
    /// </summary>
    public class QuestionInfo
    {
        public UInt32 bookID;
        public UInt32 questionID;
    }

    public class RecExamBegin : MsgHead
    {
        public List<QuestionInfo> listQuestion = new List<QuestionInfo>();
        public UInt32 leftTime;

        public RecExamBegin()
        {
            protocol_id = 22301;
        }

        public RecExamBegin(Byte[] buf)
        {
            ByteArray ba = new ByteArray(buf);
            getData(ba);
        }

        /// <summary>
        /// Reads the counted list of pairs first and leftTime only after it, so leftTime sits
        /// behind the last pair; with a count of 3 it starts 2 + 3 × 8 = 26 bytes after the header.
        /// </summary>
        public override void getData(ByteArray ba)
        {
            getHeader(ba);
            UInt16 len = 0;
            ba.read(ref len);

            for (UInt16 n = 0; n < len; n++)
            {
                QuestionInfo info = new QuestionInfo();
                ba.read(ref info.bookID);
                ba.read(ref info.questionID);
                listQuestion.Add(info);
            }
            ba.read(ref leftTime);
        }
    }

    public class ReqExamEnd : MsgHead
    {
        public UInt32 userID;
        public UInt32 examID;
        public UInt16 right;

        public ReqExamEnd()
        {
            protocol_id = 2302;
        }

        public ReqExamEnd(Byte[] buf)
        {
            ByteArray ba = new ByteArray(buf);
            getData(ba);
        }

        /// <summary>
        /// Writes userID, examID, then right as a 2-byte UInt16, giving a 10-byte body between
        /// header and tail.
        /// </summary>
        public override void packData(ByteArray ba)
        {
            packHeader(ba);
            ba.write(userID);
            ba.write(examID);
            ba.write(right);
            packTail(ba);
        }
    }

    public class RecExamEnd : MsgHead
    {
        public byte score;

        public RecExamEnd()
        {
            protocol_id = 22302;
        }

        public RecExamEnd(Byte[] buf)
        {
            ByteArray ba = new ByteArray(buf);
            getData(ba);
        }

        /// <summary>
        /// The whole body is one unsigned byte, so score ranges from 0 to 255.
        /// </summary>
        public override void getData(ByteArray ba)
        {
            getHeader(ba);
            
            ba.read(ref score);
        }
    }

    public class ReqSchoolByMac : MsgHead
    {
        public string mac = string.Empty;  //mac

        public ReqSchoolByMac()
        {
            protocol_id = 2400;
        }

        public ReqSchoolByMac(Byte[] buf)
        {
            ByteArray ba = new ByteArray(buf);
            getData(ba);
        }

        /// <summary>
        /// The MAC text goes out as a UInt16 byte length followed by its UTF-8 bytes; an empty mac
        /// still sends the 2-byte zero length.
        /// </summary>
        public override void packData(ByteArray ba)
        {
            packHeader(ba);
            ba.write(mac);
            packTail(ba);
        }
    }

    public class RecSchoolByMac : MsgHead
    {
        public UInt32 schoolID;
        public UInt32 gradeID;
        public byte gradeNo;
        public UInt32 classID;
        public byte classNo;
        public byte specialFlag;
        public byte cameraFlag;

        public RecSchoolByMac()
        {
            protocol_id = 22400;
        }

        public RecSchoolByMac(Byte[] buf)
        {
            ByteArray ba = new ByteArray(buf);
            getData(ba);
        }

        /// <summary>
        /// Reads the fields in declaration order, mixing 4-byte ids with 1-byte numbers and flags:
        /// 4 + 4 + 1 + 4 + 1 + 1 + 1 = 16 bytes after the header.
        /// </summary>
        public override void getData(ByteArray ba)
        {
            getHeader(ba);
            ba.read(ref schoolID);
            ba.read(ref gradeID);
            ba.read(ref gradeNo);
            ba.read(ref classID);
            ba.read(ref classNo);
            ba.read(ref specialFlag);
            ba.read(ref cameraFlag);
        }
    }

    public class ReqRegMac : MsgHead
    {
        public UInt32 schoolID;
        public string mac = string.Empty;
        public string macNew = string.Empty;

        public ReqRegMac()
        {
            protocol_id = 2401;
        }

        public ReqRegMac(Byte[] buf)
        {
            ByteArray ba = new ByteArray(buf);
            getData(ba);
        }

        /// <summary>
        /// Writes mac and macNew before schoolID, unlike the declaration order; reordering the
        /// fields in the class is harmless, but reordering these calls changes the bytes the
        /// receiver sees.
        /// </summary>
        public override void packData(ByteArray ba)
        {
            packHeader(ba);
            ba.write(mac);
            ba.write(macNew);
            ba.write(schoolID);

            packTail(ba);
        }
    }

    public class RecRegMac : MsgHead
    {
        public UInt32 schoolID;
        public byte specialFlag;  //游戏模式  0 - 普通桌游模式  1 - 宠物回合模式
        public string maccode = string.Empty;

        public RecRegMac()
        {
            protocol_id = 22401;
        }

        public RecRegMac(Byte[] buf)
        {
            ByteArray ba = new ByteArray(buf);
            getData(ba);
        }

        /// <summary>
        /// maccode is read before specialFlag, the reverse of their declaration order.
        /// </summary>
        public override void getData(ByteArray ba)
        {
            getHeader(ba);

            ba.read(ref schoolID);
            ba.read(ref maccode);
            ba.read(ref specialFlag);
        }
    }

	public class ReqRegFinger : MsgHead
    {
        public UInt32 userID;
        public string finger1 = string.Empty;
        public string finger2 = string.Empty;
        public string fingerTemplate = string.Empty; // 带回车符，最大长度2048=256*8+256*8   

		public ReqRegFinger()
        {
            protocol_id = 2402;
        }

		public ReqRegFinger(Byte[] buf)
        {
			ByteArray ba = new ByteArray(buf);
            getData(ba);
        }

        /// <summary>
        /// Sends userID and then three length-prefixed UTF-8 strings; each string's byte length
        /// must fit the UInt16 prefix that ByteArray.write adds.
        /// </summary>
        public override void packData(ByteArray ba)
        {
            packHeader(ba);
            ba.write(userID);
            ba.write(finger1);
            ba.write(finger2);
            ba.write(fingerTemplate);

            packTail(ba);
        }
    }

	public class RecRegFinger : MsgHead
    {
		public byte result; // 0：上传成功，1：上传失败
		public string msg = string.Empty; // 失败原因

		public RecRegFinger()
        {
			protocol_id = 22402;
        }

		public RecRegFinger(Byte[] buf)
        {
            ByteArray ba = new ByteArray(buf);
            getData(ba);
        }

        /// <summary>
        /// msg is read whatever result says, so the buffer must carry its length prefix in both the
        /// success and failure cases.
        /// </summary>
        public override void getData(ByteArray ba)
        {
            getHeader(ba);
			ba.read(ref result);
			ba.read(ref msg);
        }
    }

	/// <summary>
	/// Messages from here on use request ids from 3000 and reply ids 10000 higher (3000 and 13000),
	/// whereas the exam and MAC replies sit 20000 above their requests (2301 and 22301).
	/// </summary>
	public class ReqSchoolActivity : MsgHead
    {
        public UInt32 userID;
        public UInt32 schoolID;

		public ReqSchoolActivity()
        {
            protocol_id = 3000;
        }

		public ReqSchoolActivity(Byte[] buf)
        {
			ByteArray ba = new ByteArray(buf);
            getData(ba);
        }

        public override void packData(ByteArray ba)
        {
            packHeader(ba);
            ba.write(userID);
            ba.write(schoolID);

            packTail(ba);
        }
    }

	public class RecSchoolActivity : MsgHead
    {
        public sbyte role; // 权限状态：1判断 2辩论 4主持 0 不参加

		public RecSchoolActivity()
        {
			protocol_id = 13000;
        }

		public RecSchoolActivity(Byte[] buf)
        {
            ByteArray ba = new ByteArray(buf);
            getData(ba);
        }

        /// <summary>
        /// role is decoded as a signed byte, so a negative value on the wire keeps its sign.
        /// </summary>
        public override void getData(ByteArray ba)
        {
            getHeader(ba);

			ba.read(ref role);
        }
    }

	public class ReqSchoolActivityBooks : MsgHead
    {
        public UInt32 userID;
        public UInt32 schoolID;

		public ReqSchoolActivityBooks()
        {
            protocol_id = 3001;
        }

		public ReqSchoolActivityBooks(Byte[] buf)
        {
			ByteArray ba = new ByteArray(buf);
            getData(ba);
        }

        public override void packData(ByteArray ba)
        {
            packHeader(ba);
            ba.write(userID);
            ba.write(schoolID);

            packTail(ba);
        }
    }

	public class RecSchoolActivityBooks : MsgHead
    {
        public List<UInt32> listBooks = new List<UInt32>();

		public RecSchoolActivityBooks()
        {
			protocol_id = 13001;
        }

		public RecSchoolActivityBooks(Byte[] buf)
        {
            ByteArray ba = new ByteArray(buf);
            getData(ba);
        }

        /// <summary>
        /// A UInt16 count then that many UInt32 book ids; a count of 0 leaves listBooks empty, and
        /// repeated decoding appends to the same list.
        /// </summary>
        public override void getData(ByteArray ba)
        {
            getHeader(ba);

			UInt16 len=0;
            ba.read(ref len);
			for (UInt16 i = 0; i < len; ++i)
			{
				UInt32 bookID = 0;
				ba.read(ref bookID);
				listBooks.Add(bookID);
			}
        }
    }

	public class ReqSchoolActivityCreate : MsgHead
    {
        public UInt32 userID;
        public UInt32 bookID;
		public UInt16 participantNum; //参赛人数
		public UInt16 deviceNum; //参加设备数

		public ReqSchoolActivityCreate()
        {
            protocol_id = 3002;
        }

		public ReqSchoolActivityCreate(Byte[] buf)
        {
			ByteArray ba = new ByteArray(buf);
            getData(ba);
        }

        /// <summary>
        /// The body is two UInt32 ids then two UInt16 counts, 12 bytes in all.
        /// </summary>
        public override void packData(ByteArray ba)
        {
            packHeader(ba);
            ba.write(userID);
            ba.write(bookID);
			ba.write(participantNum);
			ba.write(deviceNum);
            packTail(ba);
        }
    }

	public class RecSchoolActivityCreate : MsgHead
    {
		public sbyte result; // 结果 -1 已经创建过
		public UInt32 schoolActivityID; // 参与唯一编号

		public RecSchoolActivityCreate()
        {
			protocol_id = 13002;
        }

		public RecSchoolActivityCreate(Byte[] buf)
        {
            ByteArray ba = new ByteArray(buf);
            getData(ba);
        }

        /// <summary>
        /// result is read as a signed byte so negative codes keep their sign; schoolActivityID
        /// follows it in every case, so the buffer must carry both even on failure.
        /// </summary>
        public override void getData(ByteArray ba)
        {
            getHeader(ba);
			
			ba.read(ref result);
			ba.read(ref schoolActivityID);
        }
    }

	public class ReqSchoolActivityEnter : MsgHead
	{
		public UInt32 userID;
		public UInt32 schoolActivityID;

		public ReqSchoolActivityEnter()
		{
			protocol_id = 3003;
		}

		public ReqSchoolActivityEnter(Byte[] buf)
		{
			ByteArray ba = new ByteArray(buf);
			getData(ba);
		}

		/// <summary>
		/// Same body shape as the create reply's ids: UInt32 userID then UInt32 schoolActivityID.
		/// </summary>
		public override void packData(ByteArray ba)
		{
			packHeader(ba);
			ba.write(userID);
			ba.write(schoolActivityID);

			packTail(ba);
		}
	}

	public class RecSchoolActivityEnter : MsgHead
	{
		public sbyte result; // 结果 -1 比赛已经结束
		public UInt32 schoolActivityID; // 参与唯一编号

		public RecSchoolActivityEnter()
		{
			protocol_id = 13003;
		}

		public RecSchoolActivityEnter(Byte[] buf)
		{
			ByteArray ba = new ByteArray(buf);
			getData(ba);
		}

		/// <summary>
		/// Same layout as the create reply: a signed result byte followed by the UInt32 activity
		/// id.
		/// </summary>
		public override void getData(ByteArray ba)
		{
			getHeader(ba);

			ba.read(ref result);
			ba.read(ref schoolActivityID);
		}
	}

	public class ReqSchoolActivityInfo : MsgHead
	{
		public UInt32 userID;
		public UInt32 schoolActivityID;

		public ReqSchoolActivityInfo()
		{
			protocol_id = 3004;
		}

		public ReqSchoolActivityInfo(Byte[] buf)
		{
			ByteArray ba = new ByteArray(buf);
			getData(ba);
		}

		public override void packData(ByteArray ba)
		{
			packHeader(ba);
			ba.write(userID);
			ba.write(schoolActivityID);

			packTail(ba);
		}
	}

	/// <summary>
	/// blueInfo and redInfo are created up front so RecSchoolActivityInfo.getData can read straight
	/// into their fields.
	/// </summary>
	public class SchoolActivityMatchInfo
	{
		public UInt32 roomID;
		public sbyte state; // 状态 0已经结束 1正在挑战
		public byte blueScore; // 蓝方得分
		public byte redScore; // 红方得分
		public RoomMemberInfo blueInfo = new RoomMemberInfo(); // 蓝方信息
		public RoomMemberInfo redInfo = new RoomMemberInfo(); // 红方信息
	}

	public class RecSchoolActivityInfo : MsgHead
	{
		public UInt32 schoolActivityID;
		public UInt32 bookID;
		public List<SchoolActivityMatchInfo> listMatch = new List<SchoolActivityMatchInfo>();
		public sbyte state; // 状态 0已经结束 1正在挑战

		public RecSchoolActivityInfo()
		{
			protocol_id = 13004;
		}

		public RecSchoolActivityInfo(Byte[] buf)
		{
			ByteArray ba = new ByteArray(buf);
			getData(ba);
		}

		/// <summary>
		/// Reads a UInt16 match count, then per match roomID and state, the blue member's ten
		/// fields followed by blueScore, then the red member's ten fields followed by redScore.
		/// Each score sits right after its own side's member fields rather than beside the other
		/// score. Each member field is read with the ByteArray.read overload that matches its type
		/// in RoomMemberInfo, so changing a field type there changes this wire layout.
		/// </summary>
		public override void getData(ByteArray ba)
		{
			getHeader(ba);

			UInt16 len=0;
			ba.read(ref len);
			for (UInt16 i = 0; i < len; ++i )
			{
				SchoolActivityMatchInfo info = new SchoolActivityMatchInfo();
				ba.read(ref info.roomID);
				ba.read(ref info.state);

				ba.read(ref info.blueInfo.userID);
				ba.read(ref info.blueInfo.name);
				ba.read(ref info.blueInfo.schoolID);
				ba.read(ref info.blueInfo.gradeNo);
				ba.read(ref info.blueInfo.classNo);
				ba.read(ref info.blueInfo.clothID);
				ba.read(ref info.blueInfo.sex);
				ba.read(ref info.blueInfo.petID);
				ba.read(ref info.blueInfo.pvpScore);
				ba.read(ref info.blueInfo.memberType);
				ba.read(ref info.blueScore);

				ba.read(ref info.redInfo.userID);
				ba.read(ref info.redInfo.name);
				ba.read(ref info.redInfo.schoolID);
				ba.read(ref info.redInfo.gradeNo);
				ba.read(ref info.redInfo.classNo);
				ba.read(ref info.redInfo.clothID);
				ba.read(ref info.redInfo.sex);
				ba.read(ref info.redInfo.petID);
				ba.read(ref info.redInfo.pvpScore);
				ba.read(ref info.redInfo.memberType);
				ba.read(ref info.redScore);

				listMatch.Add(info);
			}

		}
	}

	public class RecSchoolActivityMatchInfo : MsgHead
	{
		public UInt32 roomID;
		public sbyte state;
		public byte blueScore;
		public byte redScore;

		public RecSchoolActivityMatchInfo()
		{
			protocol_id = 13005;
		}

		public RecSchoolActivityMatchInfo(Byte[] buf)
		{
			ByteArray ba = new ByteArray(buf);
			getData(ba);
		}

		/// <summary>
		/// Carries one match update without member details: roomID, the signed state, then the two
		/// score bytes in blue-then-red order.
		/// </summary>
		public override void getData(ByteArray ba)
		{
			getHeader(ba);

			ba.read(ref roomID);
			ba.read(ref state);
			ba.read(ref blueScore);
			ba.read(ref redScore);

		}
	}

	public class ReqSchoolActivityBegin : MsgHead
	{
		public sbyte result;
		public UInt32 schoolActivityID;

		public ReqSchoolActivityBegin()
		{
			protocol_id = 3006;
		}

		public ReqSchoolActivityBegin(Byte[] buf)
		{
			ByteArray ba = new ByteArray(buf);
			getData(ba);
		}

		/// <summary>
		/// The body is a signed result byte followed by the UInt32 activity id, 5 bytes in all.
		/// </summary>
		public override void packData(ByteArray ba)
		{
			packHeader(ba);

			ba.write(result);
			ba.write(schoolActivityID);

			packTail(ba);
		}
	}

	public class RecSchoolActivityBegin : MsgHead
	{
		public UInt32 schoolActivityID;

		public RecSchoolActivityBegin()
		{
			protocol_id = 13006;
		}

		public RecSchoolActivityBegin(Byte[] buf)
		{
			ByteArray ba = new ByteArray(buf);
			getData(ba);
		}

		/// <summary>
		/// The reply body is only the UInt32 activity id in network byte order.
		/// </summary>
		public override void getData(ByteArray ba)
		{
			getHeader(ba);

			ba.read(ref schoolActivityID);
		}
	}
}
