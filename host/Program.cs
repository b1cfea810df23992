// The start: stands in for the engine's player (settings, scene builders, paced player loop, text console).
using System;
using System.IO;
using UnityEngine;

namespace Host
{
    public static class Program
    {
        /// <summary>The game server to use (--server URL); null for the built-in one.</summary>
        public static string ServerUrl;
        const int ServerPort = 18480;

        public static int Main(string[] args)
        {
            for (int i = 0; i < args.Length; i++)
            {
                if (args[i] == "--server" && i + 1 < args.Length) ServerUrl = args[++i];
                else if (args[i] == "--data" && i + 1 < args.Length) Application.dataFolder = Path.GetFullPath(args[++i]);
                else { Console.Error.WriteLine("usage: host [--server URL] [--data DIR]"); return 2; }
            }
            GameServer.LobbyServer server = null;
            if (ServerUrl == null)
            {
                // The built-in server keeps one port, so the history accounts (kept per server URL) stay valid between runs.
                var match = new GameServer.MatchServer();
                server = new GameServer.LobbyServer(ServerPort, match.Port, match.UdpPort) { StateFile = Path.Combine(Application.persistentDataPath, "server.json") };
                match.CheckAuthKey = key => server.FindByGameAuthKey(key) != null;
                match.GameOver = server.KeepRecords;
                server.FlowerSent = match.Flower;
                match.Start();
                server.Start();
                ServerUrl = server.URL;
            }
            PlayerLoop.Paced = true;
            SceneBuilders.RegisterAll();
            var console = new GameConsole(Console.Out);
            console.Execute("scene Loading");
            string line;
            while (!Application.quitRequested && (line = Console.ReadLine()) != null && console.Execute(line)) { }
            PlayerPrefs.Save();
            if (server != null) server.Stop();
            return 0;
        }
    }
}
