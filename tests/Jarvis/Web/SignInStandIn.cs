using System;
using System.Diagnostics;
using System.IO;

namespace Tests.Jarvis.Web
{
    /// <summary>
    /// Test helper: runs the sign-in stand-in (stubs/SignIn) for one account.
    /// </summary>
    public sealed class SignInStandIn : IDisposable
    {
        public const string UserId = "user-7";
        public const string PersonalTenant = "t-seven";
        public const string OrgTenant = "t-acme";

        readonly Process _process;

        /// <summary>
        /// The default account has two tenancies in ID:TYPE:NAME form: personal "t-seven" named
        /// Seven and smb "t-acme" named Acme.
        /// </summary>
        public SignInStandIn() : this(PersonalTenant + ":personal:Seven," + OrgTenant + ":smb:Acme")
        {
        }

        /// <summary>The stand-in for the account with these tenancies (ID:TYPE:NAME,…).</summary>
        internal SignInStandIn(string tenancies)
        {
            _process = Process.Start(new ProcessStartInfo("dotnet")
            {
                ArgumentList = { Path.Combine(AppContext.BaseDirectory, "SignIn.dll"), "--user", UserId, "--email", "seven@example.com", "--tenancies", tenancies },
                RedirectStandardOutput = true,
                UseShellExecute = false
            });
            var line = _process.StandardOutput.ReadLine();
            if (line == null || !line.StartsWith("listening "))
            {
                throw new InvalidOperationException("The sign-in stand-in did not start: " + line);
            }
            // Everything after the "listening " prefix is the url that the tests point sign-in at.
            BaseUrl = line.Substring("listening ".Length);
        }

        public string BaseUrl { get; }

        public void Dispose()
        {
            // Kill comes before Dispose, because disposing the Process object alone leaves the
            // child running.
            _process.Kill();
            _process.Dispose();
        }
    }
}
