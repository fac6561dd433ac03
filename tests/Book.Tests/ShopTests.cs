/*
 * UI tests that drive the game through ConsolePlayer: each test logs in as a seeded user, clicks
 * UI paths, waits on a condition or on server replies, and then checks labels, sprites and user
 * data. Click sends a console "click" command. Replies counts the replies for a protocol id. Ask
 * clicks and waits until that count rises. OpenRanks uses Ask to make a rank tab fetch its list.
 * Each test ends by closing its panels and logging out, because the tests in the "game" collection
 * share one Game.
 */
using System.Linq;
using UnityEngine;
using Xunit;

namespace Book.Tests
{
    // bag, mall, ranks, a classmate's info and the account page; the rules: the mall's limit and title
    // checks, rank paging. Users of seed.json only these tests use: 20246001 (bag, ranks, account), 20246002 (mall);
    // 2024601x are plain classmates, so that class 3-2 and grade 3 rank over more than one page.
    [Collection("game")]
    public class ShopTests
    {
        /// <summary>
        /// Each prefix ends in "/", so a child name can be appended directly.
        /// </summary>
        const string Bag = "UI Root/Anchor/BagPanel/Window/";
        const string Mall = "UI Root/Anchor/MallPanel/Window/";
        const string Rank = "UI Root/Anchor/RankPanel/Window/";
        const string Info = "UI Root/Anchor/UsrInfoPanel/Window/";
        const string Account = "UI Root/Anchor/AccountPanel/Window/";
        const string Character = "GameManager/CharacterManager/Character/";

        readonly Game game;

        public ShopTests(Game game) => this.game = game;

        void Click(string path) => game.Do("click " + path);

        static string Sprite(string path) => ConsolePlayer.FindPath(path).GetComponent<UISprite>().spriteName;

        /// <summary>
        /// Prefixes each path with under and reads the texts in order, so one assertion compares a
        /// whole row. For example, Texts(Bag + "bagCell/", "B0/Count") reads
        /// ".../bagCell/B0/Count".
        /// </summary>
        static string[] Texts(string under, params string[] paths) => paths.Select(p => Game.Text(under + p)).ToArray();

        // the number of replies with this protocol id from now on
        static int[] Replies(int id)
        {
            // A one-element array is returned so that the caller sees each increment the
            // registered handler makes.
            int[] n = { 0 };
            MessageManager.register(id, (i, data) => n[0]++);
            return n;
        }

        // clicks and waits for the server's answer
        void Ask(string path, int[] replies)
        {
            // The count is taken before the click, so a reply that arrives during the click still
            // counts. The path is the failure message, so a timeout names the control.
            int n = replies[0];
            Click(path);
            Assert.True(game.Until(() => replies[0] > n), path);
        }

        // opens the ranks and chooses a tab so that its list comes from the server now
        void OpenRanks(string tab, int[] replies, string other, int[] otherReplies)
        {
            Click(Game.Main + "btnRank");
            game.Do("wait 1");      // the first time the panel shows, its class tab asks by itself
            // If the other tab is not on, it is switched on first, so the following click on tab
            // is a real change that asks the server and is counted.
            if (!ConsolePlayer.FindPath(Rank + other).GetComponent<UIToggle>().value)
            {
                Ask(Rank + other, otherReplies);
            }
            Ask(Rank + tab, replies);
        }

        [Fact]
        public void BagListsWhatTheUserOwnsAndUsesAClothAndAPet()
        {
            game.LogIn("20246001", "600001");
            Click(Game.Main + "btnBag");
            Assert.True(game.Until(() => Game.Active(Bag + "labelGold")));
            // The item tab shows two stacks with counts 5 and 1 and an empty third cell. Nothing
            // is chosen yet, so the use button stays hidden.
            Assert.Equal(new[] { "5", "1" }, Texts(Bag + "bagCell/", "B0/Count", "B1/Count"));
            Assert.False(Game.Active(Bag + "bagCell/B2/Icon"));
            Assert.False(Game.Active(Bag + "btnUse"));

            Click(Bag + "toggleClothes");
            // Cloth 102 sits in the second cell. Choosing it shows its description and the use
            // button.
            Assert.Equal("102", Sprite(Bag + "bagCell/B1/Icon"));
            Click(Bag + "bagCell/B1");
            Assert.Equal("轻便的运动服", Game.Text(Bag + "labelDesc"));
            Click(Bag + "btnUse");
            // Waits for the server's answer to update the user data, and then the character model
            // must have swapped cloths.
            Assert.True(game.Until(() => Global.userData.cloth == 102));
            Assert.True(Game.Active(Character + "girl_cloth102") && !Game.Active(Character + "girl_cloth101"));

            Click(Bag + "togglePet");
            // Switching tabs clears the choice, so the use button hides again.
            Assert.False(Game.Active(Bag + "btnUse"));
            Click(Bag + "bagCell/B0");
            Click(Bag + "btnUse");
            Assert.True(game.Until(() => Global.userData.pet == 201));
            Assert.True(Game.Active(Character + "pet201"));

            BagPanel.instance.reqCloth(103);    // not owned: the server refuses
            game.Confirmed("装备服装失败");
            // The refusal leaves the worn cloth unchanged.
            Assert.Equal(102, Global.userData.cloth);

            Click(Bag + "btnBack");
            // The head sprite on the main screen follows the worn cloth.
            Assert.Equal("女头像102", Sprite(Game.Main + "spriteHead"));
            Click(Game.Main + "btnBag");
            Click(Bag + "btnUse");
            // The message shows that the reopened bag is on the pet tab with nothing chosen.
            game.Confirmed("请选择宠物");
            Click(Bag + "btnBack");
            game.LogOut();
        }

