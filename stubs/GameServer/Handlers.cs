// A plain stand-in for the real game server: the request handlers. Each reads its request in the order the
// client's Req*.packData writes it and writes its response in the order the client's Rec*.getData reads it.
using System;
using System.Collections.Generic;
using System.Linq;

namespace GameServer
{
    public partial class Server
    {
        void register()
        {
            registerPvp();
            registerFriend();
            handlers[2400] = schoolByMac;
            handlers[2001] = userIDByAccount;
            handlers[2002] = usersByInitials;
            handlers[2000] = login;
            handlers[2010] = logout;
            handlers[2100] = changePwd;
            handlers[2200] = bookList;
            handlers[2201] = collectBook;
            handlers[2210] = chapterInfo;
            handlers[2220] = answerBegin;
            handlers[2221] = answerEnd;
            handlers[2223] = useItem;
            handlers[2121] = buyItem;
            handlers[2110] = bagInfo;
            handlers[2111] = useCloth;
            handlers[2112] = usePet;
            handlers[2120] = mallInfo;
            handlers[2101] = readBookCount;
            handlers[2131] = rankGrade;
            handlers[2132] = rankClass;
            handlers[2151] = stuInfo;
            handlers[2150] = announceRead;
            handlers[2300] = examList;
            handlers[2301] = examBegin;
            handlers[2302] = examEnd;
            handlers[2140] = checkinInfo;
            handlers[2141] = checkin;
            handlers[2401] = regMac;
            handlers[2402] = regFinger;
            handlers[4000] = faceLiveness;
            handlers[4002] = faceDetect;
        }

        // ---- login and books

        // ReqSchoolByMac -> RecSchoolByMac: the school, class and flags of a registered machine; zeros if unknown
        void schoolByMac(Client c, Reader r)
        {
            Machine m = state.machine(r.Str());
            ByteArray ba = frame(22400);
            ba.write(m != null ? state.school.id : 0u);
            m = m ?? new Machine();
            ba.write(m.gradeID);
            ba.write(m.gradeNo);
            ba.write(m.classID);
            ba.write(m.classNo);
            ba.write(m.specialFlag);
            ba.write(m.cameraFlag);
            send(c, ba);
        }

        // ReqGetUserID -> RecGetUserID
        void userIDByAccount(Client c, Reader r)
        {
            User u = state.userByAccount(r.Str());
            ByteArray ba = frame(22001);
            ba.write((sbyte)(u != null ? 1 : -1));
            ba.write(u != null ? u.userID : 0u);
            send(c, ba);
        }

        // ReqGetUserPinyin -> RecGetUserPinyin: the school's users whose name initials match
        void usersByInitials(Client c, Reader r)
        {
            string pinyin = r.Str().ToLower();
            uint schoolID = r.U32();
            List<User> list = state.users.FindAll(u => schoolID == state.school.id && u.initials == pinyin);
            ByteArray ba = frame(22002);
            writeUsers(ba, list);
            send(c, ba);
        }

        // PinyinInfo and FaceDetectInfo: userID, account, name, gradeNo, classNo
        static void writeUsers(ByteArray ba, List<User> list)
        {
            ba.write((ushort)list.Count);
            foreach (User u in list)
            {
                ba.write(u.userID);
                ba.write(u.account);
                ba.write(u.name);
                ba.write(u.gradeNo);
                ba.write(u.classNo);
            }
        }

