// Stand-in printer and scanner (not a real device): the command line that starts it.
using System;
using System.Linq;
using System.Threading;

namespace Stubs.Printer
{
    public static class Program
    {
        /// <summary>
        /// Printer PORT [MORE PORTS…] [--adf-sheets N] [--no-discovery] [--pin PIN | --admin-password P]
        /// [--name NAME]: serves on 127.0.0.1 at each port until stopped, and answers discovery probes
        /// unless --no-discovery is given; with a PIN or admin password, its settings writes want it;
        /// with a name, under a host name, serial number and loopback address of its own.
        /// </summary>
        public static int Main(string[] args)
        {
            var ports = args.TakeWhile(a => !a.StartsWith("--")).Select(a => int.TryParse(a, out var p) ? p : -1).ToArray();
            if (ports.Length == 0 || ports.Any(p => p <= 0 || p > 65535))
            {
                Console.Error.WriteLine("usage: Printer PORT [MORE PORTS...] [--adf-sheets N] [--no-discovery] [--pin PIN | --admin-password P] [--name NAME]");
                return 2;
            }
            int sheets = Array.IndexOf(args, "--adf-sheets") is int i && i >= 0 && i + 1 < args.Length && int.TryParse(args[i + 1], out var n) ? n : 0;
            string Option(string name) => Array.IndexOf(args, name) is int o && o >= 0 && o + 1 < args.Length ? args[o + 1] : null;
            using (var device = PrinterStandIn.Start(ports, !args.Contains("--no-discovery"), Option("--pin"), Option("--admin-password"), Option("--name")))
            {
                device.AdfSheets = sheets;
                Console.WriteLine("Stand-in printer listening on " + string.Join(", ", ports.Select(p => "http://" + device.IpAddress + ":" + p)));
                var stop = new ManualResetEventSlim();
                Console.CancelKeyPress += (s, e) => { e.Cancel = true; stop.Set(); };
                AppDomain.CurrentDomain.ProcessExit += (s, e) => stop.Set();
                stop.Wait();
            }
            return 0;
        }
    }
}