        [Fact]
        public void MallListsByPriceAndBuysAfterAsking()
        {
            game.LogIn("20246002", "600002");
            // Gold and the count of item 2 are read first, so the checks are relative to whatever
            // earlier tests left.
            int gold = Global.userData.gold, owned = DataManager.instance.getItemData(2).count;
            Click(Game.Main + "btnMall");
            Assert.True(game.Until(() => Game.Active(Mall + "labelGold")));
            Assert.Equal("1/1", Game.Text(Mall + "labelPage"));
            string[][] prices = { new[] { "10", "20" }, new[] { "100", "200", "300", "500" }, new[] { "150", "250", "400" } };
            string[] tabs = { "toggleItem", "toggleClothes", "togglePet" };
            // The tabs are walked from pet to item, so the item tab is left on for the purchase.
            // Each tab's active cells (up to 9) list their prices in ascending order.
            for (int t = 2; t >= 0; t--)
            {
                Click(Mall + tabs[t]);
                Assert.Equal(prices[t], Enumerable.Range(0, 9).Where(i => Game.Active(Mall + "mallCell/" + i)).Select(i => Game.Text(Mall + "mallCell/" + i + "/Price")));
            }

            // Cell 1 of the item tab costs 20 and uses icon 2.
            Click(Mall + "mallCell/1");
            Assert.Equal(new[] { "智慧锦囊", "答题时使用，提示一个正确答案" }, Texts(Mall, "labelName", "labelDesc"));
            Assert.Equal("2", Sprite(Mall + "spriteIcon"));
            // Add, add and reduce take the count from 1 to 2, so the price is 2 × 20 = 40.
            Click(Mall + "btnAdd");
            Click(Mall + "btnAdd");
            Click(Mall + "btnReduce");
            Assert.Equal(new[] { "2", "40" }, Texts(Mall, "labelCount", "labelPrice"));
            Click(Mall + "btnBuy");
            // One dialog asks for confirmation and a second reports success.
            game.Confirmed("确定购买2个智慧锦囊？");
            game.Confirmed("购买成功");
            Assert.Equal(gold - 40, Global.userData.gold);
            Assert.Equal((gold - 40).ToString(), Game.Text(Mall + "labelGold"));
            Assert.Equal(owned + 2, DataManager.instance.getItemData(2).count);
            Click(Mall + "btnBack");
            game.LogOut();
        }

        [Fact]
        public void MallKeepsToTheLimitTheTitleAndTheGold()
        {
            game.LogIn("20246002", "600002");
            Click(Game.Main + "btnMall");
            Assert.True(game.Until(() => Game.Active(Mall + "labelGold")));
            Click(Mall + "toggleClothes");
            Click(Mall + "mallCell/0");         // the school uniform: owned, limit 1
            Assert.True(Game.Active(Mall + "mallCell/0/Hasbuy") && Game.Active(Mall + "goHasbuy") && !Game.Active(Mall + "btnBuy"));
            // Add cannot pass the limit of 1.
            Click(Mall + "btnAdd");
            Assert.Equal("1", Game.Text(Mall + "labelCount"));

            Click(Mall + "mallCell/2");         // needs 阅读能手; the user has 12 stars
            Click(Mall + "btnBuy");
            game.Confirmed("亲爱的同学，你目前还未达到阅读能手（30星），无法购买该件服装/宠物");

            Click(Mall + "togglePet");
            Click(Mall + "mallCell/1");         // the puppy (阅读小兵), once
            // Gold is read just before buying, so the 250 price shown in the pet tab can be
            // checked exactly.
            int gold = Global.userData.gold;
            Click(Mall + "btnBuy");
            game.Confirmed("确定购买1个小狗？");
            game.Confirmed("购买成功");
            Assert.Equal(gold - 250, Global.userData.gold);
            // After the purchase the puppy shows as bought, and its buy button hides.
            Click(Mall + "mallCell/1");
            Assert.True(Game.Active(Mall + "mallCell/1/Hasbuy") && !Game.Active(Mall + "btnBuy"));

            gold = Global.userData.gold;        // more than the gold: the server refuses
            Click(Mall + "toggleItem");
            Click(Mall + "mallCell/0");
            // The time glass costs 10 and the count starts at 1, so gold/10 adds give gold/10 + 1
            // items, costing more than the gold. For example, 95 gold gives 9 adds, 10 items and a
            // cost of 100.
            for (int i = 0; i < gold / 10; i++)
            {
                Click(Mall + "btnAdd");
            }
            Click(Mall + "btnBuy");
            game.Confirmed("确定购买" + (gold / 10 + 1) + "个时间沙漏？");
            game.Confirmed("购买失败");
            // The refused purchase leaves the gold untouched.
            Assert.Equal(gold, Global.userData.gold);
            Click(Mall + "btnBack");
            game.LogOut();
        }

