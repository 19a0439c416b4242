/*
 * Makes a typed wrapper serialize as its bare payload with Json.NET. The attribute routes every
 * JsonWrapperItem<T> to JsonWrapperItemConverter, which casts it to the non-generic
 * IJsonWrapperItem and serializes Item with the same serializer, so the caller's settings apply to
 * the payload.
 */
using Newtonsoft.Json;
using System;

namespace Peldenor.UISupport
{
    /// <summary>
    /// Wraps an object for JsonWrappers.JsonSerialization; written as the object itself, so that
    /// JsonWrappers.JsonDeserialization&lt;T&gt; reads it back.
    /// </summary>
    [JsonConverter(typeof(JsonWrapperItemConverter))]
    public class JsonWrapperItem<T> : IJsonWrapperItem
    {
        public JsonWrapperItem(T item)
        {
            Item = item;
        }

        public T Item { get; }

        /// <summary>
        /// The explicit implementation lets the converter read the payload without knowing T.
        /// </summary>
        object IJsonWrapperItem.Item => Item;
    }

    public interface IJsonWrapperItem
    {
        object Item { get; }
    }

    public class JsonWrapperItemConverter : JsonConverter
    {
        /// <summary>
        /// With CanRead false, Json.NET does not use this converter when reading, so the type is
        /// read as a plain T.
        /// </summary>
        public override bool CanRead => false;

        public override bool CanConvert(Type objectType)
        {
            return typeof(IJsonWrapperItem).IsAssignableFrom(objectType);
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            serializer.Serialize(writer, ((IJsonWrapperItem)value).Item);
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            throw new NotSupportedException();
        }
    }
}
