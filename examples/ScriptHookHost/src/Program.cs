using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Threading;
using System.Windows.Forms;

namespace ScriptHookHost
{
    /// <summary>
    /// ScriptHookHost.exe &lt;scripts folder&gt; [seconds]: runs the folder's scripts at 60 frames a
    /// second until the seconds pass, "quit" is read, or forever. Each line read from the input
    /// is a key (a System.Windows.Forms.Keys name): "B" presses and releases it, "+B" holds it
    /// down, "-B" lets it go.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length < 1)
            {
                Console.Error.WriteLine("usage: ScriptHookHost.exe <scripts folder> [seconds]");
                return 1;
            }
            double seconds = args.Length > 1 ? double.Parse(args[1], System.Globalization.CultureInfo.InvariantCulture) : double.PositiveInfinity;

            var host = new ScriptHost(args[0]);
            Console.WriteLine($"scripts: {host.Scripts.Count}");

            var lines = new ConcurrentQueue<string>();
            new Thread(() =>
            {
                string line;
                while ((line = Console.ReadLine()) != null)
                    lines.Enqueue(line.Trim());
            }) { IsBackground = true }.Start();

            var watch = Stopwatch.StartNew();
            while (watch.Elapsed.TotalSeconds < seconds)
            {
                while (lines.TryDequeue(out var line))
                {
                    if (line == "quit")
                        seconds = 0;
                    else if (!Key(host, line))
                        Console.Error.WriteLine($"unknown key '{line}'");
                }
                host.Frame();
                Thread.Sleep(16);
            }
            host.Abort();
            return 0;
        }

        private static bool Key(ScriptHost host, string line)
        {
            var name = line.TrimStart('+', '-');
            if (name.Length == 0 || !Enum.TryParse(name, true, out Keys key))
                return false;
            if (!line.StartsWith("-"))
                host.KeyDown(key);
            if (!line.StartsWith("+"))
                host.KeyUp(key);
            return true;
        }
    }
}
