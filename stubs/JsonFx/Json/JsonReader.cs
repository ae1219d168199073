// Stands in for JsonFx's JsonReader: hands the work on to Newtonsoft.Json.
using System;
using Newtonsoft.Json;

namespace JsonFx.Json
{
    public class JsonReader
    {
        // Enums are read from names or numbers; members the type doesn't hold are ignored.
        public static T Deserialize<T>(string value)
        {
            return JsonConvert.DeserializeObject<T>(value, JsonWriter.Settings);
        }

        public static object Deserialize(string value, Type type)
        {
            return JsonConvert.DeserializeObject(value, type, JsonWriter.Settings);
        }
    }
}
