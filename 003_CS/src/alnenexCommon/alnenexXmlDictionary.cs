/*
 * Dictionary subclass with its own Json.NET converter. Writing emits a flat JSON object with keys
 * turned into invariant-culture strings and values serialized normally. Reading creates the
 * requested dictionary type. When its value type is object, nested JSON is turned recursively into
 * alnenexXmlDictionary<string, object> for objects, arrays for arrays, and raw values for scalars,
 * so callers get these containers instead of JObject or JArray.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace TorteFen
{
    /// <summary>
    /// Slovník, který se převádí do JSON a zpět: vnořené objekty se načtou opět jako
    /// alnenexXmlDictionary&lt;string, object&gt;, pole objektů jako jejich pole.
    /// </summary>
    [JsonConverter(typeof(alnenexXmlDictionaryConverter))]
    public class alnenexXmlDictionary<TKey, TValue> : Dictionary<TKey, TValue>
    {
    }

    internal class alnenexXmlDictionaryConverter : JsonConverter
    {
        /// <summary>
        /// Matches any constructed alnenexXmlDictionary&lt;TKey, TValue&gt;, whatever its type
        /// arguments.
        /// </summary>
        public override bool CanConvert(Type objectType) =>
            objectType.IsGenericType && objectType.GetGenericTypeDefinition() == typeof(alnenexXmlDictionary<,>);

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            writer.WriteStartObject();
            foreach (System.Collections.DictionaryEntry e in (System.Collections.IDictionary)value)
            {
                writer.WritePropertyName(Convert.ToString(e.Key, System.Globalization.CultureInfo.InvariantCulture));
                serializer.Serialize(writer, e.Value);
            }
            writer.WriteEndObject();
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            if (reader.TokenType == JsonToken.Null) return null;
            var args = objectType.GetGenericArguments();
            var result = (System.Collections.IDictionary)Activator.CreateInstance(objectType);
            // With date parsing off, date-like strings stay strings instead of becoming DateTime
            // values.
            reader.DateParseHandling = DateParseHandling.None;
            foreach (var p in JObject.Load(reader).Properties())
            {
                // Non-string keys are converted from the property name, e.g. "42" becomes int 42
                // for an int key. A name that does not convert makes ChangeType throw.
                object key = args[0] == typeof(string) ? p.Name : Convert.ChangeType(p.Name, args[0], System.Globalization.CultureInfo.InvariantCulture);
                // Typed values go through the serializer, so its settings and converters apply to
                // them.
                result[key] = args[1] == typeof(object) ? FromToken(p.Value) : p.Value.ToObject(args[1], serializer);
            }
            return result;
        }

        private static object FromToken(JToken t)
        {
            switch (t.Type)
            {
                case JTokenType.Object:
                    var d = new alnenexXmlDictionary<string, object>();
                    foreach (var p in ((JObject)t).Properties()) d[p.Name] = FromToken(p.Value);
                    return d;
                case JTokenType.Array:
                    var items = t.Children().ToList();
                    // Arrays are checked in this order: a non-empty array of objects gives an
                    // array of dictionaries, and one of only strings and nulls gives string[].
                    // Anything else gives object[]. So [] yields an empty string[], ["a", null]
                    // yields {"a", null}, and [1, "a"] yields object[].
                    if (items.Count > 0 && items.All(x => x.Type == JTokenType.Object))
                        return items.Select(x => (alnenexXmlDictionary<string, object>)FromToken(x)).ToArray();
                    if (items.All(x => x.Type == JTokenType.String || x.Type == JTokenType.Null))
                        return items.Select(x => (string)x).ToArray();
                    return items.Select(FromToken).ToArray();
                case JTokenType.Null:
                case JTokenType.Undefined:
                    return null;
                default:
                    // Other tokens are scalars. Json.NET stores integers as long, and with date
                    // parsing off, strings stay strings.
                    return ((JValue)t).Value;
            }
        }
    }
}
