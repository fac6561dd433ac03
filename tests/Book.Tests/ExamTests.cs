/*
 * Plays the shared game through console commands to check the exam and the daily check-in for the
 * seed users named below. Each test logs in, clicks into a panel, waits with game.Until until the
 * expected objects are active, then compares label text and the client's Global state with the
 * seed data. The exam test answers all ten questions through answer, which finds each question in
 * the loaded books, and checks that the score is ten points for each right answer. Each test ends
 * with LogOut.
 */
using System;
using System.Linq;
using Xunit;

namespace Book.Tests
{
    // exam, check-in; the rules: no exam for a grade without one, one check-in a day.
    // Users of seed.json only these tests use: 20247001 (grade 3, the exam), 20247002 and 20247003 (grade 4, none).
    [Collection("game")]
    public class ExamTests
    {
        const string Exam = "UI Root/Anchor/ExamPanel/Window/";
        const string Checkin = "UI Root/Anchor/CheckinPanel/Window/";
        const string Answer = "UI Root/Anchor/AnswerPanel/Window/";

        /// <summary>
        /// The one Game of the "game" collection, injected by xUnit; every test in the collection
        /// drives the same scene and server, so state left behind here is seen by later tests.
        /// </summary>
        readonly Game game;

        public ExamTests(Game game)
        {
            this.game = game;
        }

        [Fact]
        public void ExamDrawsQuestionsFromItsBooksAndShowsTheServersScore()
        {
            game.LogIn("20247001", "700001");
            game.Do("click " + Game.Main + "btnExamine");
            // Path of the first cloned exam cell, with a trailing slash so that child names can be
            // appended; TrimEnd drops the slash when the cell itself is clicked.
            string cell = Exam + "gridExam/prefabExam(Clone)/";
            Assert.True(game.Until(() => Game.Active(cell + "Title")));
            Assert.Equal("三年级阅读期末考试", Game.Text(cell + "Title"));
            Assert.Equal("2024-01-01 08:00 - 2099-12-31 18:00", Game.Text(cell + "Time"));

            game.Do("click " + cell.TrimEnd('/'));
            Assert.True(game.Until(() => Game.Active(Answer + "labelQuestionRemain")));
            Assert.True(Global.gameData.isExam);
            Assert.Equal(1, Global.gameData.examID);
            Assert.Equal(300, Global.gameData.examTime);
            Assert.Equal(10, Global.gameData.answerCount);
            int rights = 0;
            for (int n = 1; n <= 10; n++)
            {
                // Waits for question n: the counter must read n of ten and the mask must be gone,
                // so no answer is clicked before the question can take it.
                Assert.True(game.Until(() => Game.Text(Answer + "labelQuestionRemain") == n + "/10题" && !Game.Active(Answer + "mask")));
                // a choice every other question wrong, the rest right
                bool right = n % 2 == 1 || !Game.Active(Answer + "choice");
                // answer can give a wrong reply only to a choice, since blanks and matches are
                // always spelled or paired right, so the flag is forced true for them and rights
                // counts what was really sent.
                answer(right);
                rights += right ? 1 : 0;
            }
            Assert.True(game.Until(() => Game.Active(Exam + "windowResult/labelScore")));
            // Worked: if questions 2, 4 and 6 are choices answered wrong and the rest are right,
            // rights is 7 and the label must read "70分".
            Assert.Equal(rights * 10 + "分", Game.Text(Exam + "windowResult/labelScore"));
            Assert.False(Game.Active(Answer + "labelQuestion"));

            game.Do("click " + Exam + "windowResult/btnResultOk");
            Assert.True(Game.Active(Game.Main + "btnLogout"));
            game.LogOut();
        }

