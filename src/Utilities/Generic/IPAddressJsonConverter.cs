/*
 * Json.NET converter that writes an IPAddress as a JSON string holding its text form and parses
 * that string back into an IPAddress.
 */
using System;
using System.Net;
using Newtonsoft.Json;

namespace Lorsalia.Utilities.Generic
{
    /// <summary>
    /// Writes an IPAddress as its text form ("10.0.0.1", "fe80::1") and reads it back.
    /// </summary>
    public class IPAddressJsonConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType)
        {
            // Only the exact type IPAddress matches.
            return objectType == typeof(IPAddress);
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            writer.WriteValue(value.ToString());
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            // A JSON null token arrives here as a null Value; a token of another type, such as a
            // number, makes this cast throw InvalidCastException.
            string text = (string)reader.Value;
            // Null or empty text reads back as null, as for the null Subnet of an IPv6 address;
            // IPAddress.Parse throws FormatException on text that is not an address.
            return String.IsNullOrEmpty(text) ? null : IPAddress.Parse(text);
        }
    }
}
