// Stand-in for Manatee.Json's serializer (no registry serves it here): maps public read/write
// properties by name to JSON object keys, and defers to a type's own IJsonSerializable members.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Manatee.Json.Serialization
{
    public interface IJsonSerializable
    {
        void FromJson(JsonValue json, JsonSerializer serializer);

        JsonValue ToJson(JsonSerializer serializer);
    }

    /// <summary>
    /// Unlike Manatee.Json's serializer, this one reads no serializer options or mapping
    /// attributes. Every public read/write property is written and read under its own name, and
    /// nothing is skipped or renamed.
    /// </summary>
    public class JsonSerializer
    {
        public JsonValue Serialize<T>(T obj)
        {
            return Serialize(obj, typeof(T));
        }

        public T Deserialize<T>(JsonValue json)
        {
            return (T)Deserialize(json, typeof(T));
        }

        private JsonValue Serialize(object obj, Type type)
        {
            switch (obj)
            {
                case null: return JsonValue.Null;
                case JsonValue value: return value;
                case JsonObject o: return o;
                case JsonArray a: return a;
                case IJsonSerializable serializable: return serializable.ToJson(this);
                case string s: return s;
                case bool b: return b;
                case Enum e: return e.ToString();
                case DateTime d: return d.ToString("O");
                case System.Collections.IEnumerable list:
                    return new JsonArray(list.Cast<object>().Select(item => Serialize(item, item?.GetType() ?? typeof(object))));
            }
            if (obj is IConvertible convertible)
                return convertible.ToDouble(System.Globalization.CultureInfo.InvariantCulture);
            var json = new JsonObject();
            foreach (var property in Properties(obj.GetType()))
                json[property.Name] = Serialize(property.GetValue(obj), property.PropertyType);
            return json;
        }

        private object Deserialize(JsonValue json, Type type)
        {
            if (type == typeof(JsonValue))
                return json;
            if (json == null || json.Type == JsonValueType.Null)
                return type.IsValueType ? Activator.CreateInstance(type) : null;
            if (type == typeof(JsonObject))
                return json.Object;
            if (type == typeof(JsonArray))
                return json.Array;
            if (typeof(IJsonSerializable).IsAssignableFrom(type))
            {
                var serializable = (IJsonSerializable)Activator.CreateInstance(type, true);
                serializable.FromJson(json, this);
                return serializable;
            }
            var target = Nullable.GetUnderlyingType(type) ?? type;
            if (target == typeof(string))
                return json.Type == JsonValueType.String ? json.String : json.ToString();
            if (target == typeof(bool))
                return json.Boolean;
            if (target.IsEnum)
                return Enum.Parse(target, json.String, true);
            if (target == typeof(DateTime))
                return DateTime.Parse(json.String, System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.RoundtripKind);
            if (target.IsPrimitive || target == typeof(decimal))
                return Convert.ChangeType(json.Number, target, System.Globalization.CultureInfo.InvariantCulture);
            if (target.IsArray || target.IsGenericType && target.GetGenericTypeDefinition() == typeof(List<>))
            {
                var itemType = target.IsArray ? target.GetElementType() : target.GetGenericArguments()[0];
                var items = json.Array.Select(item => Deserialize(item, itemType)).ToArray();
                var array = Array.CreateInstance(itemType, items.Length);
                Array.Copy(items, array, items.Length);
                return target.IsArray ? array : Activator.CreateInstance(target, array);
            }
            var obj = Activator.CreateInstance(target, true);
            foreach (var property in Properties(target))
            {
                if (json.Object.TryGetValue(property.Name, out var value))
                    property.SetValue(obj, Deserialize(value, property.PropertyType));
            }
            return obj;
        }

        private static IEnumerable<PropertyInfo> Properties(Type type)
        {
            return type.GetProperties(BindingFlags.Public | BindingFlags.Instance)
                .Where(p => p.CanRead && p.CanWrite && p.GetIndexParameters().Length == 0);
        }
    }
}
