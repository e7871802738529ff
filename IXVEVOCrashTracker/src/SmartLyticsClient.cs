/*
 * HTTP client for the crash service: Start assigns a per-instance session GUID and posts the
 * session, PostCrashAsync posts crashes tagged with that GUID, and UploadLog sends a log file as
 * multipart form data. The session and crash posts each build a new HttpClient with a bearer JWT
 * from FreshToken. Every call reports failure as false and writes any exception message to the
 * console instead of throwing.
 */
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using System.Text;
using Newtonsoft.Json;
using IXVEVO.CrashTracker.Models;
using Azure.Data.AppConfiguration;
using System.IO;

namespace IXVEVO.CrashTracker
{
    public class SmartLyticsClient
    {
        private string appId;
        private string _sessionId;
        private string baseUrl = "https://crash-service.example";
        private string token = "";
        private bool tokenFromConfig = false;

        public SmartConfig AppConfig { get; set; }
        public bool IsLocal { get; set; } = false;
        /// <summary>
        /// IsLocal is checked at read time, so toggling it redirects later requests to localhost
        /// port 7285 without changing baseUrl.
        /// </summary>
        public string BaseUrl
        {
            get
            {
                return IsLocal ? "https://localhost:7285" : baseUrl;
            }
        }

        /// <summary>
        /// The first token is signed immediately with appId as the HMAC key, so requests can be
        /// made before any configuration is loaded.
        /// </summary>
        public SmartLyticsClient(string az_config_conn_str)
        {            
            appId = "00000000-0000-0000-0000-000000000000";
            token = JwtGenerator.GenerateJwtToken(appId);
        }
        
        private void Initialize(string connStr)
        {
            try
            {
                var configClient = new ConfigurationClient(connStr);

                var response = configClient.GetConfigurationSetting("smartconfig");

                string appjson = response.Value.Value;

                // Unknown JSON members and null values are ignored, so the setting may carry extra
                // fields, and nulls leave SmartConfig properties at their defaults.
                AppConfig = JsonConvert.DeserializeObject<SmartConfig>(appjson, new JsonSerializerSettings
                {
                    NullValueHandling = NullValueHandling.Ignore,
                    MissingMemberHandling = MissingMemberHandling.Ignore
                });
                
                // baseUrl is replaced before the token is built, so if signing with
                // AppConfig.AppId throws, the new endpoint stays while tokenFromConfig remains
                // false and later tokens keep using appId.
                if (!IsLocal)
                {
                    baseUrl = AppConfig.BaseUrl;
                }
                token = JwtGenerator.GenerateJwtToken(AppConfig.AppId);
                tokenFromConfig = true;
            }
            catch (Exception ex)
            {

                Console.WriteLine(ex.Message);
            }
        }

        public async Task<bool> Start(Session session)
        {
            // The GUID is created once per client and reused by later Start calls, so repeated
            // session posts share one Id.
            if (String.IsNullOrEmpty(_sessionId))
            {
                _sessionId = Guid.NewGuid().ToString();
            }
            session.Id = _sessionId;
            return await PostSession(session);
        }

        public async Task<bool> PostCrashAsync(CrashDTO crash)
        {
            try
            {
                // SessionId is null if Start has not yet run on this client.
                crash.SessionId = _sessionId;

                using var httpClient = new HttpClient();
                var url = $"{BaseUrl}/api/crashes";
                httpClient.BaseAddress = new Uri(url);
                httpClient.DefaultRequestHeaders.Accept.Clear();
                httpClient.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                // The token is signed anew for each request so its lifetime never runs out.
                httpClient.DefaultRequestHeaders.Add("Authorization", "Bearer " + FreshToken());
                using var content = new StringContent(JsonConvert.SerializeObject(crash), Encoding.UTF8, "application/json");

                // Returns true only for a 2xx status; other responses and thrown exceptions both
                // yield false.
                var result = await httpClient.PostAsync(url, content);
                if (result.IsSuccessStatusCode)
                {
                    return true;
                }
                return false;
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                return false;
            }
        }

        private string FreshToken()
        {
            // tokenFromConfig, set only by a successful Initialize, decides whether
            // AppConfig.AppId or appId keys the signature; the result also overwrites the token
            // field.
            token = tokenFromConfig
                ? JwtGenerator.GenerateJwtToken(AppConfig.AppId)
                : JwtGenerator.GenerateJwtToken(appId);
            return token;
        }

        /// <summary>
        /// Same request shape as PostCrashAsync, but it posts the Session, computed pk included, to
        /// /api/sessions; only Start calls it.
        /// </summary>
        private async Task<bool> PostSession(Session session)
        {
            try
            {
                using var httpClient = new HttpClient();
                var url = $"{BaseUrl}/api/sessions";
                httpClient.BaseAddress = new Uri(url);
                httpClient.DefaultRequestHeaders.Accept.Clear();
                httpClient.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                httpClient.DefaultRequestHeaders.Add("Authorization", "Bearer " + FreshToken());
                using var content = new StringContent(JsonConvert.SerializeObject(session), Encoding.UTF8, "application/json");

                var result = await httpClient.PostAsync(url, content);
                if (result.IsSuccessStatusCode)
                {
                    return true;
                }
                return false;
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                return false;
            }
        }

        public async Task<bool> UploadLog(string fileRoute)
        {
            try
            {                
                var url = $"{BaseUrl}/api/logs";
                var name = Path.GetFileName(fileRoute);

                // Unlike the two JSON posts, this request carries no Authorization header.
                using var client = new HttpClient();
                client.DefaultRequestHeaders.Accept.Clear();
                client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));

                using var requestContent = new MultipartFormDataContent();
                // A missing or unreadable file throws and ends as false through the catch; an
                // empty file returns false without sending any request.
                using var fileStream = System.IO.File.OpenRead(fileRoute);
                if (fileStream.Length <= 0)
                {
                    return false;
                }
                var content = new StreamContent(fileStream);
                
                // The part is named "file" and keeps only the file name from the path, so
                // "logs/oobe.txt" is sent as "oobe.txt".
                requestContent.Add(content, "file", name);
                
                var result = await client.PostAsync(url, requestContent);
                if (result.IsSuccessStatusCode)
                {
                    return true;
                }
                return false;
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                return false;
            }
        }
    }
}
