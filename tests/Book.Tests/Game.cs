/*
 * Gives every test in the "game" collection one shared scene and its helpers. The constructor
 * finds the solution folder, starts the server and any stub it does not find already listening,
 * then waits for the scene to load its version info. Every helper goes through the static
 * ConsolePlayer: Do runs one command, Until advances the player loop until a condition holds, and
 * Active and Text read objects by path. Confirmed, LogIn, LogOut and ChangePassword chain these
 * helpers into common steps.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net.Sockets;
using UnityEngine;
using Xunit;

namespace Book.Tests
{
    // One game for all the tests that play it, started as the example starts it: the game server stand-in
    // in this process, the web files served by python3's http.server, the FTP stand-in (stubs/ftp.py, writing
    // where the game server reads faces), the scene root with HotUpdate, and the stand-in's player loop driven
    // by console commands.
    [CollectionDefinition("game")]
    public class GameCollection : ICollectionFixture<Game> { }

    /// <summary>
    /// xUnit creates one Game for the collection and disposes of it after the collection's last
    /// test.
    /// </summary>
    public class Game : IDisposable
    {
        public const string Login = "UI Root/Anchor/LoginPanel/Window/";
        public const string Main = "UI Root/Anchor/MainPanel/Window/";
        public const string Confirm = "UI Root/Anchor/ConfirmPanel/Window/";

        readonly GameServer.Server server;
        readonly Process web;
        readonly Process ftp;

        public GameServer.Server Server { get { return server; } }
        public static readonly string Python = File.Exists("/usr/bin/python3") ? "/usr/bin/python3" : "python3";   // Debian's, with its packages

        public Game()
        {
            string root = AppContext.BaseDirectory;
            // Walks up from the output folder to the folder holding Book.sln; when run outside
            // that tree, GetDirectoryName reaches null and Path.Combine throws.
            while (!File.Exists(Path.Combine(root, "Book.sln")))
            {
                root = Path.GetDirectoryName(root);
            }
            // A temporary folder for each process, so runs in different processes get separate
            // folders; the variable is set before the server and the scene are created.
            string data = Path.Combine(Path.GetTempPath(), "book-tests-" + Environment.ProcessId);
            Environment.SetEnvironmentVariable("BOOK_dataPath", data);
            server = new GameServer.Server(Path.Combine(AppContext.BaseDirectory, "seed.json"));
            server.Start(9100);
            // A port that already answers is reused and its process stays null, so Dispose kills
            // only what this constructor started.
            if (!Answers(9180))
            {
                web = Process.Start(new ProcessStartInfo("python3", "-m http.server 9180 --bind 127.0.0.1 --directory " + Path.Combine(root, "stubs", "www")) { RedirectStandardOutput = true, RedirectStandardError = true });
                // Polls up to 100 times at 100 ms, about ten seconds, and goes on even if the stub
                // never answers.
                for (int i = 0; i < 100 && !Answers(9180); i++)
                {
                    System.Threading.Thread.Sleep(100);
                }
            }
            if (!Answers(9121))
            {
                // ftp.py gets its port and the parent folder of the server's face folder.
                string folder = Path.GetDirectoryName(server.FaceFolder);
                ftp = Process.Start(new ProcessStartInfo(Python, Path.Combine(root, "stubs", "ftp.py") + " 9121 " + folder) { RedirectStandardOutput = true, RedirectStandardError = true });
                ftp.BeginOutputReadLine();   // its log, read so that it never fills the pipe
                ftp.BeginErrorReadLine();
                for (int i = 0; i < 100 && !Answers(9121); i++)
                {
                    System.Threading.Thread.Sleep(100);
                }
            }
            ConsolePlayer.Speed = 20;
            new GameObject("GameManager").AddComponent<HotUpdate>();
            // Setup is done once GameManager exists and holds at least one version entry, within
            // Until's default limit of 60.
            Assert.True(Until(() => GameManager.instance != null && GameManager.instance.versionInfo.Count > 0));
        }

        public static bool Answers(int port)
        {
            try
            {
                // A connect that completes means something is listening, and using closes the
                // client at once; a refused connect throws SocketException, which gives false.
                using (TcpClient c = new TcpClient("127.0.0.1", port))
                {
                    return true;
                }
            }
            catch (SocketException)
            {
                return false;
            }
        }

        public void Dispose()
        {
            server.Stop();
            if (web != null)
            {
                web.Kill();
            }
            if (ftp != null)
            {
                ftp.Kill();
            }
        }

        // One console command; fails the test when the player refuses it.
        public void Do(string command)
        {
            string answer = ConsolePlayer.Execute(command);
            // Commands starting with "show" pass whatever they answer; every other command must
            // answer starting with "ok".
            Assert.True(answer.StartsWith("ok") || command.StartsWith("show"), command + ": " + answer);
        }

        public bool Until(Func<bool> condition, float gameSeconds = 60)
        {
            return ConsolePlayer.RunUntil(condition, gameSeconds);
        }

        public static bool Active(string path)
        {
            GameObject go = ConsolePlayer.FindPath(path);
            // A missing object counts as inactive, so Active returns false instead of throwing for
            // paths not built yet.
            return go != null && go.activeInHierarchy;
        }

        public static string Text(string path)
        {
            // Unlike Active, this throws when the path is missing or has no UILabel.
            return ConsolePlayer.FindPath(path).GetComponent<UILabel>().text;
        }

        // Waits for the confirm window to show this message, then closes it with OK.
        public void Confirmed(string message)
        {
            // The failure text calls Text before Assert.True runs, so the confirm label must exist
            // even when the wait succeeds.
            Assert.True(Until(() => Active(Confirm + "Label") && Text(Confirm + "Label") == message), "no message " + message + " (" + Text(Confirm + "Label") + ")");
            Do("click " + Confirm + "OkButton");
        }

        public void LogIn(string account, string password)
        {
            // Logging out first lets a test log in from either panel.
            LogOut();
            Do("type " + Login + "inputStudentID " + account);
            Do("type " + Login + "inputPassword " + password);
            Do("click " + Login + "btnLogin");
            Assert.True(Until(() => Active(Main + "labelName")), "not logged in as " + account);
        }

        // the setting window's password change, and the message it answers with
        public void ChangePassword(string old, string new1, string new2, string message)
        {
            Do("click " + Main + "btnSetting");
            Do("click " + Main + "btnModifyPwd");
            Do("type " + Main + "inputOldPwd " + old);
            Do("type " + Main + "inputNewPwd1 " + new1);
            Do("type " + Main + "inputNewPwd2 " + new2);
            Do("click " + Main + "btnSavePwd");
            Confirmed(message);
        }

        public void LogOut()
        {
            // Does nothing when the main panel's logout button is inactive, as on the login panel.
            if (Active(Main + "btnLogout"))
            {
                Do("click " + Main + "btnLogout");
                Confirmed("确定退出？");
                Assert.True(Until(() => Active(Login + "btnLogin")));
            }
        }
    }
}
