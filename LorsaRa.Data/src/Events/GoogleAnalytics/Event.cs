/*
 * Models a Google Analytics event as a name, a list of items and a fixed set of optional
 * parameters registered as dynamic properties of the Event type. Serialization goes through
 * EventConverter, which supports writing only.
 */
namespace LorsaRa.Data.Events.GoogleAnalytics;

using LorsaRa.Common.Collections;

using System.Collections.Generic;
using System.Text.Json.Serialization;

[JsonConverter(typeof(EventConverter))]
public class Event : DynamicProperties
{
  #region Static members

  public static readonly DynamicProperty content_idProperty = Register<string>("content_id");
  public static readonly DynamicProperty content_typeProperty = Register<string>("content_type");
  public static readonly DynamicProperty currencyProperty = Register<string>("currency");
  public static readonly DynamicProperty item_list_idProperty = Register<string>("item_list_id");
  public static readonly DynamicProperty item_list_nameProperty = Register<string>("item_list_name");
  public static readonly DynamicProperty methodProperty = Register<string>("method");
  public static readonly DynamicProperty search_termProperty = Register<string>("search_term");
  /// <summary>
  /// The value parameter is the only numeric one: it is registered as double, while the other
  /// parameters are strings.
  /// </summary>
  public static readonly DynamicProperty valueProperty = Register<double>("value");

  #endregion

  #region Constructors

  /// <exception cref="ArgumentException"/>
  /// <exception cref="ArgumentNullException"/>
  public Event(string name)
  {
    this.name = name;
  }

  #endregion

  #region Properties

  public string name { get; set; }

  /// <summary>
  /// The list starts empty and has no setter, so callers add items to it instead of replacing it.
  /// </summary>
  public List<Item> items { get; } = new List<Item>();
  
  #endregion

  #region Non-public members

  /// <summary>
  /// All parameters use the same registration arguments, which differ only in name and value type.
  /// </summary>
  private static DynamicProperty Register<T>(string name)
  {
    return DynamicProperty.Register<T>(name, typeof(Event), default, true, null, true);
  }

  #endregion
}
