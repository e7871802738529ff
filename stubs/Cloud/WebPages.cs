// Stand-in for the cloud's web pages that the program opens in its web views or the browser (not
// any real site): the account, notification, privacy, shortcuts, print-on-the-go, help, Instant Ink
// and sign-in landing pages. Each is a plain page that names itself and the values it was opened with.
using System;
using System.Linq;
using System.Net;
using System.Text;

namespace Stubs.Cloud
{
    internal sealed class WebPages : Service
    {
        private static readonly string[] Folders = { "/web/", "/cec/page", "/iris", "/jss", "/authz/landing", "/helpcenter/redirect", "/hpc3/deleteaccount" };

        public WebPages(CloudStandIn cloud) : base(cloud)
        {
        }

        public override bool Handle(Request req)
        {
            if (req.Method != "GET" || !Folders.Any(f => req.Path.StartsWith(f, StringComparison.OrdinalIgnoreCase)))
            {
                return false;
            }
            var title = WebUtility.HtmlEncode(req.Path.Trim('/'));
            var html = new StringBuilder("<!DOCTYPE html><html><head><title>").Append(title).Append("</title></head><body><h1>").Append(title).Append("</h1><dl>");
            foreach (var key in req.Query.AllKeys.Where(k => k != null))
            {
                html.Append("<dt>").Append(WebUtility.HtmlEncode(key)).Append("</dt><dd>").Append(WebUtility.HtmlEncode(req.Query[key])).Append("</dd>");
            }
            req.SendText(200, html.Append("</dl></body></html>").ToString(), "text/html; charset=utf-8");
            return true;
        }
    }
}
