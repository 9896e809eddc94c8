/*
 * Write-only JSON converter for Item: reading throws NotSupportedException.
 */
using System;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace LorsaRa.Data.Events.GoogleAnalytics;

public class ItemConverter : JsonConverter<Item>
{
    public override Item Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
    {
        throw new NotSupportedException();
    }

    public override void Write(Utf8JsonWriter writer, Item item, JsonSerializerOptions options)
    {
        // An item without properties produces no output at all. Otherwise each non-null value is
        // written under the property name and serialized by its runtime type with the caller's
        // options.
        if (item.Properties?.Any() == true)
        {
            writer.WriteStartObject();
            foreach (var property in item.Properties)
            {
                var value = item[property];
                if (value != null)
                {
                    writer.WritePropertyName(property.Name);
                    JsonSerializer.Serialize(writer, value, value.GetType(), options);
                }
            }
            writer.WriteEndObject();
        }
    }
}