        // ReqLogin -> RecLogin: 1 ok, -1 wrong account/password, -2 bad QR code, -3 finger mismatch, -4 version too low
        void login(Client c, Reader r)
        {
            byte action = r.U8();
            string code = r.Str();
            string pwd = r.Str();
            uint schoolID = r.U32();
            string platform = r.Str();
            string machineCode = r.Str();
            string version = r.Str();

            bool inSchool = schoolID == 0 || schoolID == state.school.id;
            User u = null;
            sbyte result;
            if (older(version, state.minVersion))
            {
                result = -4;
            }
            else if (action == 1 || action == 4)    // LoginWay.Account, LoginWay.Pinyin
            {
                u = state.userByAccount(code);
                result = (sbyte)(inSchool && u != null && u.pwdHash == pwd ? 1 : -1);
            }
            else if (action == 2)                   // LoginWay.Qrcode
            {
                u = state.users.Find(x => x.qrcode.Length > 0 && x.qrcode == code);
                result = (sbyte)(inSchool && u != null ? 1 : -2);
            }
            else if (action == 3)                   // LoginWay.Finger
            {
                u = state.users.Find(x => x.fingerFlag == 1 && x.finger == code);
                result = (sbyte)(inSchool && u != null ? 1 : -3);
            }
            else
            {
                result = 0;
            }

            bool ok = result == 1;
            Machine m = ok ? state.machine(machineCode) : null;
            if (ok)
            {
                endSession(c);
                c.userID = u.userID;
                c.loginTime = DateTime.Now;
                online[u.userID] = c;
            }
            else
            {
                u = new User();
            }
            List<KeyValuePair<uint, uint>> bag = u.bag.Where(p => p.Value > 0).ToList();
            List<Notice> notices = ok ? state.notices.FindAll(n => !u.readNotices.Contains(n.id)) : new List<Notice>();

            ByteArray ba = frame(22000);
            ba.write(result);
            ba.write(u.userID);
            ba.write(u.account);
            ba.write(u.name);
            ba.write(ok ? state.school.id : 0u);
            ba.write(ok ? state.school.name : string.Empty);
            ba.write(u.gradeID);
            ba.write(u.gradeNo);
            ba.write(u.classID);
            ba.write(u.classNo);
            ba.write(u.gold);
            ba.write(u.star);
            ba.write(u.sex);
            ba.write(u.pet);
            ba.write(u.cloth);
            ba.write(u.lastBookID);
            ba.write(u.lastChapterID);
            ba.write(u.checkinDay);
            ba.write(u.checkinCount);
            ba.write(u.fingerFlag);
            ba.write((ushort)state.config.Count);
            foreach (KeyValuePair<string, string> p in state.config)
            {
                ba.write(p.Key);
                ba.write(p.Value);
            }
            ba.write((ushort)bag.Count);
            foreach (KeyValuePair<uint, uint> p in bag)
            {
                ba.write(p.Key);
                ba.write(p.Value);
            }
            ba.write((ushort)notices.Count);
            foreach (Notice n in notices)
            {
                ba.write(n.id);
                ba.write(n.type);
                ba.write(n.text);
            }
            ba.write(m != null ? m.specialFlag : (byte)0);
            ba.write(u.leftTimeInDay);
            send(c, ba);
        }

        static bool older(string version, string min)
        {
            Version v, m;
            return Version.TryParse(version, out v) && Version.TryParse(min, out m) && v < m;
        }

        // ReqLogout -> RecLogout
        void logout(Client c, Reader r)
        {
            uint userID = r.U32();
            bool ok = c.userID != 0 && c.userID == userID;
            if (ok)
            {
                endSession(c);
            }
            ByteArray ba = frame(22010);
            ba.write((sbyte)(ok ? 1 : -1));
            send(c, ba);
        }

        // ReqChangePwd -> RecChangePwd: pwd0 must be the hash of the current password; pwd1 becomes it
        void changePwd(Client c, Reader r)
        {
            User u = state.user(r.U32());
            string pwd0 = r.Str();
            string pwd1 = r.Str();
            bool ok = u != null && u.pwdHash == pwd0;
            if (ok)
            {
                u.pwdHash = pwd1;
            }
            ByteArray ba = frame(22100);
            ba.write((sbyte)(ok ? 1 : -1));
            send(c, ba);
        }

        // ReqBook -> RecBook: the books of the school for the grade
        void bookList(Client c, Reader r)
        {
            User u = state.user(r.U32());
            uint schoolID = r.U32();
            uint gradeID = r.U32();
            List<Book> list = state.books.FindAll(b => schoolID == state.school.id && b.grades.Contains(gradeID));
            ByteArray ba = frame(22200);
            ba.write((ushort)list.Count);
            foreach (Book b in list)
            {
                ba.write(b.id);
                ba.write(b.name);
                ba.write(b.type);
                ba.write(b.recommend);
                ba.write(b.hot);
                ba.write((byte)(u.collect.Contains(b.id) ? 1 : 0));
                ba.write(b.updateTime);
            }
            send(c, ba);
        }

