/*
 * Defines the binary message bodies the client exchanges with the server, each a MsgHead subclass
 * tagged with a protocol_id in its parameterless constructor. Request types (Req) serialize
 * themselves in packData: packHeader, then their fields in a fixed order, then packTail. Response
 * types (Rec) rebuild themselves in getData: getHeader, then reads from a ByteArray in a fixed
 * order, with each list preceded by a ushort count. Most responses carry their request's id plus
 * 20000, as 2221 and 22221, while the face login pairs use plus 10000, as 4002 and 14002. Small
 * record classes such as NoticeInfo and RankInfo hold the items decoded from those counted lists.
 */
using System.Collections.Generic;
using System.Net.Sockets;

namespace BookMsg
{
    // 通知信息
    public class NoticeInfo
    {
        /// <summary>
        /// One entry of RecLogin.listNotice, filled as noticeID, type, then note for each record.
        /// </summary>
        public uint noticeID;
        public byte type;
        public string note = string.Empty;
    }

    // 上行消息格式（龙猫人登录结果）
    public class RecLogin : MsgHead
    {
        /// <summary>
        /// getData fills these fields in the order of its read calls, not in declaration order;
        /// here the two match. result is read as a signed byte.
        /// </summary>
        public sbyte result;
        public uint userID;
        public string account = string.Empty;
        public string name = string.Empty;
        public uint schoolID;
        public string schoolName = string.Empty;
        public uint gradeID;
        public byte gradeNo;
        public uint classID;
        public byte classNo;
        public uint gold;
        public uint star;
        public byte sex;
        public uint pet;
        public uint cloth;
        public uint lastBookID;
        public uint lastChapterID;
        public byte checkinDay;
        public uint checkinCount;
        public byte fingerFlag;
        /// <summary>
        /// The three lists start empty rather than null, so getData can Add to them directly, and a
        /// reply whose counts are zero leaves them empty.
        /// </summary>
        public List<ConfigInfo> listConfig = new List<ConfigInfo>();
        public List<BagInfo> listBag = new List<BagInfo>();
        public List<NoticeInfo> listNotice = new List<NoticeInfo>();
        public byte specialFlag;
        public uint leftTimeInDay;

        /// <summary>
        /// Used to create an instance to be filled later, and sets the id 22000 that names this
        /// response.
        /// </summary>
        public RecLogin()
        {
            protocol_id = 22000;
        }
        /// <summary>
        /// Decodes a received buffer at once by wrapping buf in a ByteArray and running getData
        /// over it. This constructor does not assign protocol_id itself.
        /// </summary>
        public RecLogin(byte[] buf)
        {
            ByteArray ba = new ByteArray(buf);
            getData(ba);
        }
        /// <summary>
        /// Reads the header, then the scalar profile fields, then three counted lists (config, bag,
        /// notice), then two trailing scalars. Each list is a ushort count followed by that many
        /// records, so a count of 0 reads nothing and moves straight on to the next count.
        /// </summary>
        public override void getData(ByteArray ba)
        {
            getHeader(ba);
            ba.read(ref result);
            ba.read(ref userID);
            ba.read(ref account);
            ba.read(ref name);
            ba.read(ref schoolID);
            ba.read(ref schoolName);
            ba.read(ref gradeID);
            ba.read(ref gradeNo);
            ba.read(ref classID);
            ba.read(ref classNo);
            ba.read(ref gold);
            ba.read(ref star);
            ba.read(ref sex);
            ba.read(ref pet);
            ba.read(ref cloth);
            ba.read(ref lastBookID);
            ba.read(ref lastChapterID);
            ba.read(ref checkinDay);
            ba.read(ref checkinCount);
            ba.read(ref fingerFlag);
            // One count variable serves all three lists, and each read overwrites it before its
            // loop runs. For example, counts 2, 0, 1 give two config entries, no bag entries and
            // one notice.
            ushort size = 0;
            ba.read(ref size);
            // i has the same ushort type as size, so the loop runs exactly size times, 0 through
            // size - 1, for any count up to 65535.
            for (ushort i = 0; i < size; i++)
            {
                // A new object on every pass, so each list element is its own instance. Reusing
                // one instance would leave every entry referring to the last record read.
                ConfigInfo info = new ConfigInfo();
                // key then value is the per-entry order the sender has to use.
                ba.read(ref info.key);
                ba.read(ref info.value);
                listConfig.Add(info);
            }
            ba.read(ref size);
            for (ushort i = 0; i < size; i++)
            {
                BagInfo info = new BagInfo();
                ba.read(ref info.itemID);
                ba.read(ref info.itemCount);
                listBag.Add(info);
            }
            ba.read(ref size);
            for (ushort i = 0; i < size; i++)
            {
                NoticeInfo info = new NoticeInfo();
                ba.read(ref info.noticeID);
                ba.read(ref info.type);
                ba.read(ref info.note);
                listNotice.Add(info);
            }
            // These two follow the notice list, so they are reached only after every counted
            // record above has been read.
            ba.read(ref specialFlag);
            ba.read(ref leftTimeInDay);
        }
    }

