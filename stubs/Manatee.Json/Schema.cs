// Stand-in for Manatee.Json's JSON Schema support (no registry serves it here): schemas read from
// JSON, checked against the keyword rules, and used to validate values. Keywords: $ref (local
// pointers, the registry, or JsonSchemaOptions.Download), type, enum, const, properties, required,
// additionalProperties, items, minItems, maxItems, minimum, maximum, minLength, maxLength, pattern,
// allOf, anyOf, oneOf and not; others, such as format, are annotations.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Manatee.Json.Serialization;

namespace Manatee.Json.Schema
{
    public enum SchemaValidationOutputFormat { Flag, Basic, Detailed, Verbose }

    public static class JsonSchemaOptions
    {
        public static SchemaValidationOutputFormat OutputFormat { get; set; } = SchemaValidationOutputFormat.Flag;

        /// <summary>Gives the text of the schema at a URI that is not registered.</summary>
        public static Func<string, string> Download { get; set; }
    }

    public static class JsonSchemaRegistry
    {
        private static readonly Dictionary<string, JsonSchema> Schemas = new Dictionary<string, JsonSchema>();

        public static void Register(JsonSchema schema)
        {
            if (string.IsNullOrEmpty(schema?.Id))
                return;
            lock (Schemas)
                Schemas[schema.Id.TrimEnd('#')] = schema;
        }

        internal static JsonSchema Get(string uri)
        {
            lock (Schemas)
            {
                if (Schemas.TryGetValue(uri.TrimEnd('#'), out var schema))
                    return schema;
            }
            // Download is null unless set, so here a URI that is not registered gives null and the
            // reference then fails to resolve; Manatee.Json instead falls back to a built-in
            // download of the URI.
            var text = JsonSchemaOptions.Download?.Invoke(uri);
            if (text == null)
                return null;
            var downloaded = new JsonSchema();
            downloaded.FromJson(JsonValue.Parse(text), null);
            if (string.IsNullOrEmpty(downloaded.Id))
                downloaded.Id = uri;
            Register(downloaded);
            return downloaded;
        }
    }

    public class SchemaReferenceNotFoundException : Exception
    {
        public SchemaReferenceNotFoundException(string reference)
            : base($"Cannot resolve schema reference '{reference}'.") { }
    }

    public class SchemaValidationResults
    {
        public bool IsValid { get; internal set; }
        public string ErrorMessage { get; internal set; }
        public string Keyword { get; internal set; }
        public string RelativeLocation { get; internal set; }
        public string InstanceLocation { get; internal set; }
        public List<SchemaValidationResults> NestedResults { get; } = new List<SchemaValidationResults>();
    }

    public class MetaSchemaValidationResults
    {
        public bool IsValid => OtherErrors.Count == 0;
        public List<string> OtherErrors { get; } = new List<string>();
    }

    public class JsonSchema : IJsonSerializable
    {
        private static readonly string[] TypeNames = { "null", "boolean", "object", "array", "number", "integer", "string" };

        private JsonValue _json = new JsonObject();

        public string Id { get; internal set; }

        public void FromJson(JsonValue json, JsonSerializer serializer)
        {
            _json = json;
            if (json.Type == JsonValueType.Object)
            {
                var o = json.Object;
                if (o.TryGetValue("$id", out var id) || o.TryGetValue("id", out id))
                    Id = id.Type == JsonValueType.String ? id.String : null;
            }
        }

        public JsonValue ToJson(JsonSerializer serializer) => _json;

        public SchemaValidationResults Validate(JsonValue json)
        {
            var errors = new List<SchemaValidationResults>();
            Check(_json, json ?? JsonValue.Null, "#", "#", errors);
            var results = new SchemaValidationResults { IsValid = errors.Count == 0, RelativeLocation = "#", InstanceLocation = "#" };
            if (errors.Count == 1 && JsonSchemaOptions.OutputFormat != SchemaValidationOutputFormat.Flag)
            {
                results.ErrorMessage = errors[0].ErrorMessage;
                results.Keyword = errors[0].Keyword;
                results.RelativeLocation = errors[0].RelativeLocation;
                results.InstanceLocation = errors[0].InstanceLocation;
            }
            else if (JsonSchemaOptions.OutputFormat != SchemaValidationOutputFormat.Flag)
                results.NestedResults.AddRange(errors);
            JsonOptions.Log?.Verbose($"Validation against {Id ?? "schema"}: {(results.IsValid ? "valid" : errors.Count + " error(s)")}");
            return results;
        }

        public MetaSchemaValidationResults ValidateSchema()
        {
            var results = new MetaSchemaValidationResults();
            CheckSchema(_json, "#", results.OtherErrors);
            return results;
        }