        // ---- chapters, answering, items

        // ReqCollectBook -> RecCollectBook: action 1 collect, -1 uncollect
        void collectBook(Client c, Reader r)
        {
            User u = state.user(r.U32());
            Book b = state.book(r.U32());
            sbyte action = r.S8();
            bool ok = b != null && (action == 1 || action == -1);
            if (ok)
            {
                u.collect.Remove(b.id);
                if (action == 1)
                {
                    u.collect.Add(b.id);
                }
            }
            ByteArray ba = frame(22201);
            ba.write((sbyte)(ok ? 1 : -1));
            send(c, ba);
        }

        // ReqChapterInfo -> RecChapterInfo: star and cooldown left per chapter
        void chapterInfo(Client c, Reader r)
        {
            User u = state.user(r.U32());
            Book b = state.book(r.U32());
            List<byte> stars = state.stars(u, b);
            ByteArray ba = frame(22210);
            ba.write((ushort)b.chapters);
            for (int i = 0; i < b.chapters; i++)
            {
                ba.write((uint)(i + 1));
                ba.write(stars[i]);
                ba.write(cooldownLeft(u, b.id, (uint)(i + 1)));
            }
            send(c, ba);
        }

        uint cooldownLeft(User u, uint bookID, uint chapterID)
        {
            DateTime end;
            if (!u.cooldown.TryGetValue(((ulong)bookID << 32) | chapterID, out end) || end <= DateTime.Now)
            {
                return 0;
            }
            return (uint)Math.Ceiling((end - DateTime.Now).TotalSeconds);
        }

        // ReqAnswerBegin -> RecAnswerBegin: refused (-1) with the cooldown left while one runs
        void answerBegin(Client c, Reader r)
        {
            User u = state.user(r.U32());
            uint bookID = r.U32();
            uint chapterID = r.U32();
            uint cd = cooldownLeft(u, bookID, chapterID);
            if (cd == 0)
            {
                u.lastBookID = bookID;
                u.lastChapterID = chapterID;
            }
            ByteArray ba = frame(22220);
            ba.write((sbyte)(cd == 0 ? 1 : -1));
            ba.write(cd);
            send(c, ba);
        }

        // ReqAnswerEnd -> RecAnswerEnd: stars from the right answers (of 10: 10 three, 8 two, 6 one), a gold a right
        // answer, the cooldown after 0 stars, the chapter's rank in the school and the user's own place
        void answerEnd(Client c, Reader r)
        {
            User u = state.user(r.U32());
            Book b = state.book(r.U32());
            uint chapterID = r.U32();
            int right = r.U16() + r.U16();
            float answerTime = r.F32();

            byte star = (byte)(right >= 10 ? 3 : right >= 8 ? 2 : right >= 6 ? 1 : 0);
            uint awardGold = (uint)right;
            int i = (int)chapterID - 1;
            List<byte> stars = state.stars(u, b);
            if (star > stars[i])
            {
                u.star += (uint)(star - stars[i]);
                stars[i] = star;
            }
            u.gold += awardGold;
            if (star == 0)
            {
                u.cooldown[((ulong)b.id << 32) | chapterID] = DateTime.Now.AddSeconds(state.cooldown);
            }

            List<User> rank = state.users.Where(x => state.stars(x, b)[i] > 0)
                .OrderByDescending(x => state.stars(x, b)[i]).ThenBy(x => x.userID).ToList();
            int top = Math.Min(rank.Count, 10);
            ByteArray ba = frame(22221);
            ba.write(u.gold);
            ba.write(u.star);
            ba.write(awardGold);
            ba.write(star);
            ba.write((ushort)top);
            for (int n = 0; n < top; n++)
            {
                writeChapterRank(ba, (uint)(n + 1), rank[n], state.stars(rank[n], b)[i]);
            }
            writeChapterRank(ba, (uint)(rank.IndexOf(u) + 1), u, stars[i]);
            send(c, ba);
        }

