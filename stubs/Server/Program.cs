// Stand-in for the game's server: a plain in-memory program that answers the calls of ServiceClient.
// It is NOT the real server. This file: the command line.
using System;
using System.Globalization;
using System.Threading;

namespace TelreVo.Server
{
    public static class Program
    {
        /// <summary>
        /// Server &lt;port&gt; [--min-version N] [--max-version N] [--maintenance START END] [--maintenance-message TEXT]
        /// START and END are ISO 8601 times (UTC when no offset is given). Runs until Ctrl+C.
        /// </summary>
        public static int Main(string[] args)
        {
            int port;
            if (args.Length < 1 || !int.TryParse(args[0], out port))
            {
                Console.Error.WriteLine("usage: Server <port> [--min-version N] [--max-version N] " +
                                        "[--maintenance START END] [--maintenance-message TEXT]");
                return 1;
            }
            var server = new GameServer(port);
            for (int i = 1; i < args.Length; i++)
            {
                switch (args[i])
                {
                    case "--min-version":
                        server.MinClientVersion = int.Parse(args[++i]);
                        break;
                    case "--max-version":
                        server.MaxClientVersion = int.Parse(args[++i]);
                        break;
                    case "--maintenance":
                        server.MaintenanceStart = Time(args[++i]);
                        server.MaintenanceEnd = Time(args[++i]);
                        break;
                    case "--maintenance-message":
                        server.MaintenanceMessage = args[++i];
                        break;
                    default:
                        Console.Error.WriteLine("unknown option " + args[i]);
                        return 1;
                }
            }

            var stop = new ManualResetEventSlim();
            Console.CancelKeyPress += (sender, e) =>
            {
                e.Cancel = true;
                stop.Set();
            };
            server.Start();
            Console.WriteLine("[Server] listening on " + server.BaseUrl + "/ (a stand-in, not the game's server)");
            stop.Wait();
            server.Stop();
            return 0;
        }

        private static DateTime Time(string text)
        {
            return DateTime.Parse(text, CultureInfo.InvariantCulture,
                DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal);
        }
    }
}