        private void Check(JsonValue schema, JsonValue value, string location, string instance, List<SchemaValidationResults> errors)
        {
            void Fail(string keyword, string message) => errors.Add(new SchemaValidationResults
            {
                IsValid = false, Keyword = keyword, ErrorMessage = message,
                RelativeLocation = location + "/" + keyword, InstanceLocation = instance
            });

            if (schema.Type == JsonValueType.Boolean)
            {
                if (!schema.Boolean)
                    Fail("false", "All values fail against the false schema");
                return;
            }
            var s = schema.Object;
            if (s.TryGetValue("$ref", out var reference))
                Check(ResolveReference(reference.String), value, location + "/$ref", instance, errors);

            if (s.TryGetValue("type", out var type))
            {
                var names = type.Type == JsonValueType.Array ? type.Array.Select(t => t.String) : new[] { type.String };
                if (!names.Any(n => IsOfType(value, n)))
                    Fail("type", $"Value should be of type {string.Join(" or ", names)} but is {value.Type}");
            }
            if (s.TryGetValue("enum", out var options) && !options.Array.Contains(value))
                Fail("enum", "Value is not one of " + options);
            if (s.TryGetValue("const", out var constant) && !constant.Equals(value))
                Fail("const", "Value should be " + constant);

            switch (value.Type)
            {
                case JsonValueType.Object:
                    var o = value.Object;
                    if (s.TryGetValue("required", out var required))
                        foreach (var name in required.Array.Select(r => r.String).Where(r => !o.ContainsKey(r)))
                            Fail("required", $"Required property '{name}' is missing");
                    JsonObject properties = s.TryGetValue("properties", out var p) ? p.Object : new JsonObject();
                    foreach (var kv in o)
                    {
                        if (properties.TryGetValue(kv.Key, out var propertySchema))
                            Check(propertySchema, kv.Value, location + "/properties/" + kv.Key, instance + "/" + kv.Key, errors);
                        else if (s.TryGetValue("additionalProperties", out var additional))
                        {
                            if (additional.Type == JsonValueType.Boolean && !additional.Boolean)
                                Fail("additionalProperties", $"Property '{kv.Key}' is not allowed");
                            else if (additional.Type == JsonValueType.Object)
                                Check(additional, kv.Value, location + "/additionalProperties", instance + "/" + kv.Key, errors);
                        }
                    }
                    break;
                case JsonValueType.Array:
                    var a = value.Array;
                    if (s.TryGetValue("items", out var items))
                        for (var i = 0; i < a.Count; i++)
                        {
                            if (items.Type == JsonValueType.Array)
                            {
                                if (i < items.Array.Count)
                                    Check(items.Array[i], a[i], location + "/items/" + i, instance + "/" + i, errors);
                            }
                            else
                                Check(items, a[i], location + "/items", instance + "/" + i, errors);
                        }
                    if (s.TryGetValue("minItems", out var minItems) && a.Count < minItems.Number)
                        Fail("minItems", $"Array should have at least {minItems} items");
                    if (s.TryGetValue("maxItems", out var maxItems) && a.Count > maxItems.Number)
                        Fail("maxItems", $"Array should have at most {maxItems} items");
                    break;
                case JsonValueType.Number:
                    if (s.TryGetValue("minimum", out var minimum) && value.Number < minimum.Number)
                        Fail("minimum", $"Value should be at least {minimum}");
                    if (s.TryGetValue("maximum", out var maximum) && value.Number > maximum.Number)
                        Fail("maximum", $"Value should be at most {maximum}");
                    break;
                case JsonValueType.String:
                    var text = value.String;
                    if (s.TryGetValue("minLength", out var minLength) && text.Length < minLength.Number)
                        Fail("minLength", $"Value should be at least {minLength} characters");
                    if (s.TryGetValue("maxLength", out var maxLength) && text.Length > maxLength.Number)
                        Fail("maxLength", $"Value should be at most {maxLength} characters");
                    if (s.TryGetValue("pattern", out var pattern) && !Regex.IsMatch(text, pattern.String))
                        Fail("pattern", $"Value should match {pattern.String}");
                    break;
            }

            if (s.TryGetValue("allOf", out var allOf))
                for (var i = 0; i < allOf.Array.Count; i++)
                    Check(allOf.Array[i], value, location + "/allOf/" + i, instance, errors);
            int Passing(JsonValue list) => list.Array.Count(sub =>
            {
                var subErrors = new List<SchemaValidationResults>();
                Check(sub, value, location, instance, subErrors);
                return subErrors.Count == 0;
            });
            if (s.TryGetValue("anyOf", out var anyOf) && Passing(anyOf) == 0)
                Fail("anyOf", "Value should match at least one of the subschemas");
            if (s.TryGetValue("oneOf", out var oneOf) && Passing(oneOf) != 1)
                Fail("oneOf", "Value should match exactly one of the subschemas");
            if (s.TryGetValue("not", out var not) && Passing(new JsonArray { not }) == 1)
                Fail("not", "Value should not match the subschema");
        }

