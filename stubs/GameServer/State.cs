// A plain stand-in for the real game server's data: the in-memory state, seeded from one JSON file (seed.json).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;

namespace GameServer
{
    public class State
    {
        public string minVersion;                   // ReqLogin.version below this: -4
        public School school;
        public Dictionary<string, string> config;   // RecLogin.listConfig (timeLimitInDay, grade123GuanTime, grade456GuanTime; seconds)
        public uint cooldown;                       // seconds a chapter waits after a failed answer (0 stars)
        public List<User> users;
        public List<Book> books;
        public List<Notice> notices;
        public List<MallItem> mall;                 // prices and limits as item.xml
        public List<uint> titleStars;               // stars needed for title 1, 2, ... (title.xml)
        public List<CheckinAward> checkin;          // one per day of the round
        public List<Exam> exams;

        public static State Load(string file)
        {
            JsonSerializerOptions options = new JsonSerializerOptions();
            options.IncludeFields = true;
            options.ReadCommentHandling = JsonCommentHandling.Skip;
            State s = JsonSerializer.Deserialize<State>(File.ReadAllText(file), options);
            foreach (User u in s.users)
            {
                u.pwdHash = Hash(u.userID, u.password);
            }
            return s;
        }

        // what the client sends as a password: MD5 (lowercase hex) of UTF-8 "userID@jalvoto@password.ToLower()"
        public static string Hash(uint userID, string password)
        {
            byte[] hash = MD5.HashData(Encoding.UTF8.GetBytes(userID + "@jalvoto@" + password.ToLower()));
            return Convert.ToHexString(hash).ToLower();
        }

        public static DateTime Time(string s)
        {
            return DateTime.ParseExact(s, "yyyy-MM-dd HH:mm", CultureInfo.InvariantCulture);
        }

        public User user(uint userID)
        {
            return users.Find(u => u.userID == userID);
        }

        public User userByAccount(string account)
        {
            return users.Find(u => string.Equals(u.account, account, StringComparison.OrdinalIgnoreCase));
        }

        public Book book(uint bookID)
        {
            return books.Find(b => b.id == bookID);
        }

        public Machine machine(string mac)
        {
            return school.machines.Find(m => string.Equals(m.mac, mac, StringComparison.OrdinalIgnoreCase));
        }

        // the user's stars per chapter of a book (index = chapterID - 1)
        public List<byte> stars(User u, Book b)
        {
            List<byte> list;
            if (!u.chapterStars.TryGetValue(b.id, out list))
            {
                list = new List<byte>();
                u.chapterStars[b.id] = list;
            }
            while (list.Count < b.chapters)
            {
                list.Add(0);
            }
            return list;
        }

        // counts of chapters with 3, 2 and 1 stars over all books: [0] unused
        public int[] starCounts(User u)
        {
            int[] counts = new int[4];
            foreach (List<byte> list in u.chapterStars.Values)
            {
                foreach (byte s in list)
                {
                    counts[s]++;
                }
            }
            return counts;
        }

        public uint title(uint star)
        {
            uint id = 0;
            for (int i = 0; i < titleStars.Count && star >= titleStars[i]; i++)
            {
                id = (uint)(i + 1);
            }
            return id;
        }
    }

    public class School
    {
        public uint id;
        public string name = string.Empty;
        public List<Machine> machines = new List<Machine>();
    }

    // a registered machine code and the class it stands in
    public class Machine
    {
        public string mac = string.Empty;
        public uint gradeID;
        public byte gradeNo;
        public uint classID;
        public byte classNo;
        public byte cameraFlag;
        public byte specialFlag;
    }

    public class User
    {
        public uint userID;
        public string account = string.Empty;
        public string name = string.Empty;
        public string initials = string.Empty;      // pinyin initials of the name, lowercase letters
        public string password = string.Empty;      // plain; see State.Hash
        public uint gradeID;
        public byte gradeNo;
        public uint classID;
        public byte classNo;
        public uint gold;
        public uint star;
        public byte sex;                            // 1 boy, 2 girl
        public uint cloth;
        public uint pet;
        public Dictionary<uint, uint> bag = new Dictionary<uint, uint>();   // itemID -> count
        public uint pvpScore;
        public string qrcode = string.Empty;
        public string finger = string.Empty;        // fingerprint template
        public byte fingerFlag;
        public uint lastBookID;
        public uint lastChapterID;
        public byte checkinDay;                     // day of the round checked in last
        public uint checkinCount;
        public string lastCheckin = string.Empty;   // yyyy-MM-dd
        public uint leftTimeInDay;                  // seconds
        public Dictionary<uint, List<byte>> chapterStars = new Dictionary<uint, List<byte>>();  // bookID -> stars per chapter
        public List<uint> collect = new List<uint>();
        public List<uint> friends = new List<uint>();   // userIDs, on both sides

        // not in the seed
        public string pwdHash;
        public Dictionary<ulong, DateTime> cooldown = new Dictionary<ulong, DateTime>();   // bookID << 32 | chapterID -> end
        public List<uint> readNotices = new List<uint>();
        public Dictionary<uint, int> examQuestions = new Dictionary<uint, int>();   // examID -> questions given
        public Dictionary<uint, byte> examScores = new Dictionary<uint, byte>();
    }

    // question ids of a book are 1 .. chapters * questions, chapter c holding (c-1)*questions+1 .. c*questions
    public class Book
    {
        public uint id;
        public string name = string.Empty;
        public byte type;                           // 1-6
        public byte recommend;
        public byte hot;
        public string updateTime = string.Empty;
        public List<uint> grades = new List<uint>();    // gradeIDs that read it
        public int chapters;
        public int questions;                       // per chapter
    }

    public class Notice
    {
        public uint id;
        public byte type;                           // 1 login window (read once), 2 scrolling line
        public string text = string.Empty;
    }

    public class MallItem
    {
        public uint itemID;
        public uint price;
        public uint limit;
    }

    public class CheckinAward
    {
        public byte day;
        public byte awardType;                      // 1 gold, 2 item
        public uint itemID;
        public ushort gold;
    }

    public class Exam
    {
        public uint id;
        public string title = string.Empty;
        public string beginTime = string.Empty;     // yyyy-MM-dd HH:mm
        public string endTime = string.Empty;
        public List<uint> grades = new List<uint>();
        public List<uint> books = new List<uint>();
        public int count;                           // questions
        public uint time;                           // seconds to answer
    }
}
