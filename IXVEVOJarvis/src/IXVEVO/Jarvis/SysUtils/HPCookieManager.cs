using System;
using System.Collections.Generic;
using System.Linq;
using Foundation;
using IXVEVO.Jarvis.Logger;

namespace IXVEVO.Jarvis.SysUtils
{
    /// <summary>
    /// A cookie of the app's web content.
    /// </summary>
    public class HpCookie
    {
        public string Name { get; set; }

        public string Value { get; set; }

        public string Domain { get; set; }

        public string Path { get; set; }

        /// <summary>
        /// When the cookie expires; null for a cookie that lasts the session.
        /// </summary>
        public DateTimeOffset? Expiry { get; set; }

        public override string ToString()
        {
            return $"{Name}={Value}; domain={Domain}; path={Path}";
        }
    }

    public interface IHPCookieManager
    {
        List<HpCookie> GetCookies(string uri);

        bool UpdateCookie(string uri, HpCookie cookie);
    }

    /// <summary>
    /// The app's cookies, kept in the shared cookie storage from which the web views take theirs.
    /// </summary>
    public class HPCookieManager : IHPCookieManager
    {
        private readonly ILogHelper _logger;

        public HPCookieManager(ILogHelper logger)
        {
            _logger = logger;
        }

        /// <summary>
        /// The cookies that are sent to the address and have not expired: those whose domain is its
        /// host or a domain above it and whose path starts its path.
        /// </summary>
        public List<HpCookie> GetCookies(string uri)
        {
            var url = NSUrl.FromString(uri);
            if (url == null)
            {
                _logger?.LogError($"GetCookies: {uri} is not an absolute address");
                return new List<HpCookie>();
            }
            var now = DateTime.UtcNow;
            return NSHttpCookieStorage.SharedStorage.CookiesForUrl(url)
                .Where(c => c.ExpiresDate == null || (DateTime)c.ExpiresDate > now)
                .Select(c => new HpCookie
                {
                    Name = c.Name,
                    Value = c.Value,
                    Domain = c.Domain,
                    Path = c.Path,
                    Expiry = c.ExpiresDate == null ? (DateTimeOffset?)null : new DateTimeOffset((DateTime)c.ExpiresDate)
                })
                .ToList();
        }

        /// <summary>
        /// Stores the cookie for the address in place of the one of the same name, domain and
        /// path; a cookie that names no domain or path takes the address's host and "/". False
        /// when the address is not absolute or the cookie has no name.
        /// </summary>
        public bool UpdateCookie(string uri, HpCookie cookie)
        {
            var url = NSUrl.FromString(uri);
            if (url == null || string.IsNullOrEmpty(cookie?.Name))
            {
                _logger?.LogError($"UpdateCookie: no cookie for {uri}");
                return false;
            }
            var keys = new List<NSObject> { NSHttpCookie.KeyName, NSHttpCookie.KeyValue, NSHttpCookie.KeyDomain, NSHttpCookie.KeyPath };
            var values = new List<NSObject>
            {
                new NSString(cookie.Name),
                new NSString(cookie.Value ?? string.Empty),
                new NSString(string.IsNullOrEmpty(cookie.Domain) ? url.Host : cookie.Domain),
                new NSString(string.IsNullOrEmpty(cookie.Path) ? "/" : cookie.Path)
            };
            if (cookie.Expiry != null)
            {
                keys.Add(NSHttpCookie.KeyExpires);
                values.Add((NSDate)cookie.Expiry.Value.UtcDateTime);
            }
            NSHttpCookieStorage.SharedStorage.SetCookie(new NSHttpCookie(NSDictionary.FromObjectsAndKeys(values.ToArray(), keys.ToArray())));
            return true;
        }
    }
}
