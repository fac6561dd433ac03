/*
 * Plays PVP scenarios end to end, with the game driving one user through its UI and PvpPlayer
 * socket clients acting as the other users. The scenarios cover entering the hall, filtering
 * books, creating, joining, watching, leaving and disbanding face-to-face rooms, and playing a 1v1
 * match to a win, a loss or a draw. Helpers wrap the UI paths of the five panels and wait with
 * Until after each step for the server's reply or the UI's change. Dispose closes every client
 * made through Player after each test, and every test ends with LeaveHall so the next one starts
 * on the main panel.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BookMsg;
using UnityEngine;
using Xunit;

namespace Book.Tests
{
    // PVP hall, face-to-face rooms, the 1v1 match; the rules: join errors, start only with a participant,
    // the first answer deciding a question, a draw. The game plays one side, raw protocol clients
    // (PvpPlayer) the others. Users of seed.json only these tests use, grade 2: 20249001 and 20249002 (both books
    // passed), 20249003 (小王子 passed; only watches, so keeps all brain points), 20249004 (no book passed), 20249005.
    [Collection("game")]
    public sealed class PvpTests : IDisposable
    {
        const string Hall = "UI Root/Anchor/PvpMainPanel/Window/";
        const string Face = "UI Root/Anchor/PvpFacePanel/Window/";
        const string Room = "UI Root/Anchor/PvpRoomPanel/Window/";
        const string Match = "UI Root/Anchor/Pvp11Panel/Window/";
        const string Result = "UI Root/Anchor/PvpResultPanel/Window/";

        readonly Game game;
        readonly List<PvpPlayer> players = new List<PvpPlayer>();
        /// <summary>
        /// Raised by the two handlers registered in the constructor. EnterHall reads it before the
        /// click and waits for exactly two more.
        /// </summary>
        readonly int[] halls = { 0 };   // rank lists and brain points the game got

        public PvpTests(Game game)
        {
            this.game = game;
            // The counter only grows, so callers compare it with a value read just before their
            // action rather than with an absolute number.
            MessageManager.register(11101, (id, data) => halls[0]++);
            MessageManager.register(11104, (id, data) => halls[0]++);
        }

        public void Dispose() => players.ForEach(p => p.Dispose());

        void Click(string path) => game.Do("click " + path);
        void Until(Func<bool> condition, string what) => Assert.True(game.Until(condition), what);
        static bool Enabled(string path) => ConsolePlayer.FindPath(path).GetComponent<UIButton>().isEnabled;
        static string[] Texts(string under, params string[] paths) => paths.Select(p => Game.Text(under + p)).ToArray();
        /// <summary>
        /// Reads the label at the given path under each child of the grid in sibling order, so the
        /// arrays below compare names in display order.
        /// </summary>
        static string[] Names(string grid, string label) => ConsolePlayer.FindPath(grid).transform.Cast<Transform>().Select(t => t.Find(label).GetComponent<UILabel>().text).ToArray();
        static string Sprite(string path) => ConsolePlayer.FindPath(path).GetComponent<UISprite>().spriteName;
        static float Hp(string side) => ConsolePlayer.FindPath(Match + "Player/" + side + "/Hp").GetComponent<UISlider>().value;
        /// <summary>
        /// Counts clones of an effect prefab under the EffectManager object, so a test compares
        /// before and after instead of expecting a fixed count.
        /// </summary>
        static int Effects(string name) => EffectManager.instance.transform.Cast<Transform>().Count(t => t.name == name + "(Clone)");
        static RecAnswer Asked() => PvpPlayer.Asked();
        void Ask(PvpPlayer p, MsgHead request, int reply) => p.Ask(game, request, reply);
        void Answer(PvpPlayer p, uint room, bool right) => p.Answer(game, room, right);

        PvpPlayer Player(uint userID)
        {
            // The id gives the login: 1902 minus 1900 is 2, appended to "2024900" and "90000", so
            // account 20249002 with password 900002; this holds only for ids 1901 to 1909. The
            // constructor logs the client in before it is added to the list.
            players.Add(new PvpPlayer(userID, "2024900" + (userID - 1900), "90000" + (userID - 1900)));
            return players.Last();
        }

        void EnterHall(string account, string password)
        {
            game.LogIn(account, password);
            int n = halls[0];
            Click(Game.Main + "btnPvp");
            // The wait passes only when the hall score shows, no confirm dialog is up, and the
            // counter is exactly two above its value before the click.
            Until(() => Game.Active(Hall + "Top/Score") && !Game.Active(Game.Confirm + "Label") && halls[0] == n + 2, "no hall");
        }

        void LeaveHall()
        {
            Click(Hall + "Top/BackButton");
            Until(() => Game.Active(Game.Main + "btnLogout"), "no main panel");
        }

        // from the hall, a room on the first passed book (小王子); its number
        uint CreateRoom()
        {
            Click(Hall + "WindowMain/FaceButton");
            Click(Face + "SelectWindow/CreateButton");
            // The grid path without an index takes the first book cell found. The returned number
            // is read from the room panel, so it is whatever the server assigned.
            Click(Face + "CreateWindow/ScrollView/Grid/prefabBook(Clone)");
            Click(Face + "CreateWindow/ConfirmButton");
            Until(() => Game.Active(Room + "Info/Room"), "no room");
            return uint.Parse(Game.Text(Room + "Info/Room"));
        }

        // from the hall, the join window: a digit taken back, the room's six digits, confirm
        void JoinRoom(uint room)
        {
            Click(Hall + "WindowMain/FaceButton");
            Click(Face + "SelectWindow/JoinButton");
            Click(Face + "JoinWindow/joinKeyboard/9");
            Click(Face + "JoinWindow/BaskspaceButton");
            // D6 pads to six digits, so room 0 is entered as 000000, and each digit is clicked as
            // the keyboard key named by that character.
            room.ToString("D6").ToList().ForEach(d => Click(Face + "JoinWindow/joinKeyboard/" + d));
            Click(Face + "JoinWindow/ConfirmButton");
        }

        // from the hall of 20249001: the game creates a room, 20249002 joins, the game starts, both load
        PvpPlayer StartMatch(out uint room)
        {
            room = CreateRoom();
            PvpPlayer other = Player(1902);
            // The test waits for the join reply and then for the start button, which the owner's
            // panel enables only once a participant is in the room.
            Ask(other, new ReqFaceJoinRoom { userID = 1902, roomID = room }, 11302);
            Until(() => Enabled(Room + "StartButton"), "start disabled");
            Click(Room + "StartButton");
            // Loading must show on the game and the other client must hold exactly one 11320
            // frame; its ReqMatchReady is then sent without waiting for a reply.
            Until(() => Game.Active("UI Root/Anchor/Pvp11Panel/Loading") && other.Count(11320) == 1, "no loading");
            other.Send(new ReqMatchReady { userID = 1902, roomID = room });
            return other;
        }

        // waits for question n on the game, then answers it as a player: the right answer or a wrong one
        void Reply(int n, bool right)
        {
            // A question counts as shown when the question view is active, the mask is gone and
            // the match's private answerInfo, read through PvpPlayer.Asked, has index n.
            Until(() => Game.Active(Match + "Question") && !Game.Active(Match + "Mask") && Asked()?.questionIndex == n, "no question " + n);
            // The question is looked up by the room's book and the shown question's
            // nextQuestionID.
            QuestionData q = DataManager.instance.getQuestionData((int)Global.roomData.bookID, (int)Asked().nextQuestionID);
            // word is the right answer's text; rightAnswer is clamped to at least 1, so a zero
            // still reads answer[0].
            string Q = Match + "Question/", word = q.answer[Math.Max(q.rightAnswer, 1) - 1];
            string[][] pairs = q.answer.Select(a => a.Split(">>")).ToArray();
            string[] cells = Enumerable.Range(0, 10).Select(i => Q + "Crossword/wordCell/W" + i).ToArray();
            // Type 5 matches lines: each left cell L0..L3 is paired with the right cell holding
            // its partner from the pairs split on ">>", or for a wrong reply the next pair's
            // partner (index+1 mod 4, so pair 3 takes pair 0's). Types other than 1 are choices:
            // the first active option equal to word, or not equal when wrong. Type 1 is a
            // crossword: each letter's first active cell, or when wrong, word.Length cells ordered
            // so those showing word's first letter come last.
            IEnumerable<string> clicks = q.type == 5 ? Enumerable.Range(0, 4).SelectMany(i => new[] { Q + "LineMatch/leftCell/L" + i,
                    Enumerable.Range(0, 4).Select(r => Q + "LineMatch/rightCell/R" + r).First(r => Game.Text(r) == pairs[(Array.FindIndex(pairs, x => x[0] == Game.Text(Q + "LineMatch/leftCell/L" + i)) + (right ? 0 : 1)) % 4][1]) })
                : q.type != 1 ? Enumerable.Range(0, 4).Select(i => Q + "Choice/labelOption/L" + i).Where(c => Game.Active(c) && (Game.Text(c) == word) == right).Take(1)
                : right ? word.Select(ch => cells.First(x => Game.Active(x) && Game.Text(x) == ch.ToString()))
                : cells.OrderBy(x => Game.Text(x) == word.Substring(0, 1)).Take(word.Length);
            // ToList runs the lazy query, with all its Game.Text reads, before the first click
            // changes the panel.
            clicks.ToList().ForEach(Click);
        }

        [Fact]
        public void TheHallShowsTheUserTheRanksAPlayersInfoAndBrainPoints()
        {
            game.LogIn("20249004", "900004");
            Click(Game.Main + "btnPvp");
            // A user with no passed book is refused at the hall with a confirm message before the
            // next user enters.
            game.Confirmed("没有通关的书，无法进入竞技场！");
            EnterHall("20249003", "900003");
            Assert.Equal(new[] { "朱观战", "二年级1班", "1000", "MAX" }, Texts(Hall + "Top/", "Account/Name", "Account/Class", "Score", "Brain/Time"));
            Assert.True(Sprite(Hall + "Top/Brain/Icon/UISprite4") == "脑力图标" && DataManager.instance.getBookData(1) != null);
            string[] rank = Names(Hall + "WindowMain/Ranking/ScrollView/Grid", "Pvp/Name");
            // The first two ranks are compared after sorting, so their order between themselves
            // does not matter; the other three must appear in this order.
            Assert.Equal(new[] { "杨挑战", "韩擂台" }.OrderBy(n => n), rank.Take(2).OrderBy(n => n));
            Assert.Equal(new[] { "朱观战", "秦新手", "尤对手" }, rank.Skip(2));
            Click(Hall + "WindowMain/Ranking/MyRank/prefabRank(Clone)");
            Until(() => Game.Active(Hall + "WindowPlayerInfo"), "no player info");
            // The user's own rank row opens an info window showing rank 3, which matches third
            // place in the list above.
            Assert.Equal(new[] { "朱观战", "二年级1班", "1000", "3" }, Texts(Hall + "WindowPlayerInfo/", "Head/Name", "Head/Class", "Score", "Rank"));
            Click(Hall + "WindowPlayerInfo/ButtonConfirm");
            Click(Hall + "WindowMain/AutomatchButton");
            game.Confirmed("敬请期待！");
            LeaveHall();
        }

        [Fact]
        public void FaceRoomsAreCreatedJoinedWatchedLeftAndDisbanded()
        {
            EnterHall("20249001", "900001");
            Click(Hall + "WindowMain/FaceButton");
            Click(Face + "SelectWindow/CreateButton");
            string books = Face + "CreateWindow/ScrollView/Grid";
            // Both passed books are listed. Selecting a category leaves only the second; typing a
            // search text after that leaves only the first, so the search does not combine with
            // the category. Confirm stays disabled until a book is clicked.
            Assert.Equal(new[] { "小王子", "夏洛的网" }, Names(books, "Name"));
            game.Do("select " + Face + "CreateWindow/Classify 寓    言");
            Assert.Equal(new[] { "夏洛的网" }, Names(books, "Name"));
            game.Do("type " + Face + "CreateWindow/Search/Input 小");
            Assert.True(Names(books, "Name").SequenceEqual(new[] { "小王子" }) && !Enabled(Face + "CreateWindow/ConfirmButton"));
            Click(books + "/prefabBook(Clone)");
            Click(Face + "CreateWindow/ConfirmButton");
            Until(() => Game.Active(Room + "Info/Room"), "no room");
            uint room = uint.Parse(Game.Text(Room + "Info/Room"));
            Assert.Equal(new[] { room.ToString(), "小王子", "韩擂台", "二年级1班" }, Texts(Room, "Info/Room", "Info/Bookname", "Member/Slot0/Name", "Member/Slot0/Class"));
            // A room number of at least 100000 needs no padding from D6 in JoinRoom. The second
            // slot waits and no watcher list shows yet.
            Assert.True(room >= 100000 && Game.Active(Room + "Member/Slot1/Waiting") && !Game.Active(Room + "Member/Slot1/Name") && !Game.Active(Room + "Watcher"));
            PvpPlayer other = Player(1902), watcher = Player(1903);
            Ask(other, new ReqFaceJoinRoom { userID = 1902, roomID = room }, 11302);
            Ask(watcher, new ReqFaceWatchRoom { userID = 1903, roomID = room }, 11303);
            Until(() => Game.Active(Room + "Member/Slot1/Name") && Game.Active(Room + "Watcher/labelWatch/L0"), "no participant and watcher");
            Assert.Equal(new[] { "杨挑战", "二年级2班", "朱观战" }, Texts(Room, "Member/Slot1/Name", "Member/Slot1/Class", "Watcher/labelWatch/L0"));
            Ask(other, new ReqRoomInfo { userID = 1902, roomID = room }, 11300);
            // Room info lists the owner, the participant and the watcher by user id, in that
            // order.
            Assert.Equal(new uint[] { 1901, 1902, 1903 }, other.Last<RecRoomInfo>(11300).listMember.Select(m => m.userID));
            Click(Room + "BackButton");
            // The owner leaving disbands the room: both clients must get one 11312 frame while the
            // game returns to the select window.
            Until(() => Game.Active(Face + "SelectWindow") && watcher.Count(11312) == 1 && other.Count(11312) == 1, "not disbanded");
            Ask(other, new ReqFaceCreateRoom { userID = 1902, bookID = 2 }, 11301);
            uint room2 = other.Last<RecFaceCreateRoom>(11301).roomID;
            Click(Face + "BackButton");
            JoinRoom(room2);
            Until(() => Game.Active(Room + "Member/Slot1/Name") && Game.Text(Room + "Info/Bookname") == "夏洛的网", "not joined");
            Assert.Equal(new[] { room2.ToString(), "杨挑战", "韩擂台" }, Texts(Room, "Info/Room", "Member/Slot0/Name", "Member/Slot1/Name"));
            // As a participant in another client's room, the game shows no start button.
            Assert.False(Game.Active(Room + "StartButton"));
            // The owner's client must also see the join, as an 11310 frame naming 1901.
            Until(() => other.Last<RecRoomJoin>(11310).member.userID == 1901, "the owner does not see the participant");
            other.Send(new ReqDisbandRoom { userID = 1902, roomID = room2 });
            // When the owner disbands, the game shows a confirm message and then returns to the
            // hall.
            game.Confirmed("房主离开了房间");
            Until(() => Game.Active(Hall + "Top/Score"), "not back in the hall");
            LeaveHall();
        }

        [Fact]
        public void AMatchIsPlayedToTheResultWhichPaysTheWinner()
        {
            EnterHall("20249001", "900001");
            // Gold, score and combo effect count are read before the match, so the checks after it
            // compare differences: +10 gold, +20 score and one more combo effect.
            int gold = Global.userData.gold, score = Global.userData.pvpScore, combo = Effects("prefabCombo0");
            PvpPlayer other = StartMatch(out uint room), watcher = Player(1903);
            Until(() => Game.Text(Match + "Countdown") == "3" && Game.Active(Match + "Countdown"), "no countdown");
            Assert.Equal(new[] { "韩擂台", "二年级1班", "杨挑战", "二年级2班", "03:00", room.ToString() },
                Texts(Match, "Player/Left/Name", "Player/Left/Title", "Player/Right/Name", "Player/Right/Title", "Time/Label", "RoomNo"));
            Until(() => Game.Text(Match + "Countdown") == "GO", "no GO");
            Until(() => Game.Active(Match + "Question") && !Game.Active(Match + "Mask") && Game.Text(Match + "Round") == "1/10题", "no first question");
            Ask(watcher, new ReqFaceWatchRoom { userID = 1903, roomID = room }, 11303);
            // A watcher joining after the start gets result 2 and one 11400 and one 11401 frame
            // for the match in progress.
            Until(() => watcher.Last<RecFaceWatchRoom>(11303).result == 2 && watcher.Count(11400) == 1 && watcher.Count(11401) == 1, "the watcher has no match");
            // The other client answers question 1 right first, so the game's side loses 20 points
            // and the left bar drops from 1 to 0.8, which puts a full bar at 100.
            Answer(other, room, true);
            Until(() => Game.Text(Match + "Hint") == "对手抢答成功，你损失[f00700]20[ffffff]点智力值", "no hint");
            Until(() => Math.Abs(Hp("Left") - 0.8f) < 0.001f, "no HP lost");
            // The game answers questions 2 to 6 right; five hits of 20 take the other bar from 1
            // to 0 and end the match before question 10.
            Enumerable.Range(2, 5).ToList().ForEach(n => { Reply(n, true); Until(() => Game.Text(Match + "Hint") == "你抢答成功，对手损失[f00700]20[ffffff]点智力值", "no hint " + n); });
            Assert.Equal(combo + 1, Effects("prefabCombo0"));
            Until(() => Game.Active(Result + "Result/Gold"), "no result");
            Assert.Equal(new[] { "胜利彩带", "韩擂台", "杨挑战" }, new[] { Sprite(Result + "Result/Result"), Game.Text(Result + "Result/Winner/Name"), Game.Text(Result + "Result/Loser/Name") });
            // The result panel counts the gold up to 10 on screen, and Global.userData is checked
            // only after that.
            Until(() => Game.Text(Result + "Result/Gold") == "10", "no gold counted");
            Assert.Equal(new[] { gold + 10, score + 20 }, new[] { Global.userData.gold, Global.userData.pvpScore });
            Until(() => watcher.Count(11402) == 1 && watcher.Last<RecMatchOver>(11402).winnerID == 1901, "the watcher has no result");
            Click(Result + "ContinueButton");
            // Back in the hall the score label shows the new score, and the brain points are below
            // MAX after the match.
            Until(() => Game.Text(Hall + "Top/Score") == (score + 20).ToString() && Game.Text(Hall + "Top/Brain/Time") != "MAX", "no hall after the match");
            LeaveHall();
        }

        [Fact]
        public void JoiningNeedsAnExistingRoomWithAFreeSlotNotStarted()
        {
            EnterHall("20249001", "900001");
            // Room 0 is typed as 000000, which no room uses.
            JoinRoom(0);
            game.Confirmed("不存在的房间，请重新输入");
            PvpPlayer owner = Player(1902), participant = Player(1905);
            Ask(owner, new ReqFaceCreateRoom { userID = 1902, bookID = 1 }, 11301);
            uint room = owner.Last<RecFaceCreateRoom>(11301).roomID;
            Ask(participant, new ReqFaceJoinRoom { userID = 1905, roomID = room }, 11302);
            Click(Face + "BackButton");
            JoinRoom(room);
            // The room already holds an owner and a participant, so it is full. Once the owner
            // starts, confirming the same number again in the still-open join window is refused
            // because the match has begun.
            game.Confirmed("房间位置已满，无法加入");
            Ask(owner, new ReqBeginMatch { userID = 1902, roomID = room }, 11320);
            Click(Face + "JoinWindow/ConfirmButton");
            game.Confirmed("比赛已经开始，无法加入");
            // The disband is sent without waiting for a reply; the client's socket is closed in
            // Dispose.
            owner.Send(new ReqDisbandRoom { userID = 1902, roomID = room });
            Click(Face + "BackButton");
            LeaveHall();
        }

        [Fact]
        public void OnlyTheOwnerStartsAndOnlyWithAParticipant()
        {
            EnterHall("20249001", "900001");
            uint room = CreateRoom();
            PvpPlayer other = Player(1902), watcher = Player(1903);
            Ask(watcher, new ReqFaceWatchRoom { userID = 1903, roomID = room }, 11303);
            // A watcher alone does not enable start.
            Until(() => Game.Active(Room + "Watcher/labelWatch/L0") && !Enabled(Room + "StartButton"), "no watcher");
            Ask(other, new ReqFaceJoinRoom { userID = 1902, roomID = room }, 11302);
            Until(() => Enabled(Room + "StartButton"), "start disabled with a participant");
            // Begin requests from the watcher and from the participant are sent without waiting.
            // The later check that the watcher got no 11320 frame shows that neither request
            // started a match.
            watcher.Send(new ReqBeginMatch { userID = 1903, roomID = room });
            other.Send(new ReqBeginMatch { userID = 1902, roomID = room });
            // A quit with action 1 and the participant's own id as memberID removes it, so start
            // is disabled again and the slot waits.
            Ask(other, new ReqQuitRoom { userID = 1902, roomID = room, action = 1, memberID = 1902 }, 11311);
            Until(() => !Enabled(Room + "StartButton") && Game.Active(Room + "Member/Slot1/Waiting"), "start enabled without a participant");
            Click(Room + "BackButton");
            Until(() => Game.Active(Face + "SelectWindow") && watcher.Count(11312) == 1 && watcher.Count(11320) == 0, "not disbanded");
            Click(Face + "BackButton");
            LeaveHall();
        }

        [Fact]
        public void TheFirstAnswerToAQuestionDecidesIt()
        {
            EnterHall("20249001", "900001");
            PvpPlayer other = StartMatch(out uint room);
            // The game answers question 1 wrong first. The decision, the other client's second
            // 11401 frame, names 1901 as answerer and punished, 10 points lost, and moves on to
            // question 2.
            Reply(1, false);
            Until(() => other.Count(11401) == 2, "no decision");
            RecAnswer decided = other.Last<RecAnswer>(11401);
            Assert.Equal(new uint[] { 1901, 1901, 10, 2 }, new uint[] { decided.answerID, decided.punishedID, decided.punishedHP, decided.questionIndex });
            // The other client's late right answer to question 1 is ignored: after one second no
            // new 11401 has come, the game's bar is at 0.9 and the other's is still full.
            other.Send(new ReqAnswer { userID = 1902, roomID = room, questionIndex = 1, right = 1 });
            Until(() => Game.Text(Match + "Hint") == "你抢答失败，损失[f00700]10[ffffff]点智力值", "no hint");
            game.Do("wait 1");
            Assert.True(other.Count(11401) == 2 && Math.Abs(Hp("Left") - 0.9f) < 0.001f && Hp("Right") == 1);
            // Five right answers of 20 each take the game's remaining 90 points to zero, so the
            // game loses.
            Enumerable.Range(0, 5).ToList().ForEach(i => Answer(other, room, true));
            Until(() => Game.Active(Result + "Result/NoGold"), "no result");
            Assert.Equal(new[] { "失败彩带", "不要气馁，请继续加油！" }, new[] { Sprite(Result + "Result/Result"), Game.Text(Result + "Result/NoGold") });
            Click(Result + "BackButton");
            LeaveHall();
        }

        [Fact]
        public void EqualHpAfterTheLastQuestionIsADraw()
        {
            EnterHall("20249001", "900001");
            PvpPlayer other = StartMatch(out uint room);
            // The game answers the odd questions wrong and the other client the following even
            // ones, 10 points each. After ten questions both sides are at 50, an equal result that
            // counts as a draw.
            Enumerable.Range(0, 5).ToList().ForEach(i => { Reply(2 * i + 1, false); Answer(other, room, false); });
            Until(() => Game.Active(Result + "Result/NoGold"), "no result");
            Assert.Equal(new[] { "平局彩带", "此局为平局，没有对应收益！" }, new[] { Sprite(Result + "Result/Result"), Game.Text(Result + "Result/NoGold") });
            // A draw shows neither the winner mark nor a gold amount, and the other client's
            // match-over frame has isDraw 1.
            Assert.False(Game.Active(Result + "Result/Winner/Winner") || Game.Active(Result + "Result/Gold"));
            Until(() => other.Count(11402) == 1 && other.Last<RecMatchOver>(11402).isDraw == 1, "no draw for the other");
            Click(Result + "ContinueButton");
            LeaveHall();
        }
    }
}
