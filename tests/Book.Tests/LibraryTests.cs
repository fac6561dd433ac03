/*
 * Checks the library panel, the chapter map and the answering of a chapter through the shared
 * game, with the seed users named below. Enter opens a book's chapter from the library tab, Ask
 * waits for each question and finds it in the chapter's data, Reply clicks a right or wrong answer
 * for the kind of question shown, and Play chains them through to the result panel. Path helpers
 * map a chapter number to its cell and collect active children by index. Some tests change loaded
 * data or Global state to reach a case.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

namespace Book.Tests
{
    // library, chapters, answering a chapter; the rules: the question draw, a wrong line-match, the timer
    // ending the round, a locked chapter. Users of seed.json only these tests use: 20248001..20248007 (class 5-2).
    [Collection("game")]
    public class LibraryTests
    {
        const string Books = "UI Root/Anchor/BooksPanel/Window/";
        const string Chapters = "UI Root/Anchor/ChapterPanel/Window/";
        const string Answer = "UI Root/Anchor/AnswerPanel/Window/";
        const string Result = "UI Root/Anchor/ResultPanel/Window/";

        readonly Game game;

        public LibraryTests(Game game) => this.game = game;

        void Click(string path) => game.Do("click " + path);
        /// <summary>
        /// Checks under+0 to under+(n-1) and keeps the active ones: Active(Books + "bookCells/B",
        /// 10) gives the visible cells among B0..B9, one page.
        /// </summary>
        static string[] Active(string under, int n) => Enumerable.Range(0, n).Select(i => under + i).Where(Game.Active).ToArray();
        static string[] Names() => Active(Books + "bookCells/B", 10).Select(c => Game.Text(c + "/Name")).ToArray();

        string[] Tab(string toggle)
        {
            Click(Books + toggle);
            return Names();
        }

        /// <summary>
        /// Chapters sit five to a cell group: chapter 7 gives (7 - 1) / 5 = 1, so ChapterCell1, and
        /// callers add (7 - 1) % 5 = 1 for the cell inside it.
        /// </summary>
        static string Chapter(int c) => Chapters + "gridChapter/ChapterCell" + (c - 1) / 5 + "/";
        static int Stars() => Active(Result + "goStar/", 10).Length;
        /// <summary>
        /// Reads AnswerPanel's private leftTime by reflection from the current instance; the cast
        /// unboxes, so the field must stay a float under that name.
        /// </summary>
        static float LeftTime() => (float)typeof(AnswerPanel).GetField("leftTime", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(AnswerPanel.instance);
        /// <summary>
        /// Counts the effect's clones under EffectManager; tests compare the count before and after
        /// a step to see one new effect spawned.
        /// </summary>
        static int Effects(string name) => EffectManager.instance.transform.Cast<Transform>().Count(t => t.name == name + "(Clone)");

        void Library()
        {
            Assert.True(game.Until(() => BooksPanel.instance.library.Count > 0));
            Click(Game.Main + "btnEnter");
            Assert.True(game.Until(() => Names().Length > 0 && DataManager.instance.getBookData(1) != null));
        }

        // the book's details from the library tab, its chapters, then the chapter
        void Enter(string book, int chapter)
        {
            Library();
            Click(Books + "toggleLibrary");
            // Cells are clicked only once both books' data is loaded and every visible cell's
            // collider is enabled.
            Assert.True(game.Until(() => DataManager.instance.bookData.Count == 2 && Active(Books + "bookCells/B", 10).All(c => ConsolePlayer.FindPath(c).GetComponent<Collider>().enabled)));
            Click(Active(Books + "bookCells/B", 10).First(c => Game.Text(c + "/Name") == book));
            Click(Books + "btnAnswer");
            Assert.True(game.Until(() => Game.Active(Chapters + "gridChapter")));
            Click(Chapter(chapter) + "cell/" + (chapter - 1) % 5);
        }

        // back from the chapters to the main panel, and log out
        void Leave()
        {
            Assert.True(game.Until(() => Game.Active(Chapters + "btnBack")));
            Click(Chapters + "btnBack");
            Click(Books + "btnBack");
            game.LogOut();
        }

        // waits for question n of the round
        QuestionData Ask(int n)
        {
            Assert.True(game.Until(() => Game.Active(Answer + "labelQuestion") && Game.Text(Answer + "labelQuestionRemain") == n + "/10题" && !Game.Active(Answer + "mask")));
            // Single by text within this chapter's questions, so question texts must be unique in
            // the chapter.
            return Global.gameData.chapter.questionData.Single(q => q.question == Game.Text(Answer + "labelQuestion"));
        }

        // clicks the answer as a player: the right one, or a wrong one
        void Reply(QuestionData q, bool right)
        {
            // word is the right answer's text, with rightAnswer as a 1-based index clamped to the
            // first entry; pairs splits each "left>>right" match entry.
            string word = q.answer[Math.Max(q.rightAnswer, 1) - 1], lm = Answer + "linematch/", cw = Answer + "crossword/";
            string[][] pairs = q.answer.Select(a => a.Split(">>")).ToArray();
            // A right crossword reply clicks the missing letters in order, each on the first
            // active cell that shows it; a wrong one clicks word.Length cells ordered so that
            // cells showing the word's first letter come last.
            string[] cells = Active(cw + "wordCell/W", 10);
            // Answer cells already holding a letter are counted, and a right spelling starts after
            // them: for a word "ABC" with one filled cell, only B and C are clicked.
            int filled = Active(cw + "answerCell/A", 10).Count(a => Game.Text(a) != "");
            // For a line match, each left cell Li is clicked, then the right cell showing its own
            // pair's right part, or for a wrong reply the next pair's right part, wrapping at four
            // so that pairs[3] gets pairs[0]'s; for a choice, the first option whose match with
            // word equals right is clicked.
            IEnumerable<string> clicks = Game.Active(lm) ? Enumerable.Range(0, 4).SelectMany(i => new[] { lm + "leftCell/L" + i,
                    Active(lm + "rightCell/R", 4).First(r => Game.Text(r) == pairs[(Array.FindIndex(pairs, x => x[0] == Game.Text(lm + "leftCell/L" + i)) + (right ? 0 : 1)) % 4][1]) })
                : !Game.Active(cw) ? Active(Answer + "choice/labelOption/L", 4).Where(c => (Game.Text(c) == word) == right).Take(1)
                : right ? word.Substring(filled).Select(ch => cells.First(x => Game.Active(x) && Game.Text(x) == ch.ToString()))
                : cells.OrderBy(x => Game.Text(x) == word.Substring(0, 1)).Take(word.Length);
            // The query is lazy, so each lookup of text or activity runs in this loop after the
            // clicks before it; only pairs, cells and filled were fixed beforehand.
            foreach (string c in clicks)
            {
                Click(c);
            }
        }

        // answers questions from..10, then waits for the result
        List<QuestionData> Play(int from = 1, bool right = true)
        {
            // Asks and replies in order for questions from to 10, which is 11 - from questions, so
            // Play(2) handles nine; ToList runs the lazy chain at once.
            List<QuestionData> asked = Enumerable.Range(from, 11 - from).Select(n => Ask(n)).Select(q => { Reply(q, right); return q; }).ToList();
            Assert.True(game.Until(() => Game.Active(Result + "btnBack")));
            return asked;
        }

        [Fact]
        public void LibraryFiltersPagesSearchesShowsDetailsAndCollects()
        {
            game.LogIn("20248001", "800001");
            Library();
            Assert.True(ConsolePlayer.FindPath(Books + "toggleHot").GetComponent<UIToggle>().value && Names().SequenceEqual(new[] { "小王子" }));
            Assert.Equal(24, ConsolePlayer.FindPath(Books + "bookCells/B0/Cover").GetComponent<UITexture>().mainTexture.width);
            // Of the four tabs, collect and type 3 are empty, library shows both books, and type 2
            // shows one.
            Assert.Equal(new[] { "", "小王子 夏洛的网", "夏洛的网", "" }, new[] { "toggleCollect", "toggleLibrary", "toggleBookType2", "toggleBookType3" }.Select(t => string.Join(" ", Tab(t))));
            // Ten copies of the first hot book make eleven: page one shows ten, the next page
            // shows one with no further next button, and going back shows ten again.
            BooksPanel.instance.library.AddRange(Enumerable.Repeat(BooksPanel.instance.library[0], 10));
            Assert.Equal(Enumerable.Repeat("小王子", 10), Tab("toggleHot"));
            Click(Books + "btnNextPage");
            Assert.True(Names().Length == 1 && !Game.Active(Books + "btnNextPage"));
            Click(Books + "btnLastPage");
            Assert.Equal(10, Names().Length);
            game.Do("type " + Books + "inputSearch 网");
            Click(Books + "btnSearch");
            Click(Books + "gridSearch/prefabBookcell(Clone)");
            // The searched book's details fill these labels; collecting the book and then
            // cancelling from its collect-tab cell each confirm with a message and update the
            // collect tab.
            Assert.Equal(new[] { "夏洛的网", "E.B.怀特", "陈老师", "赵老师", "收藏" }, new[] { "labelBookName", "labelBookAuthor", "labelQuestionMaker1", "labelQuestionMaker2", "labelCollect" }.Select(l => Game.Text(Books + l)));
            Assert.StartsWith("　　小猪威尔伯", Game.Text(Books + "labelDesc"));
            Click(Books + "btnCollect");
            game.Confirmed("收藏成功");
            Assert.Equal(new[] { "夏洛的网" }, Tab("toggleCollect"));
            Click(Books + "bookCells/B0");
            Assert.Equal("取消收藏", Game.Text(Books + "labelCollect"));
            Click(Books + "btnCollect");
            game.Confirmed("取消收藏成功");
            Assert.Empty(Names());
            game.Do("type " + Books + "inputSearch 哈利");
            Click(Books + "btnSearch");
            game.Confirmed("未找到匹配图书");
            Click(Books + "btnBack");
            game.LogOut();
        }

        [Fact]
        public void RuleAnEmptyLibraryOpensWhenItsListArrives()
        {
            game.LogIn("20249004", "900004");   // grade 2: no books
            Click(Game.Main + "btnEnter");
            Assert.True(game.Until(() => Game.Active(Books + "btnBack")) && Names().Length == 0);
            Click(Books + "btnBack");
            game.LogOut();
        }

        [Fact]
        public void ChaptersShowStarsAndLocksAndTheLastAnsweredBook()
        {
            game.LogIn("20248001", "800001");
            Click(Game.Main + "btnLastAnswer");
            // The first user has no answer record, so the button only confirms a message; the
            // second user's button opens the chapter map of the book last answered.
            game.Confirmed("小朋友，你还没有过答题记录哦");
            game.LogIn("20248002", "800002");
            Library();
            Click(Books + "btnBack");
            Click(Game.Main + "btnLastAnswer");
            Assert.True(game.Until(() => Game.Active(Chapters + "gridChapter")));
            Assert.Equal(new[] { "小王子", "6/30", "6" }, new[] { "labelBookName", "labelChapterStar", "labelStar" }.Select(l => Game.Text(Chapters + l)));
            for (int c = 1; c <= 10; c++)
            {
                string i = ((c - 1) % 5).ToString();
                // Chapters 1 to 4 are open and the rest are locked; chapter c shows star s when c
                // <= 4 - s, giving 3, 2, 1 and 0 stars, the 6 in "6/30".
                Assert.Equal(c > 4, Game.Active(Chapter(c) + "locked/" + i));
                Assert.Equal(new[] { c <= 3, c <= 2, c == 1 }, new[] { 1, 2, 3 }.Select(s => Game.Active(Chapter(c) + "unlock/" + i + "/star" + s)));
            }
            Leave();
        }

        [Fact]
        public void AnsweringAChapterWithItemsEarnsStarsGoldAndARank()
        {
            game.LogIn("20248003", "800003");
            Enter("夏洛的网", 1);
            Assert.True(game.Until(() => Game.Text(Answer + "labelCountdown") == "3") && game.Until(() => Game.Text(Answer + "labelCountdown") == "GO"));
            int combo = Effects("prefabCombo0");
            QuestionData q = Ask(1);
            Assert.Equal(new[] { "1", "0" }, new[] { 0, 1 }.Select(i => Game.Text(Answer + "nodeItem/items/I" + i + "/Count")));
            game.Do("wait 15");
            float left = LeftTime();
            Click(Answer + "nodeItem/items/I0");
            // Using I0 after a 15-second wait adds more than eight seconds to the time left and
            // uses the item up; a second click, with none left, only turns its icon gray.
            Assert.True(game.Until(() => LeftTime() > left + 8 && Game.Text(Answer + "nodeItem/items/I0/Count") == "0"));
            Click(Answer + "nodeItem/items/I0");
            Assert.Equal(Color.gray, ConsolePlayer.FindPath(Answer + "nodeItem/items/I0/Icon").GetComponent<UISprite>().color);
            Click(Answer + "nodeItem/items/I1");
            // I1, with none left, is bought after a confirm and then used; the wait ends once its
            // flying icon is gone.
            game.Confirmed("购买成功");
            Assert.Equal("1", Game.Text(Answer + "nodeItem/items/I1/Count"));
            Click(Answer + "nodeItem/items/I1");
            Assert.True(game.Until(() => !Game.Active(Answer + "flyIcon") && Game.Text(Answer + "nodeItem/items/I1/Count") == "0"));
            // If the mask is up, question 1 is already over and Play(2) takes question 2;
            // otherwise the test answers question 1 first.
            if (!Game.Active(Answer + "mask"))
            {
                Reply(q, true);
            }
            Play(2);
            Assert.Equal(combo + 1, Effects("prefabCombo0"));
            // One more combo effect, three stars, 10 gold and the user's own rank row, whose rank
            // must match the same user's row in the table.
            Assert.Equal(new[] { "3", "10", "宋答答", "三星" }, new[] { Stars().ToString(), Game.Text(Result + "labelGold"), Game.Text(Result + "myRank/Name"), ConsolePlayer.FindPath(Result + "myRank/Star").GetComponent<UISprite>().spriteName });
            Transform row = ResultPanel.instance.gridRank.GetChildList().Single(t => t.Find("Name").GetComponent<UILabel>().text == "宋答答");
            Assert.Equal(Game.Text(Result + "myRank/Rank"), row.Find("Rank").GetComponent<UILabel>().text);
            Assert.Equal(new[] { 3, 90 }, new[] { Global.userData.star, Global.userData.gold });
            Click(Result + "btnAgain");
            Assert.True(game.Until(() => Game.Active(Answer + "labelCountdown") && !Game.Active(Result + "btnBack")));
            // A second, all-wrong round shows no stars, while the chapter keeps its 3 stars and
            // chapter 2 opens.
            Play(1, false);
            Assert.Equal(new[] { 0, 3 }, new[] { Stars(), Global.gameData.chapter.star });
            Click(Result + "btnBack");
            Assert.True(game.Until(() => Game.Active(Chapter(1) + "unlock/0/star3") && Game.Active(Chapter(2) + "unlock/1") && Game.Text(Chapters + "labelChapterStar") == "3/30"));
            Leave();
        }

        [Fact]
        public void TheDrawIsSevenMemoryThenThreeUnderstandingQuestionsAndAShortChapterSaysSo()
        {
            game.LogIn("20248004", "800004");
            Enter("小王子", 1);
            List<QuestionData> asked = Play();
            // Seven questions of classify 0 come before three of classify 1, and all ten are
            // distinct.
            Assert.Equal(new[] { 0, 0, 0, 0, 0, 0, 0, 1, 1, 1 }, asked.Select(q => q.classify));
            Assert.Equal(10, asked.Distinct().Count());
            Click(Result + "btnBack");
            Assert.True(game.Until(() => Game.Active(Chapter(2) + "unlock/1")));
            List<QuestionData> all = Global.gameData.book.chapterData[1].questionData;
            foreach ((int classify, string message) in new[] { (0, "记忆题不足7题"), (1, "理解题不足3题") })
            {
                // Taking one question of that classify from chapter 2's list makes the chapter
                // short, so its click only confirms the message; the question is added back at the
                // end of the list afterwards.
                QuestionData removed = all.First(q => q.classify == classify);
                all.Remove(removed);
                Click(Chapter(2) + "cell/1");
                game.Confirmed(message);
                all.Add(removed);
                Assert.True(Game.Active(Chapters + "gridChapter") && !Game.Active(Answer + "labelTime"));
            }
            Leave();
        }

        [Fact]
        public void AWrongLineMatchCostsFiveSecondsAndCountsAsWrong()
        {
            game.LogIn("20248005", "800005");
            Enter("小王子", 1);
            int n = 1;
            QuestionData q;
            // Answers right until a question of type 5 comes; n is then that question's number in
            // the round.
            for (; (q = Ask(n)).type != 5; n++)
            {
                Reply(q, true);
            }
            int wrong = Effects("prefabAnswerWrong");
            float left = LeftTime();
            Reply(q, false);
            // The wrong match takes between 5 and 5.5 seconds off the time left and spawns one
            // wrong-answer effect; the round then ends with 9 right, 2 stars and 9 gold.
            Assert.InRange(left - LeftTime(), 5f, 5.5f);
            Assert.Equal(wrong + 1, Effects("prefabAnswerWrong"));
            Play(n + 1);
            Assert.Equal(new[] { "9", "2", "9" }, new[] { (Global.gameData.result.rightRemember + Global.gameData.result.rightUnderstand).ToString(), Stars().ToString(), Game.Text(Result + "labelGold") });
            Click(Result + "btnBack");
            Leave();
        }

        [Fact]
        public void TheRoundEndsWhenTheTimeRunsOutWithNoBlackScreenOnASchoolMachineAndTheChapterCoolsDown()
        {
            Global.schoolID = 1;   // a machine registered to the school: no black screen while a chapter is answered
            game.LogIn("20248006", "800006");
            Enter("夏洛的网", 1);
            QuestionData q = Ask(1);
            // Waits, up to a limit of 200, until less than 0.9 seconds are left before answering
            // question 1.
            Assert.True(game.Until(() => LeftTime() < 0.9f, 200));
            Reply(q, true);   // in the last second: the round ends before the next question is due, and stays ended
            Assert.True(game.Until(() => Game.Active(Result + "btnBack") || Game.Active("UI Root/Anchor/BlackPanel/Window")));
            // schoolID goes back to 0 before the checks that follow.
            Global.schoolID = 0;
            Assert.True(Game.Active(Result + "btnBack"), "black screen during the round");
            game.Do("wait 2");
            // The lost round: no win, no stars, 1 gold, and the question label cleared.
            Assert.Equal(new[] { "False", "0", "1", "" }, new[] { Global.gameData.result.win.ToString(), Stars().ToString(), Game.Text(Result + "labelGold"), Game.Text(Answer + "labelQuestion") });
            Click(Result + "btnBack");
            // The chapter then shows a cooldown ending in seconds, and clicking the chapter
            // confirms a wait message instead of starting a round.
            Assert.True(game.Until(() => Game.Active(Chapter(1) + "cd/C0") && Game.Text(Chapter(1) + "cd/C0").EndsWith("秒")));
            Click(Chapter(1) + "cell/0");
            Assert.True(game.Until(() => Game.Active(Game.Confirm + "Label") && Game.Text(Game.Confirm + "Label").StartsWith("请在")));
            Assert.EndsWith("后继续挑战该关卡。", Game.Text(Game.Confirm + "Label"));
            Click(Game.Confirm + "OkButton");
            Leave();
        }

        [Fact]
        public void ALockedChapterOffersTheNearestOpenOne()
        {
            game.LogIn("20248007", "800007");
            Enter("夏洛的网", 6);
            game.Confirmed("您还未解锁该关卡，需要先通关之前的关卡。是否直接进入之前的关卡进行闯关？");
            // Confirming the offer starts chapter 3, this user's nearest open chapter; an
            // all-right round gives 3 stars and opens chapter 4, while chapter 5 stays locked.
            Assert.Equal(3, Ask(1).chapterID);
            Play();
            Assert.Equal(3, Stars());
            Click(Result + "btnBack");
            Assert.True(game.Until(() => Game.Active(Chapter(4) + "unlock/3")) && Game.Active(Chapter(5) + "locked/4"));
            Leave();
        }
    }
}
