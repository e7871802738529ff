// Stand-in for the account service that the program signs users in with (OAuth 2 authorization
// code flow). It is not that service: it answers on 127.0.0.1 for the one account it is started
// with, approves every authorization request at once and signs nothing.
//
// Start: dotnet run --project stubs/SignIn -- [--port N] [--user ID] [--email E] [--given G] [--family F]
//        [--tenancies ID:TYPE:NAME,…]   (the account's organizations; default one personal one)
// It prints "listening <base address>" when ready; point the developer setting
// SignInServiceBaseUrl at that address.
//
// End points (under the base address):
//   GET  /.well-known/openid-configuration  the end point addresses
//   GET  /authorize   redirects to redirect_uri with a one-time code and the caller's state
//   POST /token       authorization_code or refresh_token grant; answers the tokens as JSON. A
//                     token is for one tenancy (claim tenant_id), at first the account's first;
//                     a refresh_token grant with tenant_id switches to that one (403 if the account
//                     has no such tenancy)
//   GET  /userinfo    the account, for a valid access token
//   GET  /tenancies   the account's tenancies, for a valid access token
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json;
using System.Web;

namespace SignIn
{
    static class Program
    {
        const int AccessTokenSeconds = 3600;

        static readonly ConcurrentDictionary<string, string> Codes = new ConcurrentDictionary<string, string>();
        static readonly ConcurrentDictionary<string, bool> AccessTokens = new ConcurrentDictionary<string, bool>();
        static readonly ConcurrentDictionary<string, bool> RefreshTokens = new ConcurrentDictionary<string, bool>();
        static Dictionary<string, string> _account;
        static List<Dictionary<string, string>> _tenancies;
        static string _baseUrl;

        static int Main(string[] args)
        {
            var options = ParseArgs(args);
            var port = options.TryGetValue("port", out var p) ? int.Parse(p) : FreePort();
            _account = new Dictionary<string, string>
            {
                ["sub"] = options.TryGetValue("user", out var user) ? user : "user-1",
                ["email"] = options.TryGetValue("email", out var email) ? email : "user1@example.com",
                ["given_name"] = options.TryGetValue("given", out var given) ? given : "Test",
                ["family_name"] = options.TryGetValue("family", out var family) ? family : "User"
            };
            _baseUrl = $"http://127.0.0.1:{port}";
            var tenancies = options.TryGetValue("tenancies", out var t) ? t : _account["sub"] + "-personal:personal:Personal";
            _tenancies = tenancies.Split(',').Select(entry => entry.Split(':', 3)).Select(parts => new Dictionary<string, string>
            {
                ["tenantId"] = parts[0],
                ["tenantType"] = parts.Length > 1 ? parts[1] : "personal",
                ["tenantName"] = parts.Length > 2 ? parts[2] : parts[0],
                ["fqTenantId"] = "urn:tenant:" + parts[0]
            }).ToList();

            var listener = new HttpListener();
            listener.Prefixes.Add(_baseUrl + "/");
            listener.Start();
            Console.WriteLine($"listening {_baseUrl}");
            Console.Out.Flush();

            while (listener.IsListening)
            {
                var context = listener.GetContext();
                try
                {
                    Handle(context);
                }
                catch (Exception ex)
                {
                    Answer(context, 500, new Dictionary<string, object> { ["error"] = "server_error", ["error_description"] = ex.Message });
                }
            }
            return 0;
        }

        static void Handle(HttpListenerContext context)
        {
            var request = context.Request;
            switch (request.Url.AbsolutePath)
            {
                case "/.well-known/openid-configuration":
                    Answer(context, 200, new Dictionary<string, object>
                    {
                        ["issuer"] = _baseUrl,
                        ["authorization_endpoint"] = _baseUrl + "/authorize",
                        ["token_endpoint"] = _baseUrl + "/token",
                        ["userinfo_endpoint"] = _baseUrl + "/userinfo",
                        ["tenancies_endpoint"] = _baseUrl + "/tenancies"
                    });
                    break;
                case "/authorize":
                    Authorize(context);
                    break;
                case "/token" when request.HttpMethod == "POST":
                    Token(context);
                    break;
                case "/userinfo":
                    UserInfo(context);
                    break;
                case "/tenancies":
                    if (ValidAccessToken(context) != null)
                    {
                        Answer(context, 200, new Dictionary<string, object> { ["tenancies"] = _tenancies });
                    }
                    break;
                default:
                    Answer(context, 404, new Dictionary<string, object> { ["error"] = "not_found" });
                    break;
            }
        }

