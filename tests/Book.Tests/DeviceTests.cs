/*
 * Tests of the device logins (QR code, face, fingerprint), machine registration, the console
 * words, auto-login, notices, time limits and whack-a-mole, all run on the one shared game of the
 * "game" collection. Device inputs reach the game as BOOK_ environment variables, so Start sets
 * them, tears down the connection, scene, message handlers and login state, then begins the game
 * again and waits until it is ready. Dispose clears every variable set that way and, when the game
 * was restarted, forgets the remembered machine and account and starts once more without settings.
 * Image writes the PNG files that the camera setting points at.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Text;
using SkiaSharp;
using UnityEngine;
using Xunit;
using ZXing;
using ZXing.Common;

namespace Book.Tests
{
    // QR login, face, fingerprint, machine registration and console words, auto-login, notices and
    // limits, whack-a-mole; the rules: an invalid QR code, a face with no account, a refused day. Device inputs are
    // the stand-in's settings (BOOK_camera, BOOK_finger, BOOK_mac...), which the game reads at its start, so these
    // tests start the game again with them, and once more without them afterwards. Users of seed.json only these
    // tests use: 202411xx (class 6-4); machine 00:11:22:33:44:77 (a school machine with a camera).
    [Collection("game")]
    public class DeviceTests : IDisposable
    {
        const string SchoolMachine = "mac=00:11:22:33:44:77";
        /// <summary>
        /// The confirmation text both time-limit tests wait for: once after a login that runs out
        /// of time, once for a login that is refused.
        /// </summary>
        const string Tired = "今天累计在线时间已经超过2小时，请赶快去休息，明天再来！";
        readonly Game game;
        /// <summary>
        /// A folder per test process, so two processes running at once never share files;
        /// CreateDirectory also returns a folder that already exists, and a file of the same name
        /// is overwritten.
        /// </summary>
        readonly string images = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "book-tests-images-" + Environment.ProcessId)).FullName;
        /// <summary>
        /// Names of the variables Start has set, so Dispose can remove them; a name may appear
        /// twice, and removing it twice does no harm.
        /// </summary>
        readonly List<string> settings = new List<string>();
        /// <summary>
        /// Set by Start, and directly by the console test, whose last word leaves the login panel;
        /// it makes Dispose start the game once more.
        /// </summary>
        bool restarted;

        public DeviceTests(Game game)
        {
            this.game = game;
        }

        // back to the device of the other tests: no settings, no registration, nobody remembered, no mice
        public void Dispose()
        {
            // Destroy only queues the object for the end of the frame, and it ignores a null
            // reference, so this is harmless when no test made a BeatMouse.
            UnityEngine.Object.Destroy(GameObject.Find("BeatMouse"));
            // The school-device test sets this to 1.
            Global.schoolID = 0;
            game.LogOut();
            // Setting a variable to null removes it, so the next start sees no device input.
            settings.ForEach(key => Environment.SetEnvironmentVariable(key, null));
            if (restarted)
            {
                PlayerPrefs.DeleteKey("mac");
                PlayerPrefs.DeleteKey("account");
                // This start has no values, so it sets no variables; it sets restarted again,
                // which does nothing here.
                Start();
            }
        }

        // The next start of the game with these settings ("key=value"), as a new process on the same device:
        // same data folder, a new scene, no message handlers yet, nobody logged in.
        void Start(params string[] values)
        {
            foreach (string s in values)
            {
                // The key gets the BOOK_ prefix: "finger=FINGER-1103" sets BOOK_finger to
                // FINGER-1103.
                settings.Add("BOOK_" + s.Split('=')[0]);
                Environment.SetEnvironmentVariable("BOOK_" + s.Split('=')[0], s.Split('=')[1]);
            }
            restarted = true;
            // The previous game is shut down first: the server connection, then the console
            // player's scene; the static handler table of MessageManager is emptied through
            // reflection so no callback of the previous start fires in the new one.
            GameManager.instance.disconnectServer();
            ConsolePlayer.Reset();
            ((IDictionary)typeof(MessageManager).GetField("handlers", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null)).Clear();
            Global.curPanel = null;
            Global.userData = new UserData();
            bool school = false;
            // Registered after the table is emptied, otherwise the clear would remove it; message
            // 22400 is one of the two signs that the new start has finished.
            MessageManager.register(22400, (id, data) => school = true);
            // Adding HotUpdate to a new object named GameManager begins the new start; the
            // assertion then waits for message 22400 and for loaded version info.
            new GameObject("GameManager").AddComponent<HotUpdate>();
            Assert.True(game.Until(() => school && GameManager.instance.versionInfo.Count > 0));
        }

        void Click(string path) { game.Do("click " + path); }

        // a word typed as the password, then the login button
        void Word(string word)
        {
            // The word goes into the password field, so the login button sends it as a password.
            game.Do("type " + Game.Login + "inputPassword " + word);
            Click(Game.Login + "btnLogin");
        }

        void LoggedInAs(string name)
        {
            // Waiting for the main panel's name label first means the name is only compared once
            // the login has finished.
            Assert.True(game.Until(() => Game.Active(Game.Main + "labelName")), "not logged in");
            Assert.Equal(name, Game.Text(Game.Main + "labelName"));
        }

        // a camera image: a QR code of the text, or (seed > 0) a "face" of noise from the seed
        string Image(string text, int seed = 0, int size = 120)
        {
            // Seed 0 asks for a QR code of the text; any other seed leaves qr null and fills every
            // pixel from the seeded Random, so the same seed always gives the same face.
            BitMatrix qr = seed == 0 ? new ZXing.QrCode.QRCodeWriter().encode(text, BarcodeFormat.QR_CODE, size, size) : null;
            System.Random random = new System.Random(seed);
            using (SKBitmap bitmap = new SKBitmap(size, size))
            {
                for (int i = 0; i < size * size; i++)
                {
                    // Pixel i sits at column i % size and row i / size: with size 120, i = 121 is
                    // (1, 1); OR-ing 0xFF000000 makes every noise pixel fully opaque.
                    bitmap.SetPixel(i % size, i / size, qr != null ? (qr[i % size, i / size] ? SKColors.Black : SKColors.White) : new SKColor((uint)random.Next() | 0xFF000000));
                }
                // The file is named after the text, so a second image of the same text replaces
                // the first.
                string file = Path.Combine(images, text + ".png");
                File.WriteAllBytes(file, bitmap.Encode(SKEncodedImageFormat.Png, 100).ToArray());
                return file;
            }
        }

        [Fact]
        public void QrCodeOfTheCameraLogsIn()
        {
            Start(SchoolMachine, "camera=" + Image("qr20241101"));
            Click(Game.Login + "btnQrcode");
            LoggedInAs("扫码码");
            game.LogOut();
            // The word, typed after logging out, shows the last scanned QR text in a confirmation.
            Word("sxlmscanqrcode");
            game.Confirmed("qr20241101");
        }

        [Fact]
        public void RuleAnUnknownQrCodeIsInvalid()
        {
            Start(SchoolMachine, "camera=" + Image("qr-nobody"));
            Click(Game.Login + "btnQrcode");
            game.Confirmed("无效的二维码");
        }

        [Fact]
        public void FaceRegisteredOnTheMainPanelIsRecognisedOnTheLoginPanel()
        {
            // Seed 1102 gives noise that stands for the face; it is registered on the main panel
            // and then recognised on the login panel, which fills in the student ID.
            Start(SchoolMachine, "camera=" + Image("face1102", 1102));
            game.LogIn("20241102", "110202");
            Click(Game.Main + "btnFace");
            game.Confirmed("采集图像成功");
            game.LogOut();
            Click(Game.Login + "btnFace");
            game.Confirmed("人脸识别成功，请输入密码");
            Assert.Equal("20241102", ConsolePlayer.FindPath(Game.Login + "inputStudentID").GetComponent<UIInput>().value);
        }

        [Fact]
        public void RuleAFaceWithNoAccountAsksToRetryAndATinyImageFails()
        {
            Start(SchoolMachine, "camera=" + Image("stranger", 7));
            Click(Game.Login + "btnFace");
            // Waits for the retry question itself instead of confirming it, so that Cancel can be
            // chosen and no retry runs.
            Assert.True(game.Until(() => Game.Active(Game.Confirm + "CancelButton") && Game.Text(Game.Confirm + "Label") == "该图像未绑定有效账号，是否重试？"));
            Click(Game.Confirm + "CancelButton");
            // The camera file is read at each scan, so changing the variable is enough without a
            // restart; BOOK_camera is already listed from Start, so Dispose still removes it. A
            // 4×4 noise image gives the failure message.
            Environment.SetEnvironmentVariable("BOOK_camera", Image("tiny", 7, 4));
            Click(Game.Login + "btnFace");
            game.Confirmed("图像采集失败");
        }

        [Fact]
        public void FingerprintLogsInAndAUserWithoutOneRecordsIt()
        {
            Start(SchoolMachine, "finger=FINGER-1103");
            Click(Game.Login + "btnFinger");
            LoggedInAs("指指");
            // As with the camera, the fingerprint input is read again at the next use; this user
            // has none recorded, so logging in asks to record one.
            Environment.SetEnvironmentVariable("BOOK_finger", "FINGER-1104");
            game.LogIn("20241104", "110404");
            game.Confirmed("你还没有录过指纹，录制后可以指纹直接登陆，需要录制吗？");
            game.Confirmed("指纹录入成功");
            game.LogOut();
            Click(Game.Login + "btnFinger");
            LoggedInAs("录录");
            game.LogOut();
            // A fingerprint that belongs to no account.
            Environment.SetEnvironmentVariable("BOOK_finger", "FINGER-NOBODY");
            Click(Game.Login + "btnFinger");
            game.Confirmed("指纹匹配失败");
        }

        [Fact]
        public void SchoolIdAndTheWordRegisterTheMachine()
        {
            // Without the school machine setting the machine is unregistered, which the next
            // assertion checks; typing 1 as the student ID with the word registers it to school 1.
            Start("mac=00:11:22:33:44:88");
            Assert.True(Global.isPrivateDevice());
            game.Do("type " + Game.Login + "inputStudentID 1");
            Word("hbtest2016");
            game.Confirmed("成功注册机器码: 00:11:22:33:44:88");
            Assert.True(Global.isSchoolDevice());
            Assert.Equal(1, PlayerPrefs.GetInt("schoolID"));
            Assert.Equal("00:11:22:33:44:88", PlayerPrefs.GetString("mac"));
        }

        [Fact]
        public void ConsoleWordsAndTheBackdoorConsole()
        {
            Word("sxlmlogon");
            Assert.Contains("school 0 by mac", Game.Text("UI Root/Anchor/DebugManager/Window/Log"));
            StringBuilder mails = new StringBuilder();   // the mail stand-in, at the mail setting
            bool sent;
            // The server's standard output arrives on another thread, so it is appended and read
            // under a lock on mails.
            using (Process mail = Process.Start(new ProcessStartInfo(Game.Python, "-u -m aiosmtpd -n -l 127.0.0.1:9125") { RedirectStandardOutput = true }))
            {
                mail.OutputDataReceived += (sender, e) => { lock (mails) mails.AppendLine(e.Data); };
                mail.BeginOutputReadLine();
                // Waits at most ten seconds for the port to answer; the result is ignored, and a
                // server that never answers leaves sent false.
                System.Threading.SpinWait.SpinUntil(() => Game.Answers(9125), 10000);
                Word("sxlmsendlog");
                sent = game.Until(() => { lock (mails) return mails.ToString().Contains("Subject: sxlmsendlog"); }, 600);
                // The server is killed inside the using block, before the next words are typed.
                mail.Kill();
            }
            Assert.True(sent, "no mail");
            Word("sxlmlogoff");
            Assert.False(Game.Active("UI Root/Anchor/DebugManager/Window"));
            Word("sxlmintranet");
            // Each of these two words switches the network; waiting for version info makes sure
            // the game has loaded again before the debug key is checked.
            Assert.True(!Global.release && game.Until(() => GameManager.instance.versionInfo.Count > 0) && PlayerPrefs.HasKey("debug"));
            Word("sxlmouternet");
            Assert.True(Global.release && game.Until(() => GameManager.instance.versionInfo.Count > 0) && !PlayerPrefs.HasKey("debug"));
            Word("sxlmcleancache");
            Word("sxlmkilllauncher");
            Assert.False(Game.Active(Game.Confirm + "Label"));
            Word("sxlmquit");   // quits, and no login follows
            Assert.True(ConsolePlayer.Quitting);
            // Reset so that the following steps and the later tests still run the game.
            ConsolePlayer.Quitting = false;
            game.Do("wait 1");
            // One second later no confirmation has appeared, so no login followed the quit.
            Assert.False(Game.Active(Game.Confirm + "Label"));

            // more than ten clicks within three seconds open the backdoor's console (sxlmpvp leaves the login
            // panel: Dispose starts the game again)
            restarted = true;
            for (int i = 0; i < 11; i++)
            {
                Click("UI Root/Anchor/Backdoor/Backdoor");
            }
            game.Do("wait 3");
            game.Do("type UI Root/Anchor/Backdoor/Console/Input sxlmpvp");
            Click("UI Root/Anchor/Backdoor/Console/OK");
            Assert.True(Game.Active("UI Root/Anchor/PvpMainPanel/Window") && !Game.Active(Game.Login + "btnLogin"));
        }

        [Fact]
        public void PrivateDeviceLogsInByItselfAtTheNextStartAndAfterTheConnectionDrops()
        {
            game.LogIn("20241105", "110505");
            Assert.Equal("20241105", PlayerPrefs.GetString("account"));
            // The remembered password is the server's hash of 1105 and the password, not the typed
            // text.
            Assert.Equal(GameServer.State.Hash(1105, "110505"), PlayerPrefs.GetString("password"));
            Start();
            LoggedInAs("自动");

            bool again = false;
            // Registered after Start, which empties the handler table; it records whether a later
            // login answer has result 1.
            MessageManager.register(22000, (id, data) => again = new BookMsg.RecLogin(data).result == 1);
            game.Server.Stop();   // the server restarts: the game tries again until it is back
            game.Do("wait 1");
            // The server comes back on the same port, and the game's own retry must log in again.
            game.Server.Start(9100);
            Assert.True(game.Until(() => again));
            LoggedInAs("自动");
            game.LogOut();
            // Logging out forgets the remembered account, so the next start shows the login panel.
            Assert.False(PlayerPrefs.HasKey("account"));
        }

        [Fact]
        public void ANewPasswordIsTheOneRememberedForTheNextStart()
        {
            game.LogIn("20241110", "111010");
            // Start then logs in with the remembered password, which must be the new one.
            game.ChangePassword("111010", "101011", "101011", "密码修改成功");
            Start();
            LoggedInAs("改改");
        }

        [Fact]
        public void LoginNoticesShowOnceAndScrollOneAfterAnother()
        {
            game.LogIn("20241109", "110909");
            GameObject notice = AnnouncePanel.instance.goLoginAnnounce;
            Assert.True(notice.activeInHierarchy);
            Assert.Equal("欢迎来到阅读闯关！本周推荐阅读《小王子》。", notice.GetComponentInChildren<UILabel>().text);
            UILabel line = AnnouncePanel.instance.labelAnnounce;
            // The scrolling line shows the notices one after another, each waited for in turn.
            Assert.True(game.Until(() => line.text == "期末阅读考试已经开始，快去参加吧。" && line.gameObject.activeInHierarchy));
            Assert.True(game.Until(() => line.text == "每天阅读半小时，快乐成长每一天。"));
            Click("UI Root/Anchor/AnnouncePanel/" + notice.name + "/Panel/CloseButton");   // named after the notice
            Assert.False(notice.activeInHierarchy);
            game.LogIn("20241109", "110909");
            // A second login of the same user does not show the closed notice again.
            Assert.False(notice.activeInHierarchy);
        }

        [Fact]
        public void TheDaysTimeRunsOutAndLogsOut()
        {
            game.LogIn("20241106", "110606");
            game.Confirmed(Tired);
            // After the confirmation the game goes back to the login panel.
            Assert.True(game.Until(() => Game.Active(Game.Login + "btnLogin")));
        }

        [Fact]
        public void RuleAUserWithNoTimeLeftTodayIsRefused()
        {
            // The shared game may still be logged in from another test.
            game.LogOut();
            game.Do("type " + Game.Login + "inputStudentID 20241107");
            Word("110707");
            game.Confirmed(Tired);
            Assert.False(Game.Active(Game.Main + "labelName"));
        }

        [Fact]
        public void SchoolDeviceBlacksOutAfterThirtySecondsAndLogsOutThirtyLater()
        {
            string black = "UI Root/Anchor/BlackPanel/Window";
            // With 31 as each limit, the panel goes black after 30, a click brings the main panel
            // back, it goes black again after 30 more, and the login panel follows 30 later.
            Global.schoolID = 1;   // a machine registered to the school (back to 0 in Dispose)
            game.LogIn("20241108", "110808");
            Assert.True(game.Until(() => Game.Active(black), 31));
            Click(black);
            Assert.True(Game.Active(Game.Main + "labelName") && !Game.Active(black));
            Assert.True(game.Until(() => Game.Active(black), 31));
            Assert.True(game.Until(() => Game.Active(Game.Login + "btnLogin"), 31));
            // Dismisses the black panel left over the login panel.
            Click(black);
        }

        [Fact]
        public void WhackAMoleCountsTheMiceHit()
        {
            BeatMouse beat = new GameObject("BeatMouse").AddComponent<BeatMouse>();   // the scene the example makes
            for (int i = 0; i < 3; i++)
            {
                Mouse mouse = null;
                // The mouse is assigned inside the lambda, so once Until succeeds it holds the
                // first visible mouse whose collider is on.
                Assert.True(game.Until(() => (mouse = Array.Find(beat.mice, m => m.gameObject.activeSelf && m.GetComponent<Collider2D>().enabled)) != null, 5));
                // A golden mouse adds 2 and any other 1: a count of 3 and a golden mouse expects
                // 5.
                int count = int.Parse(Game.Text("BeatMouse/labelCount")) + (mouse.isGolden ? 2 : 1);
                // The mouse has a 2D collider, so the click sends OnMouseDown before OnClick.
                Click("BeatMouse/mice/" + mouse.name);
                Assert.Equal(count.ToString(), Game.Text("BeatMouse/labelCount"));
            }
        }
    }
}
