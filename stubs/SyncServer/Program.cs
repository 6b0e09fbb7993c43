// Console start of the synchronization server replacement (see SyncServer.cs).
// Usage: SyncServer.exe [--url http://127.0.0.1:5080/] [--scheme bearer|ntlm] --user name:password [--user ...]
using System;
using System.Collections.Generic;
using System.Threading;

namespace SyncServer
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            var url = "http://127.0.0.1:5080/";
            var scheme = "bearer";
            var users = new Dictionary<string, string>();
            for (var i = 0; i + 1 < args.Length; i += 2)
            {
                switch (args[i])
                {
                    case "--url": url = args[i + 1]; break;
                    case "--scheme": scheme = args[i + 1]; break;
                    case "--user":
                        var parts = args[i + 1].Split(new[] {':'}, 2);
                        users[parts[0]] = parts.Length > 1 ? parts[1] : "";
                        break;
                    default:
                        Console.Error.WriteLine("Unknown option " + args[i]);
                        return 1;
                }
            }

            using (var server = new SyncServer(url, scheme, users))
            {
                server.Start();
                Console.WriteLine("Synchronization server ({0}) listening on {1}; Ctrl+C stops it.", scheme, server.Url);
                var stop = new ManualResetEvent(false);
                Console.CancelKeyPress += (s, e) => { e.Cancel = true; stop.Set(); };
                stop.WaitOne();
            }
            return 0;
        }
    }
}