        // Answers the question on screen from the book's question.xml: a choice, the letters of a blank, the pairs of a match.
        void answer(bool right)
        {
            string text = Game.Text(Answer + "labelQuestion");
            // The question is found by its text among every chapter of every loaded book; Single
            // throws when no question or more than one matches, so exam question texts must be
            // unique across the loaded books.
            QuestionData q = DataManager.instance.bookData.Values.SelectMany(b => b.chapterData).SelectMany(c => c.questionData).Single(x => x.question == text);
            Assert.Contains(q.bookID, new[] { 1, 2 });
            // rightAnswer is a 1-based index into answer, and values below 1 fall back to the
            // first entry: rightAnswer 3 gives answer[2], and rightAnswer 0 gives answer[0].
            string key = q.answer[Math.Max(q.rightAnswer, 1) - 1];
            if (Game.Active(Answer + "choice"))
            {
                string option = Answer + "choice/labelOption/L";
                // Takes the first active option of L0..L3 whose text equals the key exactly when
                // right is true: the key itself for a right reply, the first other visible option
                // for a wrong one; First throws if there is none.
                int i = Enumerable.Range(0, 4).First(k => Game.Active(option + k) && (Game.Text(option + k) == key) == right);
                game.Do("click " + option + i);
            }
            else if (Game.Active(Answer + "crossword"))
            {
                string word = Answer + "crossword/wordCell/W";
                // Spells the key one character at a time, clicking the first active cell of W0..W9
                // that shows it.
                foreach (char c in key)
                {
                    game.Do("click " + word + Enumerable.Range(0, 10).First(k => Game.Active(word + k) && Game.Text(word + k) == c.ToString()));
                }
            }
            else
            {
                string match = Answer + "linematch/";
                for (int i = 0; i < 4; i++)
                {
                    // Each match entry reads "left>>right"; for left cell i the entry with that
                    // left text is found, the left cell is clicked, then the right cell among
                    // R0..R3 that shows the entry's right part.
                    string[] pair = q.answer.Select(a => a.Split(">>")).First(p => p[0] == Game.Text(match + "leftCell/L" + i));
                    game.Do("click " + match + "leftCell/L" + i);
                    game.Do("click " + match + "rightCell/R" + Enumerable.Range(0, 4).First(k => Game.Text(match + "rightCell/R" + k) == pair[1]));
                }
            }
        }

        [Fact]
        public void CheckinShowsTheDaysCheckedAndGivesTheNextDaysAward()
        {
            game.LogIn("20247002", "700002");
            game.Do("click " + Game.Main + "btnCheckin");
            Assert.True(game.Until(() => Game.Active(Checkin + "btnCheckin")));
            // User 20247002 has two days checked: cells 0 and 1 show Checked, cells 2 to 6 do not,
            // and cell 2 holds the award that the next check-in gives.
            Assert.Equal("已累计签到2天", Game.Text(Checkin + "labelCount"));
            Assert.Equal("20", Game.Text(Checkin + "dayCell/1/Num"));
            Assert.Equal("时间沙漏", Game.Text(Checkin + "dayCell/2/Num"));
            for (int day = 0; day < 7; day++)
            {
                Assert.Equal(day < 2, Game.Active(Checkin + "dayCell/" + day + "/Checked"));
            }

            game.Do("click " + Checkin + "btnCheckin");
            game.Confirmed("签到成功，获得时间沙漏");
            Assert.True(Game.Active(Checkin + "dayCell/2/Checked"));
            Assert.Equal("已累计签到3天", Game.Text(Checkin + "labelCount"));
            Assert.Contains(Global.userData.bag, item => item.itemID == 1 && item.count == 1);

            game.Do("click " + Checkin + "btnBack");
            Assert.True(Game.Active(Game.Main + "btnLogout"));
            game.LogOut();
        }

        [Fact]
        public void SecondCheckinOnTheSameDayIsRefused()
        {
            game.LogIn("20247003", "700003");
            int gold = Global.userData.gold;
            game.Do("click " + Game.Main + "btnCheckin");
            Assert.True(game.Until(() => Game.Active(Checkin + "btnCheckin")));
            game.Do("click " + Checkin + "btnCheckin");
            game.Confirmed("签到成功，获得10金币");
            // Gold is read before the first check-in, so after the refused second one it must
            // still be gold + 10, with the counter at one day.
            Assert.Equal(gold + 10, Global.userData.gold);

            game.Do("click " + Checkin + "btnCheckin");
            game.Confirmed("今天已经签到过了，明天再来吧");
            Assert.Equal(gold + 10, Global.userData.gold);
            Assert.Equal("已累计签到1天", Game.Text(Checkin + "labelCount"));
            game.Do("click " + Checkin + "btnBack");
            game.LogOut();
        }

        [Fact]
        public void NoExamForTheGradeSaysSo()
        {
            game.LogIn("20247003", "700003");
            game.Do("click " + Game.Main + "btnExamine");
            game.Confirmed("暂无考试");
            Assert.False(Game.Active(Exam + "btnBack"));
            Assert.True(Game.Active(Game.Main + "btnLogout"));
            game.LogOut();
        }
    }
}