    // 发送消息格式（龙猫人获取account对应的userID）
    public class ReqGetUserID : MsgHead
    {
        /// <summary>
        /// The only field sent after the header. packData places it between packHeader and
        /// packTail.
        /// </summary>
        public string code = string.Empty;
        public ReqGetUserID()
        {
            protocol_id = 2001;
        }
        /// <summary>
        /// Decodes through getData, which this class does not override, so MsgHead's own getData
        /// runs.
        /// </summary>
        public ReqGetUserID(byte[] buf)
        {
            ByteArray ba = new ByteArray(buf);
            getData(ba);
        }
        /// <summary>
        /// Layout is header, code, tail. The matching response type is RecGetUserID with id 22001.
        /// </summary>
        public override void packData(ByteArray ba)
        {
            packHeader(ba);
            ba.write(code);
            packTail(ba);
        }
    }

    // 上行消息格式（龙猫人获取account对应的userID）
    public class RecGetUserID : MsgHead
    {
        /// <summary>
        /// result then userID, read in that order after the header.
        /// </summary>
        public sbyte result;
        public uint userID;
        public RecGetUserID()
        {
            protocol_id = 22001;
        }
        public RecGetUserID(byte[] buf)
        {
            ByteArray ba = new ByteArray(buf);
            getData(ba);
        }
        public override void getData(ByteArray ba)
        {
            getHeader(ba);
            ba.read(ref result);
            ba.read(ref userID);
        }
    }

    // 发送消息格式（龙猫人获取拼音对应的账号名）
    public class ReqGetUserPinyin : MsgHead
    {
        public uint schoolID;
        public string pinyin = string.Empty;

        public ReqGetUserPinyin()
        {
            protocol_id = 2002;
        }
        public ReqGetUserPinyin(byte[] buf)
        {
            ByteArray ba = new ByteArray(buf);
            getData(ba);
        }
        /// <summary>
        /// pinyin is written before schoolID, the reverse of their declaration order. The wire
        /// order comes from these calls, so the receiver has to expect pinyin first.
        /// </summary>
        public override void packData(ByteArray ba)
        {
            packHeader(ba);
            ba.write(pinyin);
            ba.write(schoolID);
            packTail(ba);
        }
    }

    // 拼音信息
    public class PinyinInfo
    {
        /// <summary>
        /// One account candidate returned for a pinyin query, decoded as userID, account, name,
        /// gradeNo, classNo.
        /// </summary>
        public uint userID;
        public string account = string.Empty;
        public string name = string.Empty;
        public byte gradeNo;
        public byte classNo;
    }

    // 上行消息格式（龙猫人获取拼音对应的账号名）
    public class RecGetUserPinyin : MsgHead
    {
        /// <summary>
        /// Holds every match. A count of 0 leaves it empty.
        /// </summary>
        public List<PinyinInfo> listPinyin = new List<PinyinInfo>();

        public RecGetUserPinyin()
        {
            protocol_id = 22002;
        }
        public RecGetUserPinyin(byte[] buf)
        {
            ByteArray ba = new ByteArray(buf);
            getData(ba);
        }
        /// <summary>
        /// This message has no result field: after the header comes a ushort count, then that many
        /// five-field PinyinInfo records.
        /// </summary>
        public override void getData(ByteArray ba)
        {
            getHeader(ba);
            ushort size = 0;
            ba.read(ref size);
            for (ushort i = 0; i < size; i++)
            {
                PinyinInfo info = new PinyinInfo();
                ba.read(ref info.userID);
                ba.read(ref info.account);
                ba.read(ref info.name);
                ba.read(ref info.gradeNo);
                ba.read(ref info.classNo);
                listPinyin.Add(info);
            }
        }
    }

    // 发送消息格式（龙猫人人脸识别登录）
    public class ReqFaceDetectLogin : MsgHead
    {
        public uint schoolID;
        public string facename = string.Empty;
        public ReqFaceDetectLogin()
        {
            protocol_id = 4002;
        }
        public ReqFaceDetectLogin(byte[] buf)
        {
            ByteArray ba = new ByteArray(buf);
            getData(ba);
        }
        /// <summary>
        /// Same pattern as the pinyin request: the string facename goes out before schoolID, even
        /// though schoolID is declared first.
        /// </summary>
        public override void packData(ByteArray ba)
        {
            packHeader(ba);
            ba.write(facename);
            ba.write(schoolID);
            packTail(ba);
        }
    }

    // 发送消息格式（龙猫人活体检测登录）
    public class ReqFaceLivenessLogin : MsgHead
    {
        /// <summary>
        /// The only value sent after the header. The reply is RecFaceLivenessLogin with id 14000.
        /// </summary>
        public uint userID;
        public ReqFaceLivenessLogin()
        {
            protocol_id = 4000;
        }
        public ReqFaceLivenessLogin(byte[] buf)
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

    // 龙猫人活体检测登录信息
    public class FaceLivenessInfo
    {
        /// <summary>
        /// Holds a result byte and an error text, the same pair that RecFaceLivenessLogin decodes.
        /// </summary>
        public byte result;
        public string error = string.Empty;
    }

    // 上行消息格式（龙猫人活体检测登录）
    public class RecFaceLivenessLogin : MsgHead
    {
        /// <summary>
        /// Unsigned here, unlike the sbyte result of most other responses, so the same bits decode
        /// to 0..255 rather than -128..127.
        /// </summary>
        public byte result;
        public string error = string.Empty;

