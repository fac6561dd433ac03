// A plain stand-in for the real game server: the program. Usage: GameServer [port [faceFolder]]; without a port,
// the port of setting "server" in the game's settings.txt (copied beside the program). State from seed.json beside
// the program. faceFolder: where the FTP stand-in puts the face images (default Server.FaceFolder).
using System;
using System.IO;
using System.Threading;

namespace GameServer
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : settingPort();
            Server server = new Server(Path.Combine(AppContext.BaseDirectory, "seed.json"));
            if (args.Length > 1)
            {
                server.FaceFolder = args[1];
            }
            server.Start(port);
            Console.WriteLine("game server listening on 127.0.0.1:" + server.Port);
            Thread.Sleep(Timeout.Infinite);
        }

        static int settingPort()
        {
            foreach (string line in File.ReadAllLines(Path.Combine(AppContext.BaseDirectory, "settings.txt")))
            {
                string s = line.Trim();
                if (s.StartsWith("server="))
                {
                    return int.Parse(s.Substring(s.LastIndexOf(':') + 1));
                }
            }
            return 9100;
        }
    }
}
