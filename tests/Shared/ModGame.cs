using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using EventsIO;
using WebSocketIO.Data;
using WebSocketSharp;
using WebSocketSharp.Server;
using Xunit;

namespace SharedTests
{
    /// <summary>
    /// What the suites share whose mod runs as the game runs it: examples/DoorstopHost starts the mod's loader in a made-up
    /// game folder, the game stand-in builds the scenes, and a websocket-sharp server on 127.0.0.1 does the client's part on the mod's room.
    /// </summary>
    public abstract class ModGame
    {
        protected static readonly string Bin = AppDomain.CurrentDomain.BaseDirectory;
        private readonly string exe, config, room, loader, scenes;
        private readonly string[] gameFiles, modFiles, variables;
        private readonly int timeout;

        /// <param name="exe">The game's exe.exe beside exe_Data/Managed, which takes gameFiles; mods/ takes modFiles and the data.</param>
        /// <param name="config">The client's answer to the config request on the room's path.</param>
        /// <param name="loader">What the host starts, with its arguments, in the scenes given.</param>
        /// <param name="variables">The session's, the player's and the players' count variables for a session of two.</param>
        protected ModGame(string exe, string[] gameFiles, string[] modFiles, string config, string room, string loader, string scenes, string[] variables, int timeout = 120000)
        {
            this.exe = exe;
            this.gameFiles = gameFiles;
            this.modFiles = modFiles;
            this.config = config;
            this.room = room;
            this.loader = loader;
            this.scenes = scenes;
            this.variables = variables;
            this.timeout = timeout;
        }

        /// <summary>The client's part: answers the config request, then sends its event lines.</summary>
        private sealed class ClientRoom : WebSocketBehavior
        {
            private readonly string config;
            private readonly string[] events;

            public ClientRoom(string config, string[] events)
            {
                this.config = config;
                this.events = events;
            }

            protected override void OnMessage(MessageEventArgs e)
            {
                if (!e.Data.Contains("\"config\""))
                    return;
                Send(new WebSocketMessage("config", config).ToString());
                foreach (var id in events)
                {
                    var generator = new EventsGenerator();
                    generator.SetEventID(id);
                    generator.SetUsername("viewer_" + id);
                    generator.SetLang("en");
                    Send(new WebSocketMessage("event", generator.Generate()).ToString());
                }
            }
        }

        protected static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        /// <summary>A room server on a free port sending these events; its port.</summary>
        protected WebSocketServer Serve(string[] events, out int port)
        {
            port = FreePort();
            var server = new WebSocketServer($"ws://127.0.0.1:{port}") { ReuseAddress = true };
            server.AddWebSocketService(room, () => new ClientRoom(config, events));
            server.Start();
            return server;
        }

        /// <summary>exe.exe, exe_Data/Managed (engine, game and its libraries), mods/ (the loader, the mod and its data) reading events on port.</summary>
        protected string MakeGame(string name, int port, string commands = null, string langs = null)
        {
            var game = Path.Combine(Bin, "scratch", name + "_" + Guid.NewGuid().ToString("N"));
            var managed = Path.Combine(game, exe + "_Data", "Managed");
            var mods = Path.Combine(game, "mods");
            Directory.CreateDirectory(managed);
            Directory.CreateDirectory(mods);
            File.WriteAllBytes(Path.Combine(game, exe + ".exe"), new byte[0]);
            foreach (var f in gameFiles) File.Copy(Path.Combine(Bin, f + ".dll"), Path.Combine(managed, f + ".dll"));
            foreach (var f in modFiles) File.Copy(Path.Combine(Bin, f + ".dll"), Path.Combine(mods, f + ".dll"));
            foreach (var f in Directory.GetFiles(Bin, "*.data")) File.Copy(f, Path.Combine(mods, Path.GetFileName(f)));
            if (commands != null) File.WriteAllText(Path.Combine(mods, "commands.data"), commands);
            if (langs != null) File.WriteAllText(Path.Combine(mods, "langs.data"), langs);
            File.WriteAllText(Path.Combine(mods, "ChaosWebSocketConfig.txt"), port.ToString());
            return game;
        }

        /// <summary>The host in the game folder for these frames; with a session, as this player of two.</summary>
        protected Process Start(string game, int frames, string session = null, int player = 1, string scenes = null)
        {
            // The host runs alone beside the game: the engine and the game's code must come from the game.
            var host = Path.Combine(game, "..", Path.GetFileName(game) + "_host", "DoorstopHost.exe");
            Directory.CreateDirectory(Path.GetDirectoryName(host));
            File.Copy(Path.Combine(Bin, "DoorstopHost.exe"), host, true);
            var start = new ProcessStartInfo("mono", $"\"{host}\" {loader} --game \"StandInGame.Build, Assembly-CSharp\" --scenes {scenes ?? this.scenes} --frames {frames}")
            {
                WorkingDirectory = game,
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true
            };
            if (session != null)
            {
                start.EnvironmentVariables[variables[0]] = session;
                start.EnvironmentVariables[variables[1]] = player.ToString();
                start.EnvironmentVariables[variables[2]] = "2";
            }
            return Process.Start(start);
        }

        /// <summary>Waits for the run's end; gives the game's output and the mod's log.</summary>
        protected (string output, string log) Finish(Process process, string game)
        {
            var errors = process.StandardError.ReadToEndAsync();
            var output = process.StandardOutput.ReadToEnd();
            Assert.True(process.WaitForExit(timeout));
            return (output + errors.Result, File.ReadAllText(Path.Combine(game, "mods", "latest_log.txt")));
        }

        /// <summary>One player's run with the client's server sending these events.</summary>
        protected (string output, string log) Run(string name, int frames, string[] events, string commands = null, string langs = null, string scenes = null)
        {
            var server = Serve(events, out int port);
            try
            {
                var game = MakeGame(name, port, commands, langs);
                return Finish(Start(game, frames, scenes: scenes), game);
            }
            finally
            {
                server.Stop();
            }
        }

        protected static int Index(string text, string line, int from = 0)
        {
            int i = text.IndexOf(line, from, StringComparison.Ordinal);
            Assert.True(i >= 0, $"missing '{line}' after {from} in:\n{text}");
            return i;
        }
    }
}
