/*
 * Checks friends, leisure mode and the school activity with the game playing one user and
 * PvpPlayer clients, speaking the raw protocol, playing the others. The constructor registers
 * counters on two message ids, so that a wait can tell when a fresh rank list or activity book
 * list has reached the game. A test enters the hall with Open and steps through it with the
 * helpers: PlayOut finishes a match, and ChooseBook and Count fill in an activity. LeaveHall then
 * returns to the main panel. Dispose closes every raw client that the test made with Player.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BookMsg;
using UnityEngine;
using Xunit;

namespace Book.Tests
{
    // friends, leisure mode, the school activity; the rules: an empty search, a refused activity. The game
    // plays one side, raw protocol clients (PvpPlayer) the others. Users of seed.json only these tests use, grade 1, by
    // PVP score 姜活动 20249506 (creates an activity), 戚重复 20249507 (creates two), 严交友 20249501 (asks for a friend),
    // 华申请 20249502, 金来访 20249503, then 魏休闲 20249504 (both books passed) and 陶对战 20249505, friends.
    [Collection("game")]
    public sealed class FriendTests : IDisposable
    {
        const string Hall = "UI Root/Anchor/PvpMainPanel/Window/";
        const string Friend = "UI Root/Anchor/PvpFriendPanel/Window/";
        const string Friends = Friend + "ScrollView/Grid";
        const string Leisure = "UI Root/Anchor/PvpLeisureModePanel/Window/";
        const string Books = Leisure + "Book/ScrollView/Grid";
        const string Create = "UI Root/Anchor/SchoolActivityCreatePanel/";
        const string Activity = "UI Root/Anchor/SchoolActivityPanel/Window/";
        const string Result = "UI Root/Anchor/PvpResultPanel/Window/";

        readonly Game game;
        /// <summary>
        /// Filled by Player; xUnit builds a new instance for each test, so every client a test
        /// opens is disposed when that test ends.
        /// </summary>
        readonly List<PvpPlayer> players = new List<PvpPlayer>();
        readonly Dictionary<int, int> got = new Dictionary<int, int> { { 11101, 0 }, { 13001, 0 } };   // PVP ranks, activity books

        public FriendTests(Game game)
        {
            this.game = game;
            // Each handler adds one to the entry of the message id it is called with; waits
            // compare a counter with its value from before a click, so only messages that arrive
            // after the click count.
            got.Keys.ToList().ForEach(id => MessageManager.register(id, (i, data) => got[i]++));
        }

        public void Dispose() => players.ForEach(p => p.Dispose());

        void Click(string path) => game.Do("click " + path);
        void Until(Func<bool> condition, string what) => Assert.True(game.Until(condition), what);
        /// <summary>
        /// Texts of the named label under each direct child of the grid, in transform order; an
        /// empty grid gives an empty array, and a child without that label makes Find return null
        /// and the lookup throw.
        /// </summary>
        static string[] Names(string grid, string label = "Name") => ConsolePlayer.FindPath(grid).transform.Cast<Transform>().Select(t => t.Find(label).GetComponent<UILabel>().text).ToArray();

        PvpPlayer Player(uint userID)
        {
            // The account and password follow from the id: Player(1952) gives 1952 - 1950 = 2, so
            // "20249502" and "950002", the same scheme Open uses for user n.
            players.Add(new PvpPlayer(userID, "2024950" + (userID - 1950), "95000" + (userID - 1950)));
            return players.Last();
        }

        // logs in as 2024950n, enters the PVP hall and clicks one of its buttons
        void Open(int n, string button)
        {
            game.LogIn("2024950" + n, "95000" + n);
            // The rank count is taken before the click; the hall counts as open only once a new
            // rank list has arrived and no confirm message is showing.
            int ranks = got[11101];
            Click(Game.Main + "btnPvp");
            Until(() => got[11101] > ranks && !Game.Active(Game.Confirm + "Label"), "no hall");
            Click(Hall + "WindowMain/" + button);
        }

        void LeaveHall()
        {
            Click(Hall + "Top/BackButton");
            Until(() => Game.Active(Game.Main + "btnLogout"), "no main panel");
        }

        // the match the server paired the game and the raw player into: both load it, the raw player wins it
        void PlayOut(PvpPlayer p)
        {
            // The room and the result come from the last 11200 reply that the raw player received;
            // the result must be 1 before the game's loading screen is awaited.
            uint room = p.Last<RecAutoMatch>(11200).roomID;
            Assert.Equal(1, p.Last<RecAutoMatch>(11200).result);
            Until(() => Game.Active("UI Root/Anchor/Pvp11Panel/Loading") && !Game.Active(Leisure), "no match loading");
            // The raw player reports ready in that room and then answers five times with true; the
            // game must reach the result panel before Continue is clicked.
            p.Send(new ReqMatchReady { userID = p.userID, roomID = room });
            Enumerable.Range(0, 5).ToList().ForEach(i => p.Answer(game, room, true));
            Until(() => Game.Active(Result + "ContinueButton"), "no result");
            Click(Result + "ContinueButton");
        }

        // in the activity's creation, when the game has got the nth list of its books: the first book, on to the counts
        void ChooseBook(int n)
        {
            // n is the number of book lists this test has seen: 1 for its first creation, 2 for a
            // second one in the same test; the list must hold exactly one book.
            Until(() => got[13001] == n && Names(Create + "Window/ScrollView/Grid").SequenceEqual(new[] { "小王子" }), "no activity books");
            Click(Create + "Window/ScrollView/Grid/prefabBook(Clone)");
            Click(Create + "Window/ConfirmButton");
        }

        // a count in its window (ParticipantNum, DeviceNum), confirmed
        void Count(string window, string count)
        {
            // The window name is part of the path: Count("DeviceNum", "2") types 2 into Create +
            // "DeviceNumWindow/Input".
            game.Do("type " + Create + window + "Window/Input " + count);
            Click(Create + window + "Window/ConfirmButton");
        }

        [Fact]
        public void AFriendIsFoundAskedForAndAgreesAndAnApplicationIsRefused()
        {
            Open(1, "FriendButton");
            Until(() => Game.Active(Friend + "Toggles/List") && !Game.Active(Friend + "Search"), "no friends");
            Assert.Empty(Names(Friends));
            Click(Friend + "Toggles/Add");
            game.Do("type " + Friend + "Search/Input 华申请");
            Click(Friend + "Search/SearchButton");
            Until(() => Names(Friends).SequenceEqual(new[] { "华申请" }), "not found");
            // A stranger's search row shows the class and no agree button.
            Assert.True(Game.Text(Friends + "/prefabFriend(Clone)/Class") == "一年级1班" && !Game.Active(Friends + "/prefabFriend(Clone)/AgreeButton"));
            PvpPlayer other = Player(1952);
            Click(Friends + "/prefabFriend(Clone)/AddButton");
            game.Confirmed("已发送邀请");
            // The application is pushed to user 1952 as message 11510, and it lists 1951, the
            // game's user 20249501.
            Until(() => other.Count(11510) == 1, "no application pushed");
            Assert.Equal(new uint[] { 1951 }, other.Last<RecFriendApply>(11510).listPlayer.Select(p => p.userID));
            // 1952 agrees with reply 1; the game's friend list then shows the new friend with a
            // detail button, and 1952's own list holds 1951.
            other.Ask(game, new ReqReplyFriendApply { userID = 1952, playerID = 1951, reply = 1 }, 11505);
            Assert.Equal(1951u, other.Last<RecReplyFriendApply>(11505).friend.userID);
            Click(Friend + "Toggles/List");
            Until(() => Names(Friends).SequenceEqual(new[] { "华申请" }) && Game.Active(Friends + "/prefabFriend(Clone)/DetailButton"), "no new friend");
            other.Ask(game, new ReqFriendList { userID = 1952 }, 11500);
            Assert.Equal(new uint[] { 1951 }, other.Last<RecFriendList>(11500).listFriend.Select(p => p.userID));
            PvpPlayer visitor = Player(1953);
            // A second raw player, 1953, applies to 1951; refusing the application in the game
            // sends 1953 an 11511 with reply 0 and empties the application list.
            visitor.Ask(game, new ReqAddFriend { userID = 1953, playerID = 1951 }, 11503);
            Click(Friend + "Toggles/Apply");
            Until(() => Names(Friends).SequenceEqual(new[] { "金来访" }), "no application");
            Click(Friends + "/prefabFriend(Clone)/RefuseButton");
            Until(() => visitor.Count(11511) == 1 && Names(Friends).Length == 0, "not refused");
            Assert.Equal(0, visitor.Last<RecReplyFriendApply>(11511).reply);
            Click(Friend + "Toggles/List");
            Assert.Equal(new[] { "华申请" }, Names(Friends));
            Click(Friend + "BackButton");
            LeaveHall();
        }

        [Fact]
        public void LeisureModeMatchesOnAChosenBookAndChallengesAFriend()
        {
            Open(4, "LeisureButton");
            Until(() => Names(Leisure + "Friend/ScrollView/Grid").SequenceEqual(new[] { "陶对战" }), "no friend");
            Assert.Equal(new[] { "小王子", "夏洛的网" }, Names(Books));
            BookData charlotte = DataManager.instance.getBookData(2);
            DataManager.instance.bookData.Remove(2);   // a passed book not downloaded yet is left out
            // With book 2 taken out of the loaded data, its category lists nothing; after the book
            // is put back and another category is selected in between, the category shows it
            // again.
            game.Do("select " + Leisure + "Book/Classify 寓言");
            Assert.Empty(Names(Books));
            DataManager.instance.bookData[2] = charlotte;
            game.Do("select " + Leisure + "Book/Classify 全部");
            game.Do("select " + Leisure + "Book/Classify 寓言");
            Assert.Equal(new[] { "夏洛的网" }, Names(Books));
            game.Do("select " + Leisure + "Book/Classify 童话");
            Assert.True(Names(Books).SequenceEqual(new[] { "小王子" }) && !Game.Active(Leisure + "Book/MatchButton"));
            Click(Books + "/prefabBook(Clone)");
            Assert.True(Game.Active(Books + "/prefabBook(Clone)/Sel") && Game.Active(Leisure + "Book/MatchButton"));
            PvpPlayer other = Player(1955);
            Click(Leisure + "Book/MatchButton");
            // Both sides ask for a match on book 1, so the server can pair them; PlayOut then
            // plays out the room.
            other.Ask(game, new ReqMatch { userID = 1955, bookID = 1, type = 1 }, 11200);
            PlayOut(other);
            Click(Hall + "WindowMain/LeisureButton");
            Click(Books + "/prefabBook(Clone)");
            Click(Leisure + "Friend/ScrollView/Grid/prefabFriend(Clone)/ChallengeButton");
            // 1954 is the game's user 20249504; the raw player sends the challenge on the same
            // book and waits for its 11200.
            other.Ask(game, new ReqChallengeFriend { userID = 1955, bookID = 1, friendID = 1954 }, 11200);
            PlayOut(other);
            LeaveHall();
        }

        [Fact]
        public void AnActivityIsCreatedOnABookWithItsCountsAndShowsItsMatches()
        {
            Open(6, "SchoolActivityButton");
            ChooseBook(1);
            // A zero count and a non-digit count are each refused with a message, and the window
            // stays open for the next try.
            Count("ParticipantNum", "0");
            game.Confirmed("参赛人数必须大于0");
            Count("ParticipantNum", "四");
            game.Confirmed("请输入正确的数字");
            Count("ParticipantNum", "4");
            Count("DeviceNum", "0");
            game.Confirmed("设备数必须大于0");
            Count("DeviceNum", "2");
            Until(() => Game.Active(Activity + "Score") && !Game.Active(Create + "Window"), "no activity");
            // The activity lists its matches as rows with a blue side and a red side, holding
            // these four seed users in this order; the score starts at 0:0.
            Assert.Equal(new[] { "姜活动", "严交友" }, Names(Activity + "ScrollView/Grid", "Blue/Name"));
            Assert.Equal(new[] { "戚重复", "华申请" }, Names(Activity + "ScrollView/Grid", "Red/Name"));
            Assert.Equal("0:0", Game.Text(Activity + "Score"));
            Click(Activity + "BackButton");
            LeaveHall();
        }

        [Fact]
        public void AnEmptySearchIsRefused()
        {
            Open(1, "FriendButton");
            Click(Friend + "Toggles/Add");
            game.Do("type " + Friend + "Search/Input ");
            Click(Friend + "Search/SearchButton");
            game.Confirmed("请输入搜索内容");
            Click(Friend + "BackButton");
            LeaveHall();
        }

        [Fact]
        public void AUserCreatesOneActivityOnly()
        {
            Open(7, "SchoolActivityButton");
            ChooseBook(1);
            Count("ParticipantNum", "2");
            Count("DeviceNum", "1");
            Until(() => Game.Active(Activity + "Score"), "no activity");
            Click(Activity + "BackButton");
            Click(Hall + "WindowMain/SchoolActivityButton");
            // The same user's second creation: ChooseBook waits for the second book list, and the
            // creation is refused.
            ChooseBook(2);
            Count("ParticipantNum", "2");
            Count("DeviceNum", "1");
            game.Confirmed("创建活动失败");
            Click(Create + "Window/BackButton");
            LeaveHall();
        }
    }
}
