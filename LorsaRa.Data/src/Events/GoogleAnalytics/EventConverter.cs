/*
 * Writes an Event as a JSON object holding its name. Only when the event has dynamic properties or
 * items does it add a params object with the non-null property values and an items array. Reading
 * JSON is not supported.
 */
using System;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace LorsaRa.Data.Events.GoogleAnalytics
{
  public class EventConverter: JsonConverter<Event>
  {
    public override Event Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
    {
      throw new NotSupportedException();
    }

    /// <exception cref="ObjectDisposedException"/>
    public override void Write(Utf8JsonWriter writer, Event e, JsonSerializerOptions options)
    {
      writer.WriteStartObject();
      writer.WriteString("name", e.name);

      // The null-conditional checks treat a missing collection as empty. With no properties and no
      // items, the output is just an object holding the name.
      if (e.Properties?.Any() == true || e.items?.Count > 0)
      {
        writer.WriteStartObject("params");
        if (e.Properties?.Any() == true)
        {
          foreach (var dp in e.Properties)
          {
            var value = e[dp];
            if (value != null)
            {
              writer.WritePropertyName(dp.Name);
              // Serializing with the value's runtime type writes the full value instead of
              // treating it as a plain object.
              JsonSerializer.Serialize(writer, value, value.GetType(), options);
            }
          }
        }

        if (e.items?.Count > 0)
        {
          writer.WriteStartArray("items");
          foreach (var item in e.items)
          {
            JsonSerializer.Serialize(writer, item, item.GetType(), options);
          }
          writer.WriteEndArray();
        }
          
        writer.WriteEndObject();
      }
      writer.WriteEndObject();
    }
  }
}