        // RankInfo with the chapter's star as one of star3/star2/star1
        void writeChapterRank(ByteArray ba, uint rank, User u, byte star)
        {
            writeRank(ba, rank, u, star == 3 ? 1 : 0, star == 2 ? 1 : 0, star == 1 ? 1 : 0);
        }

        void writeRank(ByteArray ba, uint rank, User u, int star3, int star2, int star1)
        {
            ba.write(rank);
            ba.write(u.name);
            ba.write(u.gradeNo);
            ba.write(u.classNo);
            ba.write((ushort)star3);
            ba.write((ushort)star2);
            ba.write((ushort)star1);
        }

        // ReqUseItem -> RecUseItem: one less of an owned item
        void useItem(Client c, Reader r)
        {
            User u = state.user(r.U32());
            uint bookID = r.U32();
            uint chapterID = r.U32();
            uint itemID = r.U32();
            uint n = itemCount(u, itemID);
            bool ok = n > 0;
            if (ok)
            {
                u.bag[itemID] = --n;
            }
            ByteArray ba = frame(22223);
            ba.write((sbyte)(ok ? 1 : -1));
            ba.write(itemID);
            ba.write(n);
            send(c, ba);
        }

        static uint itemCount(User u, uint itemID)
        {
            uint n;
            return u.bag.TryGetValue(itemID, out n) ? n : 0;
        }

        // ReqBuyItem -> RecBuyItem: gold and count after buying (within the item's limit, with enough gold)
        void buyItem(Client c, Reader r)
        {
            User u = state.user(r.U32());
            uint itemID = r.U32();
            byte num = r.U8();
            MallItem item = state.mall.Find(m => m.itemID == itemID);
            bool ok = item != null && num > 0 && itemCount(u, itemID) + num <= item.limit && u.gold >= item.price * num;
            if (ok)
            {
                u.gold -= item.price * num;
                u.bag[itemID] = itemCount(u, itemID) + num;
            }
            ByteArray ba = frame(22121);
            ba.write((sbyte)(ok ? 1 : -1));
            ba.write(u.gold);
            ba.write(itemID);
            ba.write(itemCount(u, itemID));
            send(c, ba);
        }

        // ---- bag, mall, ranks, student info

        // ReqBagInfo -> RecBagInfo
        void bagInfo(Client c, Reader r)
        {
            User u = state.user(r.U32());
            List<KeyValuePair<uint, uint>> bag = u.bag.Where(p => p.Value > 0).ToList();
            ByteArray ba = frame(22110);
            ba.write((ushort)bag.Count);
            foreach (KeyValuePair<uint, uint> p in bag)
            {
                ba.write(p.Key);
                ba.write(p.Value);
            }
            send(c, ba);
        }

        // ReqUseCloth -> RecUseCloth, ReqUsePet -> RecUsePet: only an owned one
        void useCloth(Client c, Reader r)
        {
            User u = state.user(r.U32());
            u.cloth = use(c, 22111, u, r.U32(), u.cloth);
        }

        void usePet(Client c, Reader r)
        {
            User u = state.user(r.U32());
            u.pet = use(c, 22112, u, r.U32(), u.pet);
        }

        // answers with the one now in use
        uint use(Client c, int id, User u, uint itemID, uint current)
        {
            bool ok = itemCount(u, itemID) > 0;
            ByteArray ba = frame(id);
            ba.write((sbyte)(ok ? 1 : -1));
            ba.write(ok ? itemID : current);
            send(c, ba);
            return ok ? itemID : current;
        }

        // ReqMallInfo -> RecMallInfo: the item ids on sale
        void mallInfo(Client c, Reader r)
        {
            r.U32();
            ByteArray ba = frame(22120);
            ba.write((ushort)state.mall.Count);
            foreach (MallItem m in state.mall)
            {
                ba.write(m.itemID);
            }
            send(c, ba);
        }

