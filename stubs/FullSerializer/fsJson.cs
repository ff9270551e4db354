// Stands in for FullSerializer's fsJsonParser and fsJsonPrinter: JSON text <-> fsData, through Newtonsoft.Json.
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace FullSerializer
{
    public static class fsJsonParser
    {
        public static fsResult Parse(string input, out fsData data)
        {
            try
            {
                var reader = new JsonTextReader(new StringReader(input)) { DateParseHandling = DateParseHandling.None, FloatParseHandling = FloatParseHandling.Double };
                data = FromToken(JToken.ReadFrom(reader));
                return fsResult.Success;
            }
            catch (Exception e)
            {
                data = null;
                return fsResult.Fail(e.Message);
            }
        }

        public static fsData Parse(string input)
        {
            fsData data;
            Parse(input, out data).AssertSuccess();
            return data;
        }

        private static fsData FromToken(JToken token)
        {
            switch (token.Type)
            {
                case JTokenType.Object:
                    var dict = fsData.CreateDictionary();
                    foreach (var property in (JObject)token)
                        dict.AsDictionary[property.Key] = FromToken(property.Value);
                    return dict;
                case JTokenType.Array:
                    var list = fsData.CreateList();
                    foreach (var item in (JArray)token)
                        list.AsList.Add(FromToken(item));
                    return list;
                case JTokenType.Integer:
                    var value = ((JValue)token).Value;
                    // An integer beyond the long range becomes a double here, while
                    // FullSerializer's own parser fails on it.
                    return value is long l ? new fsData(l) : new fsData(Convert.ToDouble(value));
                case JTokenType.Float: return new fsData(token.Value<double>());
                case JTokenType.Boolean: return new fsData(token.Value<bool>());
                case JTokenType.Null:
                case JTokenType.Undefined: return new fsData();
                default: return new fsData(token.ToString());
            }
        }
    }

    public static class fsJsonPrinter
    {
        public static string CompressedJson(fsData data) { return ToToken(data).ToString(Formatting.None); }

        public static string PrettyJson(fsData data) { return ToToken(data).ToString(Formatting.Indented); }

        private static JToken ToToken(fsData data)
        {
            switch (data.Type)
            {
                case fsDataType.Object:
                    var obj = new JObject();
                    foreach (KeyValuePair<string, fsData> entry in data.AsDictionary)
                        obj[entry.Key] = ToToken(entry.Value);
                    return obj;
                case fsDataType.Array:
                    var array = new JArray();
                    foreach (var item in data.AsList)
                        array.Add(ToToken(item));
                    return array;
                // Newtonsoft prints NaN and the infinities as quoted strings, so they parse back
                // as String data; FullSerializer's printer writes them bare and reads them back as
                // doubles.
                case fsDataType.Double: return new JValue(data.AsDouble);
                case fsDataType.Int64: return new JValue(data.AsInt64);
                case fsDataType.Boolean: return new JValue(data.AsBool);
                case fsDataType.String: return new JValue(data.AsString);
                default: return JValue.CreateNull();
            }
        }
    }
}