        public RecFaceLivenessLogin()
        {
            protocol_id = 14000;
        }
        public RecFaceLivenessLogin(byte[] buf)
        {
            ByteArray ba = new ByteArray(buf);
            getData(ba);
        }
        /// <summary>
        /// Header, one result byte, then the error string.
        /// </summary>
        public override void getData(ByteArray ba)
        {
            getHeader(ba);
            ba.read(ref result);
            ba.read(ref error);
        }
    }

    // 人脸识别登录信息
    public class FaceDetectInfo
    {
        /// <summary>
        /// One matched face candidate, with the same field set and read order as PinyinInfo.
        /// </summary>
        public uint userID;
        public string account = string.Empty;
        public string name = string.Empty;
        public byte gradeNo;
        public byte classNo;
    }

    // 上行消息格式（龙猫人人脸识别登录）
    public class RecFaceDetectLogin : MsgHead
    {
        public byte result;
        public List<FaceDetectInfo> listFaceDetect = new List<FaceDetectInfo>();
        public RecFaceDetectLogin()
        {
            protocol_id = 14002;
        }
        public RecFaceDetectLogin(byte[] buf)
        {
            ByteArray ba = new ByteArray(buf);
            getData(ba);
        }
        /// <summary>
        /// result is read before the count, so it is always present even when the list that follows
        /// is empty.
        /// </summary>
        public override void getData(ByteArray ba)
        {
            getHeader(ba);
            ba.read(ref result);
            ushort size = 0;
            ba.read(ref size);
            for (ushort i = 0; i < size; i++)
            {
                FaceDetectInfo info = new FaceDetectInfo();
                ba.read(ref info.userID);
                ba.read(ref info.account);
                ba.read(ref info.name);
                ba.read(ref info.gradeNo);
                ba.read(ref info.classNo);
                listFaceDetect.Add(info);
            }
        }
    }

    // 发送消息格式（龙猫人退出）
    public class ReqLogout : MsgHead
    {
        /// <summary>
        /// The only value sent after the header. The reply is RecLogout with id 22010.
        /// </summary>
        public uint userID;
        public ReqLogout()
        {
            protocol_id = 2010;
        }
        public ReqLogout(byte[] buf)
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

    //  上行消息格式（龙猫人退出）
    public class RecLogout : MsgHead
    {
        public sbyte result;

        public RecLogout()
        {
            protocol_id = 22010;
        }
        public RecLogout(byte[] buf)
        {
            ByteArray ba = new ByteArray(buf);
            getData(ba);
        }
        /// <summary>
        /// Only a signed result byte follows the header.
        /// </summary>
        public override void getData(ByteArray ba)
        {
            getHeader(ba);
            ba.read(ref result);
        }
    }


    // 发送消息格式（龙猫人修改密码）
    public class ReqChangePwd : MsgHead
    {
        /// <summary>
        /// Written as userID, pwd0, pwd1. The receiver can tell the two strings apart only by their
        /// position.
        /// </summary>
        public uint userID;
        public string pwd0 = string.Empty;
        public string pwd1 = string.Empty;
        public ReqChangePwd()
        {
            protocol_id = 2100;
        }
        public ReqChangePwd(byte[] buf)
        {
            ByteArray ba = new ByteArray(buf);
            getData(ba);
        }
        public override void packData(ByteArray ba)
        {
            packHeader(ba);
            ba.write(userID);
            ba.write(pwd0);
            ba.write(pwd1);
            packTail(ba);
        }
    }

    // 上行消息格式（龙猫人修改密码）
    public class RecChangePwd : MsgHead
    {
        public sbyte result;

        public RecChangePwd()
        {
            protocol_id = 22100;
        }
        public RecChangePwd(byte[] buf)
        {
            ByteArray ba = new ByteArray(buf);
            getData(ba);
        }
        /// <summary>
        /// A single signed result byte after the header.
        /// </summary>
        public override void getData(ByteArray ba)
        {
            getHeader(ba);
            ba.read(ref result);
        }
    }

    // 发送消息格式（获取已读书本数）
    public class ReqReadBookCount : MsgHead
    {
        public uint userID;
        public ReqReadBookCount()
        {
            protocol_id = 2101;
        }
        public ReqReadBookCount(byte[] buf)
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

    // 上行消息格式（获取已读书本数）
    public class RecReadBookCount : MsgHead
    {
        /// <summary>
        /// Two unsigned counts read back to back after the header, passBook first.
        /// </summary>
        public uint passBook;
        public uint nopassBook;

        public RecReadBookCount()
        {
            protocol_id = 22101;
        }
        public RecReadBookCount(byte[] buf)
        {
            ByteArray ba = new ByteArray(buf);
            getData(ba);
        }
        public override void getData(ByteArray ba)
        {
            getHeader(ba);
            ba.read(ref passBook);
            ba.read(ref nopassBook);
        }
    }

    // 发送消息格式（获取用户背包）
    public class ReqBagInfo : MsgHead
    {
        public uint userID;

        public ReqBagInfo()
        {
            protocol_id = 2110;
        }
        public ReqBagInfo(byte[] buf)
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