        // ReqReadBookCount -> RecReadBookCount: books with every chapter starred, and books begun but not passed
        void readBookCount(Client c, Reader r)
        {
            User u = state.user(r.U32());
            uint pass = 0;
            uint nopass = 0;
            foreach (Book b in readBooks(u))
            {
                if (state.stars(u, b).All(s => s > 0))
                {
                    pass++;
                }
                else
                {
                    nopass++;
                }
            }
            ByteArray ba = frame(22101);
            ba.write(pass);
            ba.write(nopass);
            send(c, ba);
        }

        // books with a star in some chapter
        List<Book> readBooks(User u)
        {
            return state.books.FindAll(b => state.stars(u, b).Any(s => s > 0));
        }

        // users ordered by their counts of 3-, 2- and 1-star chapters
        List<User> ranked(IEnumerable<User> users)
        {
            return users.OrderByDescending(x => state.starCounts(x)[3]).ThenByDescending(x => state.starCounts(x)[2])
                .ThenByDescending(x => state.starCounts(x)[1]).ThenBy(x => x.userID).ToList();
        }

        // ReqRankGrade -> RecRankGrade: one page of the grade's rank
        void rankGrade(Client c, Reader r)
        {
            r.U32();
            uint schoolID = r.U32();
            uint gradeNo = r.U32();
            int page = r.U16();
            int perPage = r.U8();
            List<User> list = ranked(state.users.Where(x => schoolID == state.school.id && x.gradeNo == gradeNo));
            int first = Math.Min((page - 1) * perPage, list.Count);
            int n = Math.Min(perPage, list.Count - first);
            ByteArray ba = frame(22131);
            ba.write((ushort)n);
            for (int i = first; i < first + n; i++)
            {
                int[] counts = state.starCounts(list[i]);
                writeRank(ba, (uint)(i + 1), list[i], counts[3], counts[2], counts[1]);
            }
            send(c, ba);
        }

        // ReqRankClass -> RecRankClass: one page of the rank of the user's class
        void rankClass(Client c, Reader r)
        {
            User u = state.user(r.U32());
            int page = r.U16();
            int perPage = r.U8();
            List<User> list = ranked(state.users.Where(x => x.classID == u.classID));
            int first = Math.Min((page - 1) * perPage, list.Count);
            int n = Math.Min(perPage, list.Count - first);
            ByteArray ba = frame(22132);
            ba.write((ushort)n);
            for (int i = first; i < first + n; i++)
            {
                int[] counts = state.starCounts(list[i]);
                ba.write((uint)(i + 1));
                ba.write(list[i].userID);
                ba.write(list[i].name);
                ba.write((ushort)counts[3]);
                ba.write((ushort)counts[2]);
                ba.write((ushort)counts[1]);
            }
            send(c, ba);
        }

        // ReqStuInfo -> RecStuInfo: a student's look, class, title, stars and the books read
        void stuInfo(Client c, Reader r)
        {
            User u = state.user(r.U32());
            bool ok = u != null;
            List<Book> books = ok ? readBooks(u) : new List<Book>();
            u = u ?? new User();
            ByteArray ba = frame(22151);
            ba.write((sbyte)(ok ? 1 : -1));
            ba.write(u.cloth);
            ba.write(u.pet);
            ba.write((sbyte)u.sex);
            ba.write(u.name);
            ba.write((uint)u.gradeNo);
            ba.write((uint)u.classNo);
            ba.write(state.title(u.star));
            ba.write(u.star);
            ba.write((uint)books.Count);
            ba.write((ushort)books.Count);
            foreach (Book b in books)
            {
                ba.write(b.id);
                ba.write(b.name);
            }
            send(c, ba);
        }

        // ReqAnnounceRead (no response): a login notice read is not sent again
        void announceRead(Client c, Reader r)
        {
            User u = state.user(r.U32());
            uint id = r.U32();
            if (!u.readNotices.Contains(id))
            {
                u.readNotices.Add(id);
            }
        }

        // ---- exams, check-in

