// Stand-in for the cloud services (not any real service): the command line that starts it.
using System;
using System.Linq;
using System.Threading;

namespace Stubs.Cloud
{
    public static class Program
    {
        /// <summary>
        /// Cloud [PORT…]: serves on 127.0.0.1 at each port until stopped (default 5000 for
        /// CloudServiceBaseUrl and 8470 for the CDM events of CdmConfig.xml).
        /// </summary>
        public static int Main(string[] args)
        {
            var ports = args.Length == 0 ? new[] { 5000, 8470 } : args.Select(a => int.TryParse(a, out var p) ? p : -1).ToArray();
            if (ports.Any(p => p <= 0 || p > 65535))
            {
                Console.Error.WriteLine("usage: Cloud [PORT...]");
                return 2;
            }
            using (var cloud = CloudStandIn.Start(ports))
            {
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