    // 上行消息格式（获取用户背包）
    public class RecBagInfo : MsgHead
    {
        /// <summary>
        /// Each record is itemID then itemCount, the same pair RecLogin reads into its own listBag.
        /// </summary>
        public List<BagInfo> listBag = new List<BagInfo>();

        public RecBagInfo()
        {
            protocol_id = 22110;
        }
        public RecBagInfo(byte[] buf)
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
                BagInfo info = new BagInfo();
                ba.read(ref info.itemID);
                ba.read(ref info.itemCount);
                listBag.Add(info);
            }
        }
    }

    // 发送消息格式（使用服装）
    public class ReqUseCloth : MsgHead
    {
        /// <summary>
        /// Sent as userID then clothID. RecUseCloth returns a clothID after its result.
        /// </summary>
        public uint userID;
        public uint clothID;
        public ReqUseCloth()
        {
            protocol_id = 2111;
        }
        public ReqUseCloth(byte[] buf)
        {
            ByteArray ba = new ByteArray(buf);
            getData(ba);
        }
        public override void packData(ByteArray ba)
        {
            packHeader(ba);
            ba.write(userID);
            ba.write(clothID);
            packTail(ba);
        }
    }

    // 上行消息格式（使用服装）
    public class RecUseCloth : MsgHead
    {
        /// <summary>
        /// result then clothID, in that order.
        /// </summary>
        public sbyte result;
        public uint clothID;

        public RecUseCloth()
        {
            protocol_id = 22111;
        }
        public RecUseCloth(byte[] buf)
        {
            ByteArray ba = new ByteArray(buf);
            getData(ba);
        }
        public override void getData(ByteArray ba)
        {
            getHeader(ba);
            ba.read(ref result);
            ba.read(ref clothID);
        }
    }

    // 发送消息格式（使用宠物）
    public class ReqUsePet : MsgHead
    {
        /// <summary>
        /// Mirrors ReqUseCloth with petID in place of clothID, and id 2112 pairs with 22112.
        /// </summary>
        public uint userID;
        public uint petID;
        public ReqUsePet()
        {
            protocol_id = 2112;
        }
        public ReqUsePet(byte[] buf)
        {
            ByteArray ba = new ByteArray(buf);
            getData(ba);
        }
        public override void packData(ByteArray ba)
        {
            packHeader(ba);
            ba.write(userID);
            ba.write(petID);
            packTail(ba);
        }
    }

    // 上行消息格式（使用宠物）
    public class RecUsePet : MsgHead
    {
        public sbyte result;
        public uint petID;

        public RecUsePet()
        {
            protocol_id = 22112;
        }
        public RecUsePet(byte[] buf)
        {
            ByteArray ba = new ByteArray(buf);
            getData(ba);
        }
        public override void getData(ByteArray ba)
        {
            getHeader(ba);
            ba.read(ref result);
            ba.read(ref petID);
        }
    }

    // 发送消息格式（获取商场信息）
    public class ReqMallInfo : MsgHead
    {
        public uint userID;

        public ReqMallInfo()
        {
            protocol_id = 2120;
        }
        public ReqMallInfo(byte[] buf)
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

    // 上行消息格式（获取商场信息）
    public class RecMallInfo : MsgHead
    {
        /// <summary>
        /// A flat list of uint values rather than records. After the header comes a ushort count,
        /// then that many uints.
        /// </summary>
        public List<uint> listMall = new List<uint>();

        public RecMallInfo()
        {
            protocol_id = 22120;
        }
        public RecMallInfo(byte[] buf)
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
                // Declared and zeroed inside the loop because read takes it by ref, which C#
                // allows only for a definitely assigned variable. A uint is a value type, so Add
                // stores a copy and the next pass cannot change it.
                uint mall = 0;
                ba.read(ref mall);
                listMall.Add(mall);
            }
        }
    }

    // 发送消息格式（购买物品）
    public class ReqBuyItem : MsgHead
    {
        public uint userID;
        public uint itemID;
        /// <summary>
        /// A byte, so one request can carry a count of at most 255. The byte type also selects the
        /// single-byte write overload.
        /// </summary>
        public byte itemNum;

        public ReqBuyItem()
        {
            protocol_id = 2121;
        }
        public ReqBuyItem(byte[] buf)
        {
            ByteArray ba = new ByteArray(buf);
            getData(ba);
        }
        public override void packData(ByteArray ba)
        {
            packHeader(ba);
            ba.write(userID);
            ba.write(itemID);
            ba.write(itemNum);
            packTail(ba);
        }
    }

    // 上行消息格式（购买物品）
    public class RecBuyItem : MsgHead
    {
        /// <summary>
        /// Read as result, gold, itemID, itemCount.
        /// </summary>
        public sbyte result;
        public uint gold;
        public uint itemID;
        public uint itemCount;

        public RecBuyItem()
        {
            protocol_id = 22121;
        }
        public RecBuyItem(byte[] buf)
        {
            ByteArray ba = new ByteArray(buf);
            getData(ba);
        }
        public override void getData(ByteArray ba)
        {
            getHeader(ba);
            ba.read(ref result);
            ba.read(ref gold);
            ba.read(ref itemID);
            ba.read(ref itemCount);
        }
    }