        // ReqExam -> RecExam: the running exams of the user's grade
        void examList(Client c, Reader r)
        {
            User u = state.user(r.U32());
            List<Exam> list = state.exams.FindAll(e => e.grades.Contains(u.gradeID) && running(e));
            ByteArray ba = frame(22300);
            ba.write((ushort)list.Count);
            foreach (Exam e in list)
            {
                ba.write(e.id);
                ba.write(e.title);
                ba.write(e.beginTime);
                ba.write(e.endTime);
                ba.write((uint)(State.Time(e.endTime) - DateTime.Now).TotalSeconds);
                ba.write((ushort)e.books.Count);
                foreach (uint id in e.books)
                {
                    ba.write(id);
                }
            }
            send(c, ba);
        }

        static bool running(Exam e)
        {
            return State.Time(e.beginTime) <= DateTime.Now && DateTime.Now < State.Time(e.endTime);
        }

        // ReqExamBegin -> RecExamBegin: questions drawn at random from the exam's books, and the time to answer
        void examBegin(Client c, Reader r)
        {
            User u = state.user(r.U32());
            uint examID = r.U32();
            Exam e = state.exams.Find(x => x.id == examID && x.grades.Contains(u.gradeID) && running(x));
            List<uint[]> questions = new List<uint[]>();
            if (e != null)
            {
                foreach (uint bookID in e.books)
                {
                    Book b = state.book(bookID);
                    for (int q = 1; q <= b.chapters * b.questions; q++)
                    {
                        questions.Add(new uint[] { bookID, (uint)q });
                    }
                }
                questions = questions.OrderBy(q => Random.Shared.Next()).Take(e.count).ToList();
                u.examQuestions[examID] = questions.Count;
            }
            ByteArray ba = frame(22301);
            ba.write((ushort)questions.Count);
            foreach (uint[] q in questions)
            {
                ba.write(q[0]);
                ba.write(q[1]);
            }
            ba.write(e != null ? e.time : 0u);
            send(c, ba);
        }

        // ReqExamEnd -> RecExamEnd: score out of 100 from the right answers of the questions given
        void examEnd(Client c, Reader r)
        {
            User u = state.user(r.U32());
            uint examID = r.U32();
            int right = r.U16();
            int given;
            byte score = 0;
            if (u.examQuestions.TryGetValue(examID, out given) && given > 0)
            {
                score = (byte)Math.Min(100, right * 100 / given);
                u.examScores[examID] = score;
            }
            ByteArray ba = frame(22302);
            ba.write(score);
            send(c, ba);
        }

        // ReqCheckinInfo -> RecCheckinInfo: the award of each day of the round
        void checkinInfo(Client c, Reader r)
        {
            r.U32();
            ByteArray ba = frame(22140);
            ba.write((ushort)state.checkin.Count);
            foreach (CheckinAward a in state.checkin)
            {
                ba.write(a.day);
                ba.write(a.awardType);
                ba.write(a.itemID);
                ba.write(a.gold);
            }
            send(c, ba);
        }

        // ReqCheckin -> RecCheckin: once a day; the next day of the round gives its award (gold, or one item)
        void checkin(Client c, Reader r)
        {
            User u = state.user(r.U32());
            string today = DateTime.Today.ToString("yyyy-MM-dd");
            bool ok = u.lastCheckin != today;
            CheckinAward a = new CheckinAward();
            if (ok)
            {
                u.checkinDay = (byte)(u.checkinDay % state.checkin.Count + 1);
                u.checkinCount++;
                u.lastCheckin = today;
                a = state.checkin.Find(x => x.day == u.checkinDay);
                if (a.awardType == 2)
                {
                    u.bag[a.itemID] = itemCount(u, a.itemID) + 1;
                }
                else
                {
                    u.gold += a.gold;
                }
            }
            ByteArray ba = frame(22141);
            ba.write((sbyte)(ok ? 1 : -1));
            ba.write((byte)u.checkinCount);
            ba.write(u.checkinDay);
            ba.write(a.awardType);
            ba.write(a.awardType == 2 ? a.itemID : a.gold);
            send(c, ba);
        }
    }
}
