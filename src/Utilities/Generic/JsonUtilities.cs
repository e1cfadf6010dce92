/*
 * Extension methods over Json.NET's JsonConvert: default settings for writing, and a
 * MissingMemberHandling chosen by the caller for reading.
 */
using Newtonsoft.Json;

namespace Lorsalia.Utilities.Generic
{
    public static class JsonUtilities
    {
        public static string ObjectToJson(this object obj)
        {
            return JsonConvert.SerializeObject(obj);
        }

        public static T DeserializeJson<T>(this string json, MissingMemberHandling missingMemberHandling)
        {
            // With MissingMemberHandling.Error, a JSON member that T lacks throws
            // JsonSerializationException; with Ignore it is skipped.
            return JsonConvert.DeserializeObject<T>(json, new JsonSerializerSettings { MissingMemberHandling = missingMemberHandling });
        }
    }
}