    // 发送消息格式（获取书本排行榜）
    public class ReqRankBook : MsgHead
    {
        /// <summary>
        /// The five fields are written in declaration order. page is a ushort (0 to 65535) and
        /// numPerPage a byte (0 to 255), and each type selects its own write overload.
        /// </summary>
        public uint userID;
        public uint bookID;
        public uint schoolID;
        public ushort page;
        public byte numPerPage;

        public ReqRankBook()
        {
            protocol_id = 2130;
        }
        public ReqRankBook(byte[] buf)
        {
            ByteArray ba = new ByteArray(buf);
            getData(ba);
        }
        public override void packData(ByteArray ba)
        {
            packHeader(ba);
            ba.write(userID);
            ba.write(bookID);
            ba.write(schoolID);
            ba.write(page);
            ba.write(numPerPage);
            packTail(ba);
        }
    }

    // 排行
    public class RankInfo
    {
        /// <summary>
        /// One leaderboard line, shared by the book, grade and answer-end responses. Every reader
        /// fills rank, name, gradeNo, classNo, then star3, star2, star1.
        /// </summary>
        public uint rank;
        public string name = string.Empty;
        public byte gradeNo;
        public byte classNo;
        public ushort star3;
        public ushort star2;
        public ushort star1;
    }

    // 排行 班级
    public class RankClassInfo
    {
        /// <summary>
        /// Class leaderboard line: it has userId where RankInfo has grade and class numbers.
        /// </summary>
        public uint rank;
        public string name = string.Empty;
        public uint userId;
        public ushort star3;
        public ushort star2;
        public ushort star1;
    }

    // 上行消息格式（获取书本排行榜）
    public class RecRankBook : MsgHead
    {
        public List<RankInfo> listRank = new List<RankInfo>();

        public RecRankBook()
        {
            protocol_id = 22130;
        }
        public RecRankBook(byte[] buf)
        {
            ByteArray ba = new ByteArray(buf);
            getData(ba);
        }
        /// <summary>
        /// Uses the same seven-field record layout as RecRankGrade and the list in RecAnswerEnd. A
        /// change to RankInfo's wire order has to be made in all of these readers.
        /// </summary>
        public override void getData(ByteArray ba)
        {
            getHeader(ba);
            ushort size = 0;
            ba.read(ref size);
            for (ushort i = 0; i < size; i++)
            {
                RankInfo info = new RankInfo();
                ba.read(ref info.rank);
                ba.read(ref info.name);
                ba.read(ref info.gradeNo);
                ba.read(ref info.classNo);
                ba.read(ref info.star3);
                ba.read(ref info.star2);
                ba.read(ref info.star1);
                listRank.Add(info);
            }
        }
    }

    // 发送消息格式（获取年级排行榜）
    public class ReqRankGrade : MsgHead
    {
        public uint userID;
        public uint schoolID;
        /// <summary>
        /// A uint here, while RankInfo decodes gradeNo as a byte, so the request writes it through
        /// the uint overload.
        /// </summary>
        public uint gradeNo;
        public ushort page;
        public byte numPerPage;
          
        public ReqRankGrade()
        {
            protocol_id = 2131;
        }
        public ReqRankGrade(byte[] buf)
        {
            ByteArray ba = new ByteArray(buf);
            getData(ba);
        }
        public override void packData(ByteArray ba)
        {
            packHeader(ba);
            ba.write(userID);
            ba.write(schoolID);
            ba.write(gradeNo);
            ba.write(page);
            ba.write(numPerPage);
            packTail(ba);
        }
    }

    // 上行消息格式（获取年级排行榜）
    public class RecRankGrade : MsgHead
    {
        public List<RankInfo> listRank = new List<RankInfo>();

