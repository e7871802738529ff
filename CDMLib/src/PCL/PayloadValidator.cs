/*
 * Validates JSON objects against schemas loaded once from disk into a static id-to-schema map. The
 * static constructor scans the schemas folder, keeps each schema that passes meta-validation,
 * registers it with the Manatee registry and installs DownloadSchema as the resolver for
 * referenced schemas. Validate(json) takes the schema id from the object itself and hands off to
 * Validate(json, id), which looks the schema up and logs each failure detail. Both Validate
 * overloads lock on the type, so concurrent validations run one at a time over the shared map and
 * the library's global options.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using Manatee.Json;
using Manatee.Json.Schema;
using Manatee.Json.Serialization;

namespace CDMLib.PCL {
    public class PayloadValidator : IDisposable {
        private static readonly LogHelper Log = new LogHelper(typeof(PayloadValidator).Name);
        /// <summary>
        /// Paths found by the latest folder scan; null until a scan gets that far, and read only by
        /// Dispose.
        /// </summary>
        private static string[] SchemaFiles;
        /// <summary>
        /// Schemas keyed by their "id" property; a later file with the same id replaces the earlier
        /// entry. DownloadSchema also serves referenced schemas from here.
        /// </summary>
        private static Dictionary<string, JsonSchema> IdToSchema = new Dictionary<string, JsonSchema>();
        /// <summary>
        /// True only when the static constructor's scan finished; being readonly, nothing else can
        /// set it, so after a failed scan each FindSchema call scans the folder again.
        /// </summary>
        private static readonly bool Initialized = false;
        /// <summary>
        /// Field initializers run before the static constructor body, so this delegate is already
        /// set when InitSchemaFiles hands it to the library.
        /// </summary>
        private static readonly Func<string, string> _downloadDelegate = DownloadSchema;
        /// <summary>
        /// Exceptions are swallowed so type initialization itself cannot fail; a failed load only
        /// leaves Initialized false.
        /// </summary>
        static PayloadValidator() {
            lock (typeof(PayloadValidator)) {
                if (Initialized == false) {
                    try {
                        Initialized = InitSchemaFiles();
                    }
                    catch (Exception) {
                        if (Debugger.IsAttached) {
                            Debugger.Break();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Requires a "version" key and uses the object's own "id" value as the schema id; a
        /// missing key, or any exception, is logged and yields false.
        /// </summary>
        public bool Validate(CdmJsonObj json) {
            lock (typeof(PayloadValidator)) {
                using (Log.DebugMethod()) {
                    try {
                        if (!json.ContainsKey("version")) {
                            Log.Error("Missing object version");
                            return false;
                        }
                        if (json.ContainsKey("id")) {
                            var id = json["id"];
                            return Validate(json, id.String);
                        }
                        Log.Error($"Validation error object: {json} has no 'id'");
                    }
                    catch (Exception e) {
                        Log.Error(e);
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Looks up the schema registered under id and validates json against it, returning true
        /// only on success. On failure it logs the object, the top-level message and each nested
        /// result; a missing reference or any other exception is logged and reported as false.
        /// </summary>
        public bool Validate(CdmJsonObj json, string id) {
            lock (typeof(PayloadValidator)) {
                using (Log.DebugMethod("schema id=" + id)) {
                    var schema = FindSchema(id);
                    if (schema != null) {
                        try {
                            // Results come in the Basic output format set during loading, so the
                            // details are read from NestedResults below.
                            SchemaValidationResults results = schema.Validate(json);
                            if (results.IsValid) {
                                Log.Debug("Validation success!");
                                return true;
                            }
                            Log.Error($"Validation error object: {json}");
                            if (results.ErrorMessage != null) {
                                Log.Error(
                                    $"Validation error: {results.ErrorMessage} see: {results.Keyword}, {results.RelativeLocation}");
                            }
                            foreach (var nr in results.NestedResults) {
                                Log.Error(
                                    $"Validation error detail: {nr.ErrorMessage} see: {nr.Keyword}, {nr.RelativeLocation}");
                            }
                            return false;
                        }
                        catch (SchemaReferenceNotFoundException snfe) {
                            Log.Error(snfe);
                            if (Debugger.IsAttached) {
                                Debugger.Break();
                            }
                            return false;
                        }
                        catch (Exception e) {
                            Log.Error(e);
                            return false;
                        }
                        finally {
                            // Cleared after every attempt, whatever its outcome.
                            JsonOptions.Log = null;
                        }
                    }
                    // Reached only when FindSchema returned null.
                    Log.Error($"Schema for {id} cannot be found!");
                }
                return false;
            }
        }



        /// <summary>
        /// Makes sure schemas are loaded, then returns the one stored under id, or logs and returns
        /// null.
        /// </summary>
        private static JsonSchema FindSchema(string id) {
            if (InitSchemaFiles() && IdToSchema.ContainsKey(id)) {
                return IdToSchema[id];
            }
            Log.Error("ERROR: Cannot find schema file " + id);
            return null;
        }

        /// <summary>
        /// Returns at once if the static load succeeded. Otherwise it configures the library and
        /// loads each file under the schemas folder, recursively, whose name ends in "schema.json";
        /// any exception ends the scan and returns false, keeping whatever was registered before
        /// it.
        /// </summary>
        private static bool InitSchemaFiles() {
            using (Log.DebugMethod()) {
                if (Initialized) {
                    return true;
                }
                // These options are global to the library, so they are set before any schema is
                // deserialized or resolved.
                JsonSchemaOptions.OutputFormat = SchemaValidationOutputFormat.Basic;
                JsonSchemaOptions.Download = _downloadDelegate;

                try {
                    SchemaFiles = Directory.GetFiles(OsSpecificGlobal.Instance.GetSchemasFolder(), "*schema.json",
                        SearchOption.AllDirectories);
                    foreach (string file in SchemaFiles) {
                        JsonSerializer serializer = new JsonSerializer();

                        JsonValue json = JsonValue.Parse(File.ReadAllText(file));
                        // Reads "id" before deserializing; a file without it is logged and
                        // skipped.
                        if (!json.Object.ContainsKey("id")) {
                            Log.Error($"Schema file: {file} has no id");
                            continue;
                        }
                        string id = json.Object["id"].String;
                        JsonSchema schema = serializer.Deserialize<JsonSchema>(json);
                        // Meta-validation: only schemas that are themselves well-formed get
                        // registered.
                        MetaSchemaValidationResults firstValidate = schema.ValidateSchema();
                        if (firstValidate.IsValid) {
                            Log.Debug($"Registered schema: {id} from: {file}");
                            // Stored in the local map for lookup by id and in the library registry
                            // so references between schemas can resolve.
                            IdToSchema[id] = schema;
                            JsonSchemaRegistry.Register(schema);
                        }
                        else {
                            Log.Error($"Schema: {id} from: {file} is not valid");
                            foreach (var error in firstValidate.OtherErrors) {
                                Log.Error(error);
                            }
                        }
                    }
                    return true;
                }
                catch (Exception e) {
                    Log.Error(e.Message);
                    return false;
                }
            }
        }

        /// <summary>
        /// Resolver the library calls for schema references. For http(s) it treats the part before
        /// "?" as a schema id and returns that schema serialized to JSON text, so
        /// "&lt;id&gt;?&lt;query&gt;" resolves to key "&lt;id&gt;"; a path without "?", or an
        /// unknown key, is logged and gives null. "file" URIs are read from disk, "manatee" URIs
        /// give null, and any other scheme throws.
        /// </summary>
        private static string DownloadSchema(string path) {
            Uri uri = new Uri(path);

            switch (uri.Scheme) {
                case "http":
                case "https":
                    try {
                        Log.Warn(
                            "Missing schema " + path + ", " +
                            Path.GetFileName(uri.LocalPath));
                        int index = path.IndexOf("?");
                        if (index != -1) {
                            string key = path.Substring(0, index);
                            Log.Debug("Resolved to: " + key);
                            if (IdToSchema.ContainsKey(key)) {
                                return IdToSchema[key].ToJson(new JsonSerializer()).ToString();
                            }
                        }
                        Log.Error("Cannot resolve " + path);
                        // Thrown only to reach the catch below, which logs it and returns null.
                        throw new Exception("Cannot resolve " + path);
                    }
                    catch (Exception e) {
                        Log.Error(e);
                        return null;
                    }
                case "file":
                    Log.Trace("Reading " + path + ", " + Path.GetFileName(uri.LocalPath));
                    // AbsolutePath keeps percent escapes, so they are decoded before reading;
                    // "%20" becomes a space.
                    return File.ReadAllText(Uri.UnescapeDataString(uri.AbsolutePath));
                case "manatee":
                    // We aren't going to do anything here, but we also don't want to throw an exception
                    return null;
            }
            throw new Exception("URI scheme '" + uri.Scheme +
                                "' is not supported.  Only HTTP(S) and local file system URIs are allowed.");
        }

        /// <summary>
        /// Only logs the discovered files and loaded ids; the static map stays in place for later
        /// instances.
        /// </summary>
        public void Dispose() {
            Log.Debug("--- Found schemas -------");
            if (SchemaFiles != null) {
                foreach (string schemaFile in SchemaFiles) {
                    Log.Debug(schemaFile);
                }
            }
            Log.Debug("--------------------------");
            
            Log.Debug("--- Loaded schemas -------");
            foreach (var k in IdToSchema) {
                Log.Debug(k.Key);
            }
            Log.Debug("--------------------------");
        }
    }
}
