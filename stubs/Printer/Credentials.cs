// Stand-in for a printer's protection of its settings (not a real device): started with a PIN or an
// admin password, the device refuses the settings writes of set-up (network, security, firmware)
// with 401 and a Basic challenge whose realm names what it wants ("PIN" or "admin password"),
// until a request carries it as the admin user's password. After several wrong tries it locks out
// for a while: 403 with Retry-After, whatever the request carries.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Stubs.Printer
{
    internal sealed class Credentials
    {
        private const int TriesBeforeLockOut = 3;
        private static readonly TimeSpan LockOutTime = TimeSpan.FromMinutes(1);
        private static readonly string[] ProtectedPaths = { "/IoMgmt/Adapters", "/FirmwareUpdate", "/cdm/firmwareUpdate", "/cdm/security" };

        private readonly string _secret;
        private readonly string _realm;
        private int _wrongTries;
        private DateTime _lockedUntil;

        public Credentials(string pin, string adminPassword)
        {
            _secret = pin ?? adminPassword;
            _realm = pin != null ? "PIN" : "admin password";
        }

        /// <summary>Answers the request, and true, when it is a protected write without the right credentials.</summary>
        public bool Refuse(Request req)
        {
            if (_secret == null || req.Method == "GET" || !ProtectedPaths.Any(p => req.Path.StartsWith(p, StringComparison.OrdinalIgnoreCase)))
            {
                return false;
            }
            lock (this)
            {
                var now = DateTime.UtcNow;
                if (now >= _lockedUntil)
                {
                    if (req.Authorization == "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes("admin:" + _secret)))
                    {
                        _wrongTries = 0;
                        return false;
                    }
                    if (req.Authorization != null && ++_wrongTries >= TriesBeforeLockOut)
                    {
                        _wrongTries = 0;
                        _lockedUntil = now + LockOutTime;
                    }
                }
                if (now < _lockedUntil)
                {
                    req.Send(403, headers: new Dictionary<string, string> { ["Retry-After"] = ((int)Math.Ceiling((_lockedUntil - now).TotalSeconds)).ToString() });
                }
                else
                {
                    req.Send(401, headers: new Dictionary<string, string> { ["WWW-Authenticate"] = "Basic realm=\"" + _realm + "\"" });
                }
                return true;
            }
        }
    }
}