        public RecRankGrade()
        {
            protocol_id = 22131;
        }
        public RecRankGrade(byte[] buf)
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
                RankInfo info = new RankInfo();
                ba.read(ref info.rank);
                ba.read(ref info.name);
                ba.read(ref info.gradeNo);
                ba.read(ref info.classNo);
                ba.read(ref info.star3);
                ba.read(ref info.star2);
                ba.read(ref info.star1);
                listRank.Add(info);
            }
        }
    }

    // 发送消息格式（获取班级排行榜）
    public class ReqRankClass : MsgHead
    {
        /// <summary>
        /// Only userID and the paging pair are sent. No school or grade id appears in this request.
        /// </summary>
        public uint userID;
        public ushort page;
        public byte numPerPage;

        public ReqRankClass()
        {
            protocol_id = 2132;
        }
        public ReqRankClass(byte[] buf)
        {
            ByteArray ba = new ByteArray(buf);
            getData(ba);
        }
        public override void packData(ByteArray ba)
        {
            packHeader(ba);
            ba.write(userID);
            ba.write(page);
            ba.write(numPerPage);
            packTail(ba);
        }
    }

    // 上行消息格式（获取班级排行榜）
    public class RecRankClass : MsgHead
    {
        public List<RankClassInfo> listRank = new List<RankClassInfo>();

        public RecRankClass()
        {
            protocol_id = 22132;
        }
        public RecRankClass(byte[] buf)
        {
            ByteArray ba = new ByteArray(buf);
            getData(ba);
        }
        /// <summary>
        /// Reads userId before name, although RankClassInfo declares name first. The read calls,
        /// not the declaration, set the layout.
        /// </summary>
        public override void getData(ByteArray ba)
        {
            getHeader(ba);
            ushort size = 0;
            ba.read(ref size);
            for (ushort i = 0; i < size; i++)
            {
                RankClassInfo info = new RankClassInfo();
                ba.read(ref info.rank);
                ba.read(ref info.userId);
                ba.read(ref info.name);
                ba.read(ref info.star3);
                ba.read(ref info.star2);
                ba.read(ref info.star1);
                listRank.Add(info);
            }
        }
    }

    // 发送消息格式（获取签到信息）
    public class ReqCheckinInfo : MsgHead
    {
        public uint userID;
        public ReqCheckinInfo()
        {
            protocol_id = 2140;
        }
        public ReqCheckinInfo(byte[] buf)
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

    // 签到信息
    public class CheckinInfo
    {
        /// <summary>
        /// One day of the check-in table, decoded as day, awardType, itemID, gold. gold is a
        /// ushort, so it stays within 0 to 65535.
        /// </summary>
        public byte day;
        public byte awardType;
        public uint itemID;
        public ushort gold;
    }

    // 上行消息格式（获取签到信息）
    public class RecCheckinInfo : MsgHead
    {
        public List<CheckinInfo> listCheckin = new List<CheckinInfo>();
        public RecCheckinInfo()
        {
            protocol_id = 22140;
        }
        public RecCheckinInfo(byte[] buf)
        {
            ByteArray ba = new ByteArray(buf);
            getData(ba);
        }
        /// <summary>
        /// A ushort count followed by that many CheckinInfo records, with no result field.
        /// </summary>
        public override void getData(ByteArray ba)
        {
            getHeader(ba);
            ushort size = 0;
            ba.read(ref size);
            for (ushort i = 0; i < size; i++)
            {
                CheckinInfo info = new CheckinInfo();
                ba.read(ref info.day);
                ba.read(ref info.awardType);
                ba.read(ref info.itemID);
                ba.read(ref info.gold);
                listCheckin.Add(info);
            }
        }
    }

    // 发送消息格式（签到）
    public class ReqCheckin : MsgHead
    {
        public uint userID;
        public ReqCheckin()
        {
            protocol_id = 2141;
        }
        public ReqCheckin(byte[] buf)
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

    // 上行消息格式（签到）
    public class RecCheckin : MsgHead
    {
        /// <summary>
        /// Five fields read in declaration order after the header. Only result is signed.
        /// </summary>
        public sbyte result;
        public byte checkinnum;
        public byte checkinday;
        public byte awardtype;
        public uint award;

        public RecCheckin()
        {
            protocol_id = 22141;
        }
        public RecCheckin(byte[] buf)
        {
            ByteArray ba = new ByteArray(buf);
            getData(ba);
        }
        public override void getData(ByteArray ba)
        {
            getHeader(ba);
            ba.read(ref result);
            ba.read(ref checkinnum);
            ba.read(ref checkinday);
            ba.read(ref awardtype);
            ba.read(ref award);
        }
    }

    /// 发送消息格式 获取公告信息
    public class ReqAnnounceRead : MsgHead
    {
        /// <summary>
        /// Sends userID then announceID after the header, with id 2150.
        /// </summary>
        public uint userID;
        public uint announceID;
        public ReqAnnounceRead()
        {
            protocol_id = 2150;
        }
        public ReqAnnounceRead(byte[] buf)
        {
            ByteArray ba = new ByteArray(buf);
            getData(ba);
        }
        public override void packData(ByteArray ba)
        {
            packHeader(ba);
            ba.write(userID);
            ba.write(announceID);
            packTail(ba);
        }
    }

    /// 发送消息格式 龙猫人个人信息
    public class ReqStuInfo : MsgHead
    {
        public uint userID;
        public ReqStuInfo()
        {
            protocol_id = 2151;
        }
        /// <summary>
        /// Takes its buffer as buff but otherwise follows the same decoding path as the other
        /// byte[] constructors.
        /// </summary>
        public ReqStuInfo(byte[] buff)
        {
            ByteArray ba = new ByteArray(buff);
            getData(ba);
        }
        public override void packData(ByteArray ba)
        {
            packHeader(ba);
            ba.write(userID);
            packTail(ba);
        }
    }

    // 读过的图书信息
    public class BookLastInfo
    {
        /// <summary>
        /// One recently read book, decoded as bookID then bookName.
        /// </summary>
        public uint bookID;
        public string bookName = string.Empty;
    }

    /// 上行消息格式 龙猫人个人信息
    public class RecStuInfo : MsgHead
    {
        public sbyte result;
        public uint clothing;
        public uint pet;
        /// <summary>
        /// Signed here, while RecLogin reads sex as a byte. The declared type selects the read
        /// overload, so each field has to keep the type of its own message layout.
        /// </summary>
        public sbyte sex;
        public string name = string.Empty;
        /// <summary>
        /// gradeNo and classNo are uints in this message, unlike the byte fields with the same
        /// names in RecLogin and RankInfo.
        /// </summary>
        public uint gradeNo;
        public uint classNo;
        public uint title;
        public uint star;
        public uint bookCount;

        public List<BookLastInfo> listBook = new List<BookLastInfo>();
        public RecStuInfo()
        {
            protocol_id = 22151;
        }
        public RecStuInfo(byte[] buf)
        {
            ByteArray ba = new ByteArray(buf);
            getData(ba);
        }
        /// <summary>
        /// Ten scalar fields, then a ushort count and that many BookLastInfo records. The count
        /// goes into a local named count rather than size.
        /// </summary>
        public override void getData(ByteArray ba)
        {
            getHeader(ba);
            ba.read(ref result);
            ba.read(ref clothing);
            ba.read(ref pet);
            ba.read(ref sex);
            ba.read(ref name);
            ba.read(ref gradeNo);
            ba.read(ref classNo);
            ba.read(ref title);
            ba.read(ref star);
            ba.read(ref bookCount);
            ushort count = 0;
            ba.read(ref count);
            for (ushort i = 0; i < count; ++i)
            {
                BookLastInfo info = new BookLastInfo();
                ba.read(ref info.bookID);
                ba.read(ref info.bookName);
                listBook.Add(info);
            }
        }
    }

    // 发送消息格式（获取图书信息）
    public class ReqBook : MsgHead
    {
        /// <summary>
        /// Written as userID, schoolID, gradeID after the header.
        /// </summary>
        public uint userID;
        public uint schoolID;
        public uint gradeID;
        public ReqBook()
        {
            protocol_id = 2200;
        }
        public ReqBook(byte[] buf)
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
    /// <summary>
    /// One catalog entry, read by RecBook in declaration order. updateTime arrives as a string, not
    /// as a number.
    /// </summary>
    public class BookInfo
    {
        public uint bookID;
        public string bookName = string.Empty;
        public byte type;
        public byte recommend;
        public byte hot;
        public byte collect;
        public string updateTime = string.Empty;
    }

    // 上行消息格式（获取图书信息）
    public class RecBook : MsgHead
    {
        public List<BookInfo> listBook = new List<BookInfo>();

        public RecBook()
        {
            protocol_id = 22200;
        }
        public RecBook(byte[] buf)
        {
            ByteArray ba = new ByteArray(buf);
            getData(ba);
        }
        public override void getData(ByteArray ba)
        {
            // Each record is a uint, a string, four bytes, then a trailing string. A count of 0
            // leaves listBook empty.
            getHeader(ba);
            ushort size = 0;
            ba.read(ref size);
            for (ushort i = 0; i < size; i++)
            {
                BookInfo info = new BookInfo();
                ba.read(ref info.bookID);
                ba.read(ref info.bookName);
                ba.read(ref info.type);
                ba.read(ref info.recommend);
                ba.read(ref info.hot);
                ba.read(ref info.collect);
                ba.read(ref info.updateTime);
                listBook.Add(info);
            }
        }
    }

    // 发送消息格式（收藏图书）
    public class ReqCollectBook : MsgHead
    {
        public uint userID;
        public uint bookID;
        /// <summary>
        /// A signed byte, written last after userID and bookID.
        /// </summary>
        public sbyte action;

        public ReqCollectBook()
        {
            protocol_id = 2201;
        }
        public ReqCollectBook(byte[] buf)
        {
            ByteArray ba = new ByteArray(buf);
            getData(ba);
        }
        public override void packData(ByteArray ba)
        {
            packHeader(ba);
            ba.write(userID);
            ba.write(bookID);
            ba.write(action);
            packTail(ba);
        }
    }

    // 上行消息格式（收藏图书）
    public class RecCollectBook : MsgHead
    {
        public sbyte result;

        public RecCollectBook()
        {
            protocol_id = 22201;
        }
        public RecCollectBook(byte[] buf)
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

    // 发送消息格式（获取章节信息）
    public class ReqChapterInfo : MsgHead
    {
        public uint userID;
        public uint bookID;

        public ReqChapterInfo()
        {
            protocol_id = 2210;
        }
        public ReqChapterInfo(byte[] buf)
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
    /// <summary>
    /// One chapter entry: chapterID, then star as a byte, then cd as a uint.
    /// </summary>
    public class ChapterInfo
    {
        public uint chapterID;
        public byte star;
        public uint cd;
    }

    // 上行消息格式（获取章节信息）
    public class RecChapterInfo : MsgHead
    {
        public List<ChapterInfo> listChapter = new List<ChapterInfo>();

        public RecChapterInfo()
        {
            protocol_id = 22210;
        }
        public RecChapterInfo(byte[] buf)
        {
            ByteArray ba = new ByteArray(buf);
            getData(ba);
        }
        public override void getData(ByteArray ba)
        {
            // A ushort count followed by that many ChapterInfo triples. With no result field, an
            // empty reply is just a count of zero.
            getHeader(ba);
            ushort size = 0;
            ba.read(ref size);
            for (ushort i = 0; i < size; i++)
            {
                ChapterInfo info = new ChapterInfo();
                ba.read(ref info.chapterID);
                ba.read(ref info.star);
                ba.read(ref info.cd);
                listChapter.Add(info);
            }
        }
    }

    // 发送消息格式（开始答题）
    public class ReqAnswerBegin : MsgHead
    {
        /// <summary>
        /// The chapter is named by book id and chapter id together, after the user id.
        /// </summary>
        public uint userID;
        public uint bookID;
        public uint chapterID;

        public ReqAnswerBegin()
        {
            protocol_id = 2220;
        }
        public ReqAnswerBegin(byte[] buf)
        {
            ByteArray ba = new ByteArray(buf);
            getData(ba);
        }
        public override void packData(ByteArray ba)
        {
            packHeader(ba);
            ba.write(userID);
            ba.write(bookID);
            ba.write(chapterID);
            packTail(ba);
        }
    }

    // 上行消息格式（开始答题）
    public class RecAnswerBegin : MsgHead
    {
        public sbyte result;
        public uint cd;
        public RecAnswerBegin()
        {
            protocol_id = 22220;
        }
        public RecAnswerBegin(byte[] buf)
        {
            ByteArray ba = new ByteArray(buf);
            getData(ba);
        }
        public override void getData(ByteArray ba)
        {
            // result is read first, then the uint cd.
            getHeader(ba);
            ba.read(ref result);
            ba.read(ref cd);
        }
    }

    // 发送消息格式（结束答题）
    public class ReqAnswerEnd : MsgHead
    {
        public uint userID;
        public uint bookID;
        public uint chapterID;
        /// <summary>
        /// mright and tright are ushorts and answerTime is a float. All six fields go out in
        /// declaration order after the header.
        /// </summary>
        public ushort mright;
        public ushort tright;
        public float answerTime;

        public ReqAnswerEnd()
        {
            protocol_id = 2221;
        }
        public ReqAnswerEnd(byte[] buf)
        {
            ByteArray ba = new ByteArray(buf);
            getData(ba);
        }
        public override void packData(ByteArray ba)
        {
            packHeader(ba);
            ba.write(userID);
            ba.write(bookID);
            ba.write(chapterID);
            ba.write(mright);
            ba.write(tright);
            ba.write(answerTime);
            packTail(ba);
        }
    }

    // 上行消息格式（结束答题）
    public class RecAnswerEnd : MsgHead
    {
        public uint gold;
        public uint star;
        public uint awardGold;
        public byte chapterStar;
        /// <summary>
        /// myRank is created at construction because getData reads straight into its fields by ref.
        /// If it were null, those reads would throw a NullReferenceException.
        /// </summary>
        public List<RankInfo> listRank = new List<RankInfo>();
        public RankInfo myRank = new RankInfo();

        public RecAnswerEnd()
        {
            protocol_id = 22221;
        }
        public RecAnswerEnd(byte[] buf)
        {
            ByteArray ba = new ByteArray(buf);
            getData(ba);
        }
        /// <summary>
        /// Four scalars, then a counted RankInfo list, then one more RankInfo record for myRank
        /// with no count in front of it. That record is read field by field in the same seven-field
        /// order as the list items.
        /// </summary>
        public override void getData(ByteArray ba)
        {
            getHeader(ba);
            ba.read(ref gold);
            ba.read(ref star);
            ba.read(ref awardGold);
            ba.read(ref chapterStar);
            ushort size = 0;
            ba.read(ref size);
            for (ushort i = 0; i < size; i++)
            {
                RankInfo info = new RankInfo();
                ba.read(ref info.rank);
                ba.read(ref info.name);
                ba.read(ref info.gradeNo);
                ba.read(ref info.classNo);
                ba.read(ref info.star3);
                ba.read(ref info.star2);
                ba.read(ref info.star1);
                listRank.Add(info);
            }
            // This record follows the last list entry, so the whole list must be read before it.
            // Its position is the only thing that separates it from the list.
            ba.read(ref myRank.rank);
            ba.read(ref myRank.name);
            ba.read(ref myRank.gradeNo);
            ba.read(ref myRank.classNo);
            ba.read(ref myRank.star3);
            ba.read(ref myRank.star2);
            ba.read(ref myRank.star1);
        }
    }

    // 发送消息格式（使用道具）
    public class ReqUseItem : MsgHead
    {
        public uint userID;
        public uint bookID;
        public uint chapterID;
        /// <summary>
        /// itemID goes last, after the user, book and chapter ids.
        /// </summary>
        public uint itemID;

        public ReqUseItem()
        {
            protocol_id = 2223;
        }
        public ReqUseItem(byte[] buf)
        {
            ByteArray ba = new ByteArray(buf);
            getData(ba);
        }
        public override void packData(ByteArray ba)
        {
            packHeader(ba);
            ba.write(userID);
            ba.write(bookID);
            ba.write(chapterID);
            ba.write(itemID);
            packTail(ba);
        }
    }

    // 上行消息格式（使用道具）
    public class RecUseItem : MsgHead
    {
        public sbyte result;
        public uint itemID;
        public uint itemCount;

        public RecUseItem()
        {
            protocol_id = 22223;
        }
        public RecUseItem(byte[] buf)
        {
            ByteArray ba = new ByteArray(buf);
            getData(ba);
        }
        public override void getData(ByteArray ba)
        {
            getHeader(ba);
            // Read as result, itemID, itemCount.
            ba.read(ref result);
            ba.read(ref itemID);
            ba.read(ref itemCount);
        }
    }


    // 发送消息（期末考试）
    public class ReqExam : MsgHead
    {
        /// <summary>
        /// Sends only userID after the header, under id 2300.
        /// </summary>
        public uint userID;

        public ReqExam()
        {
            protocol_id = 2300;
        }
        public ReqExam(byte[] buf)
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
}