        [Fact]
        public void ClassRankOpensAClassmateAndTheAccountPageShowsTheUser()
        {
            game.LogIn("20246001", "600001");
            // Counters for the three protocol ids these tests wait on: 22131 with the grade tab,
            // 22132 with the book tab and 22101 with the account page.
            int[] grade = Replies(22131), cls = Replies(22132), books = Replies(22101);
            OpenRanks("toggleBook", cls, "toggleGrade", grade);
            string row = null;
            // The first page holds 8 rows ranked 1 to 8, all in class 3-2. The loop remembers the
            // row named 郑一鸣.
            for (int i = 0; i < 8; i++)
            {
                string cell = Rank + "rankCell/R" + i + "/";
                Assert.Equal(new[] { (i + 1).ToString(), "三年级2班" }, Texts(cell, "Rank", "Grade"));
                row = Game.Text(cell + "Name") == "郑一鸣" ? cell : row;
            }
            Assert.Equal(new[] { "1", "1", "0" }, Texts(row, "Star3", "Star2", "Star1"));

            // The trailing "/" is trimmed so that the row itself is clicked.
            Click(row.TrimEnd('/'));
            Assert.True(game.Until(() => Game.Active(Info + "labelName")));
            Assert.Equal(new[] { "郑一鸣", "三年级2班", "阅读新手", "5", "1" }, Texts(Info, "labelName", "labelClass", "labelTitle", "labelStar", "labelBookCount"));
            Assert.Equal("男头像101", Sprite(Info + "spriteHead"));
            // The grid holds exactly one book, which agrees with the book count label of 1.
            Assert.Single(UsrInfoPanel.instance.gridBook.GetChildList());
            Click(Info + "btnClose");
            Click(Rank + "btnBack");

            Click(Game.Main + "btnAccount");
            // The account labels are read only after the 22101 reply has arrived.
            Assert.True(game.Until(() => books[0] > 0));
            // 12 stars against the 30 needed for 阅读能手 leaves 30 − 12 = 18.
            Assert.Equal(new[] { "三年级2班", "周背包", "12", "阅读小兵", "阅读能手", "18", "1", "1" },
                Texts(Account, "labelClass", "labelName", "labelStar", "labelTitle", "labelNextTitle", "labelNextStar", "labelPass", "labelNoPass"));
            Assert.Equal("女", Sprite(Account + "spriteSex"));
            Click(Account + "btnOk");
            game.LogOut();
        }

        [Fact]
        public void RanksPageByEightAndStayOnTheLastPage()
        {
            game.LogIn("20246001", "600001");
            int[] grade = Replies(22131), cls = Replies(22132);
            OpenRanks("toggleGrade", grade, "toggleBook", cls);
            string[] ranks = Enumerable.Range(0, 8).Select(i => "R" + i + "/Rank").ToArray();
            Assert.Equal(Enumerable.Range(1, 8).Select(i => i.ToString()), Texts(Rank + "rankCell/", ranks));

            // The second page starts at rank 9.
            Ask(Rank + "btnNextPage", grade);
            string[] last = Texts(Rank + "rankCell/", ranks);
            Assert.Equal("9", last[0]);
            Ask(Rank + "btnNextPage", grade);   // past the end: the last page stays
            Assert.Equal(last, Texts(Rank + "rankCell/", ranks));
            // btnLastPage asks again, and the first row goes back to rank 1.
            Ask(Rank + "btnLastPage", grade);
            Assert.Equal("1", Game.Text(Rank + "rankCell/R0/Rank"));
            Click(Rank + "btnBack");
            game.LogOut();
        }
    }
}
