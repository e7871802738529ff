// Stand-in for Manatee.Json (no registry serves it here): the JSON values, parser and writer that
// CDMLib and Oobe call, with the library's log hook.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;

namespace Manatee.Json
{
    public enum JsonValueType { Number, String, Boolean, Object, Array, Null }

    public enum LogCategory { General }

    /// <summary>Receives the library's diagnostic messages when set in <see cref="JsonOptions.Log"/>.</summary>
    public interface ILog
    {
        void Verbose(string message, LogCategory category = LogCategory.General);
    }

    public static class JsonOptions
    {
        /// <summary>
        /// Nothing in this stub writes to Log, so a log set here never receives a message;
        /// Manatee.Json sends its verbose diagnostic messages to the log set here.
        /// </summary>
        public static ILog Log { get; set; }
    }

    public class JsonValue : IEquatable<JsonValue>
    {
        public static readonly JsonValue Null = new JsonValue();

        private readonly object _value;

        private JsonValue()
        {
            Type = JsonValueType.Null;
        }

        public JsonValue(string s) : this(s, s == null ? JsonValueType.Null : JsonValueType.String) { }
        public JsonValue(double n) : this(n, JsonValueType.Number) { }
        public JsonValue(bool b) : this(b, JsonValueType.Boolean) { }
        public JsonValue(JsonObject o) : this(o, o == null ? JsonValueType.Null : JsonValueType.Object) { }
        public JsonValue(JsonArray a) : this(a, a == null ? JsonValueType.Null : JsonValueType.Array) { }

        private JsonValue(object value, JsonValueType type)
        {
            _value = value;
            Type = type;
        }

        public JsonValueType Type { get; }

        public string String => Get<string>(JsonValueType.String);
        public double Number => Get<double>(JsonValueType.Number);
        public bool Boolean => Get<bool>(JsonValueType.Boolean);
        public JsonObject Object => Get<JsonObject>(JsonValueType.Object);
        public JsonArray Array => Get<JsonArray>(JsonValueType.Array);

        private T Get<T>(JsonValueType type)
        {
            if (Type != type)
                throw new JsonValueIncorrectTypeException(type, Type);
            return (T)_value;
        }

        public static implicit operator JsonValue(string s) => new JsonValue(s);
        public static implicit operator JsonValue(double n) => new JsonValue(n);
        public static implicit operator JsonValue(bool b) => new JsonValue(b);
        public static implicit operator JsonValue(JsonObject o) => new JsonValue(o);
        public static implicit operator JsonValue(JsonArray a) => new JsonValue(a);

        public static JsonValue Parse(string source)
        {
            var parser = new JsonParser(source);
            var value = parser.ParseValue();
            parser.SkipWhiteSpace();
            if (!parser.AtEnd)
                throw new JsonSyntaxException("Unexpected text after the value", parser.Position);
            return value;
        }

        public bool Equals(JsonValue other)
        {
            if (other is null || other.Type != Type)
                return false;
            switch (Type)
            {
                case JsonValueType.Object:
                    return Object.Count == other.Object.Count
                        && Object.All(kv => other.Object.TryGetValue(kv.Key, out var v) && Equals(kv.Value, v));
                case JsonValueType.Array:
                    return Array.SequenceEqual(other.Array);
                default:
                    return Equals(_value, other._value);
            }
        }

        public override bool Equals(object obj) => Equals(obj as JsonValue);

        public override int GetHashCode() => Type == JsonValueType.Object || Type == JsonValueType.Array ? (int)Type : (_value?.GetHashCode() ?? 0);

        public override string ToString()
        {
            var sb = new StringBuilder();
            Write(sb);
            return sb.ToString();
        }

        internal void Write(StringBuilder sb)
        {
            switch (Type)
            {
                case JsonValueType.Null: sb.Append("null"); break;
                case JsonValueType.Boolean: sb.Append(Boolean ? "true" : "false"); break;
                case JsonValueType.Number: sb.Append(Number.ToString("R", CultureInfo.InvariantCulture)); break;
                case JsonValueType.String: WriteString(sb, String); break;
                case JsonValueType.Object: Object.Write(sb); break;
                case JsonValueType.Array: Array.Write(sb); break;
            }
        }

        internal static void WriteString(StringBuilder sb, string s)
        {
            sb.Append('"');
            foreach (var c in s)
            {
                switch (c)
                {
                    case '"': sb.Append("\\\""); break;
                    case '\\': sb.Append("\\\\"); break;
                    case '\n': sb.Append("\\n"); break;
                    case '\r': sb.Append("\\r"); break;
                    case '\t': sb.Append("\\t"); break;
                    case '\b': sb.Append("\\b"); break;
                    case '\f': sb.Append("\\f"); break;
                    default:
                        if (c < ' ')
                            sb.Append("\\u").Append(((int)c).ToString("x4"));
                        else
                            sb.Append(c);
                        break;
                }
            }
            sb.Append('"');
        }
    }

    public class JsonObject : Dictionary<string, JsonValue>
    {
        public JsonObject() { }

        public JsonObject(IDictionary<string, JsonValue> collection) : base(collection) { }

        public new void Add(string key, JsonValue value)
        {
            base.Add(key, value ?? JsonValue.Null);
        }

