/*
 * An analytics item is held as a bag of dynamic properties, one per supported field, each
 * registered under its snake_case field name. Serialization goes through ItemConverter, which
 * writes only the properties that hold non-null values.
 */
using System.Text.Json.Serialization;
using LorsaRa.Common.Collections;

namespace LorsaRa.Data.Events.GoogleAnalytics;

[JsonConverter(typeof(ItemConverter))]
public class Item : DynamicProperties
{
    /// <summary>
    /// Names and value types are fixed here: discount and price are double, index is int, quantity
    /// is long, and every other field is string.
    /// </summary>
    public static readonly DynamicProperty item_idProperty = Register<string>("item_id");
    public static readonly DynamicProperty item_nameProperty = Register<string>("item_name");
    public static readonly DynamicProperty affiliationProperty = Register<string>("affiliation");
    public static readonly DynamicProperty couponProperty = Register<string>("coupon");
    public static readonly DynamicProperty discountProperty = Register<double>("discount");
    public static readonly DynamicProperty indexProperty = Register<int>("index");
    public static readonly DynamicProperty item_brandProperty = Register<string>("item_brand");
    public static readonly DynamicProperty item_categoryProperty = Register<string>("item_category");
    public static readonly DynamicProperty item_category2Property = Register<string>("item_category2");
    public static readonly DynamicProperty item_category3Property = Register<string>("item_category3");
    public static readonly DynamicProperty item_category4Property = Register<string>("item_category4");
    public static readonly DynamicProperty item_category5Property = Register<string>("item_category5");
    public static readonly DynamicProperty item_list_idProperty = Register<string>("item_list_id");
    public static readonly DynamicProperty item_list_nameProperty = Register<string>("item_list_name");
    public static readonly DynamicProperty item_variantProperty = Register<string>("item_variant");
    public static readonly DynamicProperty location_idProperty = Register<string>("location_id");
    public static readonly DynamicProperty priceProperty = Register<double>("price");
    public static readonly DynamicProperty quantityProperty = Register<long>("quantity");

    /// <summary>
    /// Shared registration helper: it passes the name, Item as the owner type and default(T) as the
    /// default value, and the remaining arguments are the same for every field.
    /// </summary>
    private static DynamicProperty Register<T>(
        string name
    ) => DynamicProperty.Register<T>(
        name,
        typeof(Item),
        default(T),
        true,
        null,
        true
    );
}
