// Stand-in for the cloud services (not any real service): the command line that starts it.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace Stubs.Cloud
{
    public static class Program
    {
        /// <summary>
        /// Cloud [PORT…] [--installs ACTION,…] [--users ACTION,…]: serves on 127.0.0.1 at each port
        /// until stopped (default 5000 for CloudServiceBaseUrl and 8470 for the CDM events of
        /// CdmConfig.xml). --installs and --users name the actions that each new online set-up
        /// session of that kind gives, in order (StartWebFrame:PAGE shows the stand-in's page PAGE).
        /// </summary>
        public static int Main(string[] args)
        {
            var actions = new Dictionary<string, List<string>>();
            var portArgs = new List<string>();
            for (int i = 0; i < args.Length; i++)
            {
                if ((args[i] == "--installs" || args[i] == "--users") && i + 1 < args.Length)
                    actions[args[i].Substring(2)] = args[++i].Split(',', StringSplitOptions.RemoveEmptyEntries).ToList();
                else
                    portArgs.Add(args[i]);
            }
            var ports = portArgs.Count == 0 ? new[] { 5000, 8470 } : portArgs.Select(a => int.TryParse(a, out var p) ? p : -1).ToArray();
            if (ports.Any(p => p <= 0 || p > 65535))
            {
                Console.Error.WriteLine("usage: Cloud [PORT...] [--installs ACTION,...] [--users ACTION,...]");
                return 2;
            }
            using (var cloud = CloudStandIn.Start(ports))
            {
                foreach (var kind in actions)
                    cloud.OwsActions[kind.Key] = kind.Value;
                Console.WriteLine("Stand-in cloud listening on " + string.Join(", ", ports.Select(p => "http://127.0.0.1:" + p)));
                var stop = new ManualResetEventSlim();
                Console.CancelKeyPress += (s, e) => { e.Cancel = true; stop.Set(); };
                AppDomain.CurrentDomain.ProcessExit += (s, e) => stop.Set();
                stop.Wait();
            }
            return 0;
        }
    }
}