        public override string ToString()
        {
            var sb = new StringBuilder();
            Write(sb);
            return sb.ToString();
        }

        internal void Write(StringBuilder sb)
        {
            sb.Append('{');
            var first = true;
            foreach (var kv in this)
            {
                if (!first)
                    sb.Append(',');
                first = false;
                JsonValue.WriteString(sb, kv.Key);
                sb.Append(':');
                (kv.Value ?? JsonValue.Null).Write(sb);
            }
            sb.Append('}');
        }
    }

    public class JsonArray : List<JsonValue>
    {
        public JsonArray() { }

        public JsonArray(IEnumerable<JsonValue> collection) : base(collection) { }

        public override string ToString()
        {
            var sb = new StringBuilder();
            Write(sb);
            return sb.ToString();
        }

        internal void Write(StringBuilder sb)
        {
            sb.Append('[');
            for (var i = 0; i < Count; i++)
            {
                if (i > 0)
                    sb.Append(',');
                (this[i] ?? JsonValue.Null).Write(sb);
            }
            sb.Append(']');
        }
    }

    public class JsonValueIncorrectTypeException : InvalidOperationException
    {
        public JsonValueIncorrectTypeException(JsonValueType expected, JsonValueType actual)
            : base($"Cannot access value of type {actual} as type {expected}.") { }
    }

    public class JsonSyntaxException : Exception
    {
        public JsonSyntaxException(string message, int position) : base($"{message} at position {position}.") { }
    }

    internal class JsonParser
    {
        private readonly string _source;

        public JsonParser(string source)
        {
            _source = source ?? throw new ArgumentNullException(nameof(source));
        }

        public int Position { get; private set; }

        public bool AtEnd => Position >= _source.Length;

        public void SkipWhiteSpace()
        {
            while (!AtEnd && char.IsWhiteSpace(_source[Position]))
                Position++;
        }

        private char Next()
        {
            SkipWhiteSpace();
            if (AtEnd)
                throw new JsonSyntaxException("Unexpected end of input", Position);
            return _source[Position];
        }

        private void Expect(char c)
        {
            if (Next() != c)
                throw new JsonSyntaxException($"Expected '{c}'", Position);
            Position++;
        }

        public JsonValue ParseValue()
        {
            var c = Next();
            switch (c)
            {
                case '{': return ParseObject();
                case '[': return ParseArray();
                case '"': return ParseString();
                case 't': return Literal("true", new JsonValue(true));
                case 'f': return Literal("false", new JsonValue(false));
                case 'n': return Literal("null", JsonValue.Null);
                default:
                    if (c == '-' || char.IsDigit(c))
                        return ParseNumber();
                    throw new JsonSyntaxException($"Unexpected character '{c}'", Position);
            }
        }

        private JsonValue Literal(string text, JsonValue value)
        {
            if (string.CompareOrdinal(_source, Position, text, 0, text.Length) != 0)
                throw new JsonSyntaxException("Invalid literal", Position);
            Position += text.Length;
            return value;
        }

        private JsonValue ParseNumber()
        {
            var start = Position;
            while (!AtEnd && "+-.eE0123456789".IndexOf(_source[Position]) >= 0)
                Position++;
            if (!double.TryParse(_source.Substring(start, Position - start), NumberStyles.Float, CultureInfo.InvariantCulture, out var n))
                throw new JsonSyntaxException("Invalid number", start);
            return n;
        }

        private string ReadString()
        {
            Expect('"');
            var sb = new StringBuilder();
            while (true)
            {
                if (AtEnd)
                    throw new JsonSyntaxException("Unterminated string", Position);
                var c = _source[Position++];
                if (c == '"')
                    return sb.ToString();
                if (c != '\\')
                {
                    sb.Append(c);
                    continue;
                }
                if (AtEnd)
                    throw new JsonSyntaxException("Unterminated string", Position);
                var e = _source[Position++];
                switch (e)
                {
                    case 'n': sb.Append('\n'); break;
                    case 'r': sb.Append('\r'); break;
                    case 't': sb.Append('\t'); break;
                    case 'b': sb.Append('\b'); break;
                    case 'f': sb.Append('\f'); break;
                    case 'u':
                        if (Position + 4 > _source.Length)
                            throw new JsonSyntaxException("Invalid escape", Position);
                        sb.Append((char)int.Parse(_source.Substring(Position, 4), NumberStyles.HexNumber));
                        Position += 4;
                        break;
                    default: sb.Append(e); break;
                }
            }
        }

        private JsonValue ParseString() => ReadString();

        private JsonValue ParseObject()
        {
            Expect('{');
            var o = new JsonObject();
            if (Next() == '}')
            {
                Position++;
                return o;
            }
            while (true)
            {
                Next();
                var key = ReadString();
                Expect(':');
                o[key] = ParseValue();
                if (Next() == ',')
                {
                    Position++;
                    continue;
                }
                Expect('}');
                return o;
            }
        }

        private JsonValue ParseArray()
        {
            Expect('[');
            var a = new JsonArray();
            if (Next() == ']')
            {
                Position++;
                return a;
            }
            while (true)
            {
                a.Add(ParseValue());
                if (Next() == ',')
                {
                    Position++;
                    continue;
                }
                Expect(']');
                return a;
            }
        }
    }
}
