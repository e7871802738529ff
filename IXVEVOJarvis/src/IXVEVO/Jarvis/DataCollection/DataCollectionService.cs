/*
 * Asks the data valve for a rule per data category and applies those rules to CDM, LEDM and
 * printer trees. The three filter methods all go through FilterTrees, which gets the rules from
 * GetRules and hands each allowed tree to TreeFilter; IsDataAllowed reads the same rules for
 * telemetry. GetRules answers unexpired rules from _rules, a cache keyed by metadata, printer and
 * category, and asks the valve for the rest in one POST. Printer registration and printer filters
 * go to the same valve address, which BaseUrl builds. Every request here uses a 30-second timeout.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using IXVEVO.Jarvis.DataCollection.platforms.shared.DataCollectionService.DataValve;
using IXVEVO.Jarvis.DevSettings;
using IXVEVO.Jarvis.Http;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using static IXVEVO.Jarvis.DataCollection.DataCollectionService.ControlledData;

namespace IXVEVO.Jarvis.DataCollection
{
    /// <summary>
    /// Client of the data valve, the cloud service that says which data may leave the program and
    /// which parts of it: for each data category (a CDM tree's GUN, an LEDM resource's address, a
    /// telemetry event's category) it answers a rule {"dataCategory", "allowed", "reason",
    /// "fields"}. A tree that is allowed keeps only the fields that the rule lists (paths of
    /// names joined by "/"; without "fields" the whole tree); one that is not gives a
    /// ValveFilterError. Answers are kept for the configuration's FilterCacheExpiration seconds or
    /// until InvalidateCache. Telemetry published as CdmEvent passes the valve and goes to the
    /// data ingress (DataCollectionService.Ingress.cs).
    /// The services' address is the configuration's, else the developer setting
    /// CloudServiceBaseUrl.
    /// </summary>
    public partial class DataCollectionService
    {
        /// <summary>
        /// Seconds (two hours), used when no configuration gives FilterCacheExpiration.
        /// </summary>
        const int DefaultFilterCacheExpiration = 7200;
        static readonly TimeSpan RequestTimeout = TimeSpan.FromSeconds(30);

        readonly object _cacheLock = new object();
        /// <summary>
        /// Keys join the compact metadata JSON, the printer JSON and the category with "|", so the
        /// same category under other metadata or another printer is a separate entry. Expired
        /// entries stay until they are overwritten or cleared.
        /// </summary>
        readonly Dictionary<string, (JObject Rule, DateTime Expires)> _rules = new Dictionary<string, (JObject, DateTime)>();

        /// <summary>
        /// Private, so instances come only from inside the class, as Shared.
        /// </summary>
        DataCollectionService()
        {
            StartIngress();
        }

        public static DataCollectionService Shared { get; } = new DataCollectionService();

        public IDataCollectionServiceConfigurationProvider ConfigurationProvider { get; set; }

        /// <summary>
        /// Read anew on each use, so a change by the provider affects the next call. Null when no
        /// provider is set.
        /// </summary>
        Configuration CurrentConfiguration => ConfigurationProvider?.DataCollectionServiceConfiguration;

        /// <summary>
        /// Forgets the valve's answers, so the next question asks it again.
        /// </summary>
        public void InvalidateCache()
        {
            lock (_cacheLock)
            {
                _rules.Clear();
            }
        }

        public async Task<DataAllowedResult> IsDataAllowed(string dataCategory, ValveControllerMetaData metadata)
        {
            try
            {
                var rule = (await GetRules(new[] { dataCategory }, metadata, null))[dataCategory];
                // Only a literal true counts as allowed, so a missing or null "allowed" gives
                // Success(false). Errors from GetRules, FilterNotFound included, come back as a
                // Failure instead of throwing.
                return new DataAllowedResult.Success((bool?)rule["allowed"] == true);
            }
            catch (Exception ex)
            {
                return new DataAllowedResult.Failure(ex);
            }
        }

        public async Task FilterCDMTrees(CDMObject[] cdmObjects, ValveControllerMetaData metadata, Action<ResultType<CDMObject>[]> callback)
        {
            // TreeGun is the data category, and the trees are parsed as JSON.
            var results = await FilterTrees(cdmObjects, o => o.TreeGun, o => o.Tree, false, metadata, null,
                (o, tree) => new CDMObject { TreeGun = o.TreeGun, Tree = tree });
            callback?.Invoke(results);
        }

        public async Task FilterLEDMTrees(LEDMObject[] ledmObjects, ValveControllerMetaData metadata, Action<ResultType<LEDMObject>[]> callback)
        {
            // ResourceUri is the data category, and the trees are parsed as XML.
            var results = await FilterTrees(ledmObjects, o => o.ResourceUri, o => o.Tree, true, metadata, null,
                (o, tree) => new LEDMObject { ResourceUri = o.ResourceUri, Tree = tree });
            callback?.Invoke(results);
        }

        /// <summary>
        /// Filters a printer's answer to one request; the request's address is the data category
        /// and the valve is told which printer answered.
        /// </summary>
        public async Task FilterPrinterTree(PrinterRequest request, PrinterResponse response, PrinterInfo printerInfo,
            ValveControllerMetaData metadata, Action<ResultType<FilteredObject>[]> callback)
        {
            // Treated as XML when the content type contains "xml" in any case, or when the text
            // starts with "<" after leading whitespace; otherwise it is JSON.
            bool isXml = response.ContentType?.IndexOf("xml", StringComparison.OrdinalIgnoreCase) >= 0
                || response.Tree?.TrimStart().StartsWith("<") == true;
            // The printer info goes into both the request body and the cache key, so rules are
            // kept per printer as well.
            var results = await FilterTrees(new[] { request }, r => r.Href, r => response.Tree, isXml, metadata, JObject.FromObject(printerInfo),
                (r, tree) => new FilteredObject { ResourceId = r.Href, Tree = tree });
            callback?.Invoke(results);
        }

        /// <summary>
        /// The filters the valve made for a registered printer, as the JSON text it answered.
        /// </summary>
        public async Task GetPrinterFilters(string uuid, Action<ResultType<object>> callback)
        {
            ResultType<object> result;
            try
            {
                var valve = ValveService();
                // clientId is added as a query parameter only when it is set. The uuid is escaped
                // so it stays one path segment, and a null uuid becomes empty.
                var query = valve.clientId == null ? string.Empty : "?clientId=" + Uri.EscapeDataString(valve.clientId);
                using (var http = new HPHttpProvider { Timeout = RequestTimeout })
                using (var response = await http.GetAsync(BaseUrl(valve) + "/datavalve/v1/printers/" + Uri.EscapeDataString(uuid ?? string.Empty) + "/filters" + query))
                {
                    // A non-success status becomes a ServiceError carrying the uuid where a data
                    // category would go. The body is passed on as raw text, not parsed.
                    result = response.IsSuccessStatusCode
                        ? new ResultType<object>.Success(await response.Content.ReadAsStringAsync())
                        : new ResultType<object>.Failure(ServiceError(response, uuid));
                }
            }
            catch (Exception ex)
            {
                result = new ResultType<object>.Failure(ex);
            }
            callback?.Invoke(result);
        }

        /// <summary>
        /// Registers a printer with the valve; the success value is the valve's answer (null when
        /// it answered nothing).
        /// </summary>
        public async Task RegisterPrinter(Printer printer, Action<ResultType<object>> callback)
        {
            ResultType<object> result;
            try
            {
                var valve = ValveService();
                var body = new JObject
                {
                    ["clientId"] = valve.clientId,
                    ["uuid"] = printer.Uuid,
                    ["countryRegion"] = printer.CountryRegion,
                    ["productNumber"] = printer.ProductNumber,
                    ["firmwareVersion"] = printer.FirmwareVersion
                };
                using (var http = new HPHttpProvider { Timeout = RequestTimeout })
                using (var content = JsonContent(http, body))
                using (var response = await http.PostAsync(BaseUrl(valve) + "/datavalve/v1/printers", content))
                {
                    if (response.IsSuccessStatusCode)
                    {
                        var answer = await response.Content.ReadAsStringAsync();
                        // An empty body gives Success(null), not an empty string.
                        result = new ResultType<object>.Success(string.IsNullOrEmpty(answer) ? null : answer);
                    }
                    else
                    {
                        result = new ResultType<object>.Failure(ServiceError(response, printer.Uuid));
                    }
                }
            }
            catch (Exception ex)
            {
                result = new ResultType<object>.Failure(ex);
            }
            callback?.Invoke(result);
        }

        #region Valve rules

        /// <summary>
        /// Asks once for each distinct category, then maps the objects to results in input order.
        /// When the rules cannot be had, every object gets the same error, with exceptions other
        /// than ValveFilterError wrapped as ServiceError. For each object, a refusal gives
        /// NotAllowed with the valve's reason, a parse error gives InvalidTree, and otherwise
        /// create builds the result from the filtered text.
        /// </summary>
        async Task<ResultType<TOut>[]> FilterTrees<TIn, TOut>(TIn[] objects, Func<TIn, string> category, Func<TIn, string> tree, bool isXml,
            ValveControllerMetaData metadata, JObject printer, Func<TIn, string, TOut> create)
        {
            Dictionary<string, JObject> rules;
            try
            {
                rules = await GetRules(objects.Select(category).Distinct().ToArray(), metadata, printer);
            }
            catch (Exception ex)
            {
                var error = ex as ValveFilterError ?? new ValveFilterError(ValveFilterErrorType.ServiceError, ex.Message, null, ex);
                return objects.Select(o => (ResultType<TOut>)new ResultType<TOut>.Failure(error)).ToArray();
            }

            return objects.Select(o =>
            {
                // Indexing cannot miss here, since GetRules throws unless it returns a rule for
                // every category asked for.
                var rule = rules[category(o)];
                if ((bool?)rule["allowed"] != true)
                {
                    return new ResultType<TOut>.Failure(new ValveFilterError(ValveFilterErrorType.NotAllowed,
                        (string)rule["reason"] ?? "not allowed", category(o)));
                }
                try
                {
                    // Without a "fields" array the list is null and TreeFilter keeps the whole
                    // tree. Fields ["a/b"] on {"a":{"b":1,"c":2},"d":3} give {"a":{"b":1}}.
                    var fields = (rule["fields"] as JArray)?.Select(f => (string)f).ToList();
                    var filtered = isXml ? TreeFilter.FilterXml(tree(o), fields) : TreeFilter.FilterJson(tree(o), fields);
                    return (ResultType<TOut>)new ResultType<TOut>.Success(create(o, filtered));
                }
                catch (Exception ex) when (ex is JsonException || ex is System.Xml.XmlException || ex is ArgumentNullException)
                {
                    return new ResultType<TOut>.Failure(new ValveFilterError(ValveFilterErrorType.InvalidTree, ex.Message, category(o), ex));
                }
            }).ToArray();
        }

        /// <summary>
        /// The valve's rule for each category, from the cache or, for those not kept, from one
        /// request: POST /datavalve/v1/controlleddata/rules {"clientId", "valveControllerMetadata",
        /// "printer", "dataCategories"} answered by {"rules": [rule, …]}. A category the valve
        /// does not answer for gives FilterNotFound.
        /// </summary>
        async Task<Dictionary<string, JObject>> GetRules(string[] categories, ValveControllerMetaData metadata, JObject printer)
        {
            // Null metadata counts as an empty object, both in the request body and in the cache
            // key.
            var metadataJson = metadata?.ToJObject() ?? new JObject();
            string Key(string category) => metadataJson.ToString(Formatting.None) + "|" + printer?.ToString(Formatting.None) + "|" + category;

            var rules = new Dictionary<string, JObject>();
            lock (_cacheLock)
            {
                foreach (var category in categories)
                {
                    // Only unexpired entries count. An expired rule is asked for again and
                    // overwritten.
                    if (_rules.TryGetValue(Key(category), out var kept) && kept.Expires > DateTime.UtcNow)
                    {
                        rules[category] = kept.Rule;
                    }
                }
            }
            var missing = categories.Where(c => !rules.ContainsKey(c)).ToArray();
            // Every category was in the cache, so no request is made.
            if (missing.Length == 0)
            {
                return rules;
            }

            var valve = ValveService();
            var body = new JObject
            {
                ["clientId"] = valve.clientId,
                ["valveControllerMetadata"] = metadataJson,
                ["dataCategories"] = new JArray(missing)
            };
            if (printer != null)
            {
                body["printer"] = printer;
            }
            JArray answered;
            using (var http = new HPHttpProvider { Timeout = RequestTimeout })
            using (var content = JsonContent(http, body))
            using (var response = await http.PostAsync(BaseUrl(valve) + "/datavalve/v1/controlleddata/rules", content))
            {
                if (!response.IsSuccessStatusCode)
                {
                    // A refused request throws a ServiceError naming the missing categories joined
                    // by commas. FilterTrees and IsDataAllowed turn it into failures.
                    throw ServiceError(response, string.Join(",", missing));
                }
                // A body without a "rules" array counts as no rules, which ends in FilterNotFound
                // below.
                answered = JObject.Parse(await response.Content.ReadAsStringAsync())["rules"] as JArray ?? new JArray();
            }

            // Taken once, after the answer, so every rule from this request shares the same
            // expiry: 7200 seconds when there is no configuration.
            var expires = DateTime.UtcNow.AddSeconds(CurrentConfiguration?.FilterCacheExpiration ?? DefaultFilterCacheExpiration);
            lock (_cacheLock)
            {
                foreach (var rule in answered.OfType<JObject>())
                {
                    var category = (string)rule["dataCategory"];
                    // Rules for categories that were not asked for are ignored. If the valve
                    // repeats a category, the last rule wins.
                    if (category != null && missing.Contains(category))
                    {
                        rules[category] = rule;
                        _rules[Key(category)] = (rule, expires);
                    }
                }
            }
            // Throws on the first category still unanswered. Rules cached from this answer stay
            // cached.
            foreach (var category in missing.Where(c => !rules.ContainsKey(c)))
            {
                throw new ValveFilterError(ValveFilterErrorType.FilterNotFound, "the data valve has no rule for " + category, category);
            }
            return rules;
        }

        #endregion

        #region Cloud services

        Configuration.ServiceConfiguration ValveService()
        {
            // Without a configured valve, a Prod-stack service configuration is built here with
            // its other two arguments null.
            return CurrentConfiguration?.dataValve ?? new Configuration.ServiceConfiguration(Configuration.Stack.Prod, null, null);
        }

        static string BaseUrl(Configuration.ServiceConfiguration service)
        {
            var baseUrl = service.baseUrl;
            // An empty base address falls back to the developer setting CloudServiceBaseUrl.
            if (string.IsNullOrEmpty(baseUrl))
            {
                baseUrl = DeveloperSettings.Default?.GetCustomString(DeveloperSettings.CloudServiceBaseUrlKey);
            }
            if (string.IsNullOrEmpty(baseUrl))
            {
                throw new ValveFilterError(ValveFilterErrorType.ServiceError,
                    "no address of the cloud services (developer setting " + DeveloperSettings.CloudServiceBaseUrlKey + ")");
            }
            // Trailing slashes are removed so that appending a path starting with "/" gives a
            // single slash.
            return baseUrl.TrimEnd('/');
        }

        static IHttpContent JsonContent(IHttpProvider http, JToken body)
        {
            // Compact JSON text with a JSON content type. Every caller here disposes the returned
            // content.
            var content = http.CreateContent(body.ToString(Formatting.None));
            content.ContentTypeHeader = "application/json";
            return content;
        }

        static ValveFilterError ServiceError(IHttpResponseMessage response, string dataCategory)
        {
            // The message carries the numeric status and the reason phrase. The dataCategory
            // argument holds a uuid or a comma-joined list of categories, depending on the caller.
            return new ValveFilterError(ValveFilterErrorType.ServiceError, $"the service answered {response.StatusCode} {response.ReasonPhrase}", dataCategory);
        }

        #endregion
    }
}