        static void Authorize(HttpListenerContext context)
        {
            var query = context.Request.QueryString;
            var redirectUri = query["redirect_uri"];
            // A bad response_type or missing client_id gets a 400 here. OAuth 2 sends those errors
            // back to a valid redirect_uri instead, so a client's error redirect is never reached
            // with this stub.
            if (string.IsNullOrEmpty(redirectUri) || query["response_type"] != "code" || string.IsNullOrEmpty(query["client_id"]))
            {
                Answer(context, 400, new Dictionary<string, object> { ["error"] = "invalid_request" });
                return;
            }
            var code = Guid.NewGuid().ToString("N");
            Codes[code] = redirectUri;
            var location = new StringBuilder(redirectUri)
                .Append(redirectUri.Contains("?") ? "&" : "?")
                .Append("code=").Append(code);
            if (!string.IsNullOrEmpty(query["state"]))
            {
                location.Append("&state=").Append(Uri.EscapeDataString(query["state"]));
            }
            context.Response.StatusCode = 302;
            context.Response.RedirectLocation = location.ToString();
            context.Response.Close();
        }

        static void Token(HttpListenerContext context)
        {
            string body;
            using (var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
            {
                body = reader.ReadToEnd();
            }
            var form = HttpUtility.ParseQueryString(body);
            var grantType = form["grant_type"];
            var tenancy = _tenancies[0];
            if (grantType == "refresh_token" && form["tenant_id"] != null)
            {
                tenancy = _tenancies.FirstOrDefault(t => t["tenantId"] == form["tenant_id"]);
                if (tenancy == null)
                {
                    Answer(context, 403, new Dictionary<string, object> { ["error"] = "access_denied", ["error_description"] = "not a member of the tenancy" });
                    return;
                }
            }
            var valid = grantType == "authorization_code"
                ? form["code"] != null && Codes.TryRemove(form["code"], out var redirectUri) && redirectUri == form["redirect_uri"]
                : grantType == "refresh_token" && form["refresh_token"] != null && RefreshTokens.TryRemove(form["refresh_token"], out _);
            if (!valid)
            {
                Answer(context, 400, new Dictionary<string, object> { ["error"] = "invalid_grant" });
                return;
            }

            var accessToken = CreateToken(AccessTokenSeconds, tenancy);
            var refreshToken = Guid.NewGuid().ToString("N");
            AccessTokens[accessToken] = true;
            RefreshTokens[refreshToken] = true;
            Answer(context, 200, new Dictionary<string, object>
            {
                ["access_token"] = accessToken,
                ["refresh_token"] = refreshToken,
                ["id_token"] = CreateToken(AccessTokenSeconds, tenancy),
                ["token_type"] = "Bearer",
                ["expires_in"] = AccessTokenSeconds
            });
        }

        static void UserInfo(HttpListenerContext context)
        {
            if (ValidAccessToken(context) != null)
            {
                Answer(context, 200, _account.ToDictionary(kv => kv.Key, kv => (object)kv.Value));
            }
        }

        /// <summary>
        /// The request's bearer token; null (and 401 answered) when it is not one this service gave.
        /// </summary>
        static string ValidAccessToken(HttpListenerContext context)
        {
            var authorization = context.Request.Headers["Authorization"] ?? string.Empty;
            var token = authorization.StartsWith("Bearer ") ? authorization.Substring(7) : null;
            // Only membership is checked. The exp claim is never read, so a token stays valid
            // while the process runs, where an OAuth 2 service refuses it after expires_in
            // seconds.
            if (token == null || !AccessTokens.ContainsKey(token))
            {
                Answer(context, 401, new Dictionary<string, object> { ["error"] = "invalid_token" });
                return null;
            }
            return token;
        }

        /// <summary>
        /// A token in JWT form that carries the account's claims; it is not signed.
        /// </summary>
        static string CreateToken(int seconds, Dictionary<string, string> tenancy)
        {
            var claims = _account.ToDictionary(kv => kv.Key, kv => (object)kv.Value);
            claims["tenant_id"] = tenancy["tenantId"];
            claims["iss"] = _baseUrl;
            claims["jti"] = Guid.NewGuid().ToString("N");
            claims["exp"] = DateTimeOffset.UtcNow.AddSeconds(seconds).ToUnixTimeSeconds();
            return Base64Url(JsonSerializer.Serialize(new Dictionary<string, string> { ["alg"] = "none", ["typ"] = "JWT" }))
                + "." + Base64Url(JsonSerializer.Serialize(claims)) + ".";
        }

        static string Base64Url(string text)
        {
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(text)).TrimEnd('=').Replace('+', '-').Replace('/', '_');
        }

        static void Answer(HttpListenerContext context, int status, Dictionary<string, object> json)
        {
            var bytes = Encoding.UTF8.GetBytes(JsonSerializer.Serialize(json));
            context.Response.StatusCode = status;
            context.Response.ContentType = "application/json";
            context.Response.ContentLength64 = bytes.Length;
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }

        static Dictionary<string, string> ParseArgs(string[] args)
        {
            var options = new Dictionary<string, string>();
            for (var i = 0; i + 1 < args.Length; i += 2)
            {
                options[args[i].TrimStart('-')] = args[i + 1];
            }
            return options;
        }

        static int FreePort()
        {
            var socket = new TcpListener(IPAddress.Loopback, 0);
            socket.Start();
            var port = ((IPEndPoint)socket.LocalEndpoint).Port;
            socket.Stop();
            return port;
        }
    }
}