        /// <summary>A pointer into this schema ("#/definitions/x"), or a URI with an optional pointer.</summary>
        private JsonValue ResolveReference(string reference)
        {
            var hash = reference.IndexOf('#');
            var address = hash < 0 ? reference : reference.Substring(0, hash);
            var pointer = hash < 0 ? "" : reference.Substring(hash + 1);
            var document = _json;
            if (address.Length > 0)
            {
                var uri = Id != null && Uri.TryCreate(new Uri(Id), address, out var absolute) ? absolute.ToString() : address;
                document = JsonSchemaRegistry.Get(uri)?._json ?? throw new SchemaReferenceNotFoundException(reference);
            }
            foreach (var part in pointer.Split('/').Where(x => x.Length > 0).Select(x => Uri.UnescapeDataString(x).Replace("~1", "/").Replace("~0", "~")))
            {
                if (document.Type == JsonValueType.Object && document.Object.TryGetValue(part, out var next))
                    document = next;
                else if (document.Type == JsonValueType.Array && int.TryParse(part, out var index) && index < document.Array.Count)
                    document = document.Array[index];
                else
                    throw new SchemaReferenceNotFoundException(reference);
            }
            return document;
        }

        private static bool IsOfType(JsonValue value, string name)
        {
            switch (name)
            {
                case "integer": return value.Type == JsonValueType.Number && Math.Floor(value.Number) == value.Number;
                case "null": return value.Type == JsonValueType.Null;
                default: return string.Equals(value.Type.ToString(), name, StringComparison.OrdinalIgnoreCase);
            }
        }

        private static void CheckSchema(JsonValue schema, string location, List<string> errors)
        {
            if (schema.Type == JsonValueType.Boolean)
                return;
            if (schema.Type != JsonValueType.Object)
            {
                errors.Add($"{location}: a schema must be an object or a boolean");
                return;
            }
            foreach (var kv in schema.Object)
            {
                var at = location + "/" + kv.Key;
                var v = kv.Value;
                switch (kv.Key)
                {
                    case "type":
                        var names = v.Type == JsonValueType.Array ? v.Array : new JsonArray { v };
                        if (names.Any(n => n.Type != JsonValueType.String || !TypeNames.Contains(n.String)))
                            errors.Add($"{at}: unknown type {v}");
                        break;
                    case "$ref":
                    case "pattern":
                        if (v.Type != JsonValueType.String)
                            errors.Add($"{at}: must be a string");
                        else if (kv.Key == "pattern")
                            try { new Regex(v.String); } catch (ArgumentException) { errors.Add($"{at}: invalid regular expression"); }
                        break;
                    case "required":
                    case "enum":
                        if (v.Type != JsonValueType.Array || kv.Key == "required" && v.Array.Any(r => r.Type != JsonValueType.String))
                            errors.Add($"{at}: must be an array" + (kv.Key == "required" ? " of strings" : ""));
                        break;
                    case "minimum":
                    case "maximum":
                    case "minLength":
                    case "maxLength":
                    case "minItems":
                    case "maxItems":
                        if (v.Type != JsonValueType.Number)
                            errors.Add($"{at}: must be a number");
                        break;
                    case "properties":
                    case "definitions":
                    case "$defs":
                        if (v.Type != JsonValueType.Object)
                            errors.Add($"{at}: must be an object");
                        else
                            foreach (var p in v.Object)
                                CheckSchema(p.Value, at + "/" + p.Key, errors);
                        break;
                    case "additionalProperties":
                    case "not":
                        CheckSchema(v, at, errors);
                        break;
                    case "items":
                        if (v.Type == JsonValueType.Array)
                            for (var i = 0; i < v.Array.Count; i++)
                                CheckSchema(v.Array[i], at + "/" + i, errors);
                        else
                            CheckSchema(v, at, errors);
                        break;
                    case "allOf":
                    case "anyOf":
                    case "oneOf":
                        if (v.Type != JsonValueType.Array || v.Array.Count == 0)
                            errors.Add($"{at}: must be a non-empty array");
                        else
                            for (var i = 0; i < v.Array.Count; i++)
                                CheckSchema(v.Array[i], at + "/" + i, errors);
                        break;
                }
            }
        }
    }
}
