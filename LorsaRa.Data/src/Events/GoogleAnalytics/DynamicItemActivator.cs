/*
 * Copies an event's dynamic property values onto an item, one field per property whose metadata
 * names an item field. When the same metadata also supplies a converter, the converter reshapes
 * the value before it is stored.
 */
using LorsaRa.Common;
using LorsaRa.Common.Collections;
using System;


namespace LorsaRa.Data.Events.GoogleAnalytics
{
  public class DynamicItemActivator: ItemActivator<DynamicProperties>
  {
    /// <summary>
    /// Metadata of a dynamic property: the item field it is reported as, and how its value is converted.
    /// </summary>
    public static readonly IMetadataKey<string, string> EventReportingItemFieldName = new StringMetadataKey<string>(nameof(EventReportingItemFieldName));
    public static readonly IMetadataKey<string, Func<object, object>> EventReportingItemValueConverter = new StringMetadataKey<Func<object, object>>(nameof(EventReportingItemValueConverter));

    /// <exception cref="ArgumentException"/>
    /// <exception cref="ArgumentNullException"/>
    protected override object Activate(Item item, DynamicProperties data)
    {
      foreach (var dp in data.Properties)
      {
        var name = EventReportingItemFieldName.GetValue(dp.Metadata, data);
        // A property whose metadata gives a null or empty field name is skipped, so it never
        // reaches the item.
        if (!string.IsNullOrEmpty(name))
        {
          var value = data[dp];
          var converter = EventReportingItemValueConverter.GetValue(dp.Metadata, data);
          // The converter is optional; without one, the raw property value is written unchanged.
          if (converter is { })
          {
            value = converter.Invoke(value);
          }
        
          item[name] = value;
        }
      }
      // The item is filled in place, so the method returns null instead of building a new object.
      return null;
    }
  }
}
