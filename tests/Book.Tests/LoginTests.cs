/*
 * Drives the running game through the shared Game fixture to check the login panel: what it shows
 * at start, account logins that succeed or are refused with a message, the list of matching users
 * shown when initials are typed with Global.schoolID set to 1, the password change form, and the
 * sound settings. Each test calls LogOut, so the next test in the "game" collection starts from
 * the login panel. The initials test restores the static Global.schoolID to 0 in finally, so later
 * tests do not inherit the changed school.
 */
using UnityEngine;
using Xunit;

namespace Book.Tests
{
    // start, log in, log out, password and volumes.
    [Collection("game")]
    public class LoginTests
    {
        /// <summary>
        /// The fixture is shared by every test class in the "game" collection, so UI and login
        /// state carry over from test to test.
        /// </summary>
        readonly Game game;

        public LoginTests(Game game)
        {
            this.game = game;
        }

        [Fact]
        public void StartShowsLoginPanelWithVersionAndStartedAssets()
        {
            // Logging out first puts the game on the login panel whatever the previous test left
            // open.
            game.LogOut();
            Assert.True(Game.Active(Game.Login + "btnLogin"));
            Assert.Equal("v" + Application.version, Game.Text(Game.Login + "labelVersion"));
            // These checks pass only once startup has filled versionInfo and created the sound,
            // character and effect manager singletons.
            Assert.True(GameManager.instance.versionInfo.Count > 0);
            Assert.NotNull(SoundManager.instance);
            Assert.NotNull(CharacterManager.instance);
            Assert.NotNull(EffectManager.instance);
        }

        [Fact]
        public void LoginByAccountShowsTheUserOnTheMainPanel()
        {
            game.LogIn("20240101", "123456");
            Assert.Equal("张小明", Game.Text(Game.Main + "labelName"));
            // The star label is compared with Global.userData.star rather than a fixed number, so
            // the test does not depend on the user's current star count.
            Assert.Equal(Global.userData.star.ToString(), Game.Text(Game.Main + "labelStar"));
            Assert.Equal("三年级2班", Game.Text(Game.Main + "labelClass"));
            // The title is only checked for being non-empty, not for a particular title.
            Assert.False(string.IsNullOrEmpty(Game.Text(Game.Main + "labelTitle")));
            game.LogOut();
        }

        /// <summary>
        /// Each row gives an account, a password and the message the game must show: a wrong
        /// password, an empty account, an empty password, and an account holding a character that
        /// is neither a letter nor a digit (the hyphen in "2024-0101").
        /// </summary>
        [Theory]
        [InlineData("20240101", "wrong1", "账号或密码错误")]
        [InlineData("", "123456", "请输入账号")]
        [InlineData("20240101", "", "请输入密码")]
        [InlineData("2024-0101", "123456", "账号只能输入由数字和字母组成")]
        public void LoginIsRefusedWithItsMessage(string account, string password, string message)
        {
            game.LogOut();
            // With an empty account or password, the command ends with the path and a space, which
            // types an empty value.
            game.Do("type " + Game.Login + "inputStudentID " + account);
            game.Do("type " + Game.Login + "inputPassword " + password);
            game.Do("click " + Game.Login + "btnLogin");
            // Confirmed waits for the given message in the confirm dialog; the login button still
            // being active afterwards shows that no login happened.
            game.Confirmed(message);
            Assert.True(Game.Active(Game.Login + "btnLogin"));
        }

        [Fact]
        public void LoginByInitialsOnASharedDeviceListsClassmatesAndPicksOne()
        {
            game.LogOut();
            // A non-zero school id makes the initials "zxm" answer with a list of matching users
            // instead of a direct login; finally sets it back to 0 even when an assertion fails.
            Global.schoolID = 1;
            try
            {
                game.Do("type " + Game.Login + "inputStudentID zxm");
                game.Do("type " + Game.Login + "inputPassword 123456");
                game.Do("click " + Game.Login + "btnLogin");
                Assert.True(game.Until(() => Game.Active(Game.Login + "duplicateWindow")));
                Transform grid = ConsolePlayer.FindPath(Game.Login + "gridName").transform;
                Transform pick = null;
                // The result of this wait is not asserted; the number of cells is checked after
                // the loop with Assert.Equal instead.
                game.Until(() => grid.childCount == 2, 1);
                foreach (Transform cell in grid)
                {
                    string text = cell.Find("Name").GetComponent<UILabel>().text;
                    // Every listed name must end in six asterisks, so part of each name is masked;
                    // the cell whose text contains the expected user's name is the one picked.
                    Assert.EndsWith("******", text);
                    if (text.Contains("张小明"))
                    {
                        pick = cell;
                    }
                }
                Assert.Equal(2, grid.childCount);
                // SendMessage calls the cell's OnClick handler as a tap would, and the picked user
                // then appears on the main panel.
                pick.gameObject.SendMessage("OnClick");
                Assert.True(game.Until(() => Game.Active(Game.Main + "labelName")));
                Assert.Equal("张小明", Game.Text(Game.Main + "labelName"));
                game.LogOut();
            }
            finally
            {
                Global.schoolID = 0;
            }
        }

        [Fact]
        public void PasswordChangeChecksItsInputAndTheNewPasswordWorks()
        {
            // Each ChangePassword call fills the old, new and confirm fields and expects the given
            // message. The cases cover each empty field, a confirmation that does not match, a new
            // password under six characters ("abc12" has five) and a wrong old password, before
            // the one change that succeeds.
            game.LogIn("20240102", "abc123");
            game.ChangePassword("", "abc1234", "abc1234", "请输入旧密码");
            game.ChangePassword("abc123", "", "abc1234", "请输入新密码");
            game.ChangePassword("abc123", "abc1234", "", "请确认新密码");
            game.ChangePassword("abc123", "abc1234", "abc1235", "两次密码输入不一致");
            game.ChangePassword("abc123", "abc12", "abc12", "密码不能小于6位");
            game.ChangePassword("wrong99", "abc1234", "abc1234", "密码修改失败");
            game.ChangePassword("abc123", "abc1234", "abc1234", "密码修改成功");
            // Logging in with the new password proves the change took effect. Changing it back to
            // "abc123" lets the first LogIn of this test work again on the next run.
            game.LogIn("20240102", "abc1234");
            game.ChangePassword("abc1234", "abc123", "abc123", "密码修改成功");
            game.LogOut();
        }

        [Fact]
        public void SoundWindowSavesBothVolumes()
        {
            game.LogIn("20240101", "123456");
            game.Do("click " + Game.Main + "btnSetting");
            game.Do("select " + Game.Main + "sliderSound 0.3");
            game.Do("select " + Game.Main + "sliderSoundEffect 0.6");
            game.Do("click " + Game.Main + "btnSaveSound");
            // Reopening the settings window after saving reads the stored values back; the
            // comparisons round both values to 3 decimal places.
            game.Do("click " + Game.Main + "btnSetting");
            Assert.Equal(0.3f, ConsolePlayer.FindPath(Game.Main + "sliderSound").GetComponent<UISlider>().value, 3);
            Assert.Equal(0.6f, ConsolePlayer.FindPath(Game.Main + "sliderSoundEffect").GetComponent<UISlider>().value, 3);
            // Cancel closes the window without saving again.
            game.Do("click " + Game.Main + "btnCancelSound");
            game.LogOut();
        }
    }
}
