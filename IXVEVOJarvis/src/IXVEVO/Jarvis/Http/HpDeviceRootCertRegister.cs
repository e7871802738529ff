using System;
using System.Collections.Generic;
using System.Security.Cryptography.X509Certificates;

namespace IXVEVO.Jarvis.Http
{
    /// <summary>
    /// The root certificates of HP printers, registered at start (base64 DER), for the trust
    /// evaluation of printer connections.
    /// </summary>
    public class HpDeviceRootCertRegister
    {
        public static HpDeviceRootCertRegister Singleton { get; } = new HpDeviceRootCertRegister();

        readonly List<X509Certificate2> _certs = new List<X509Certificate2>();

        public IReadOnlyList<X509Certificate2> Certificates
        {
            get { lock (_certs) { return _certs.ToArray(); } }
        }

        public void ClearCerts()
        {
            lock (_certs)
            {
                _certs.Clear();
            }
        }

        public void AddCerts(string[] base64Certs)
        {
            lock (_certs)
            {
                foreach (var cert in base64Certs)
                {
                    _certs.Add(X509CertificateLoader.LoadCertificate(Convert.FromBase64String(cert)));
                }
            }
        }
    }
}
