using System;
using Newtonsoft.Json;

namespace QuaraRia.Common.Utils
{
    /// <summary>
    /// Reads a JSON null as the default value of <typeparamref name="T"/> (e.g. Guid.Empty).
    /// </summary>
    public class NullToDefaultConverter<T> : JsonConverter<T>
    {
        public override T ReadJson(JsonReader reader, Type objectType, T existingValue, bool hasExistingValue, JsonSerializer serializer)
        {
            // Without this check, a JSON null for a value type such as Guid throws. Reference
            // types get null either way.
            return reader.TokenType == JsonToken.Null ? default : serializer.Deserialize<T>(reader);
        }

        public override void WriteJson(JsonWriter writer, T value, JsonSerializer serializer)
        {
            // Writing is unchanged: a default value goes out as itself, not as null.
            serializer.Serialize(writer, value);
        }
    }
}
