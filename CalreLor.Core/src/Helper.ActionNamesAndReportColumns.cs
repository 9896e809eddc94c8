/*
 * Holds shared static helpers for resetting stored user and company settings, comparing an old and
 * a new property value by runtime type, building undo/redo-style action labels from products or
 * scene nodes, and defining report table column sets. The GetActionName overloads resolve a label
 * through GetName or GetCatalogNumberOrName and append it to the action text after a colon. Each
 * report property getter builds a new array of cloned properties on every call and then writes
 * column widths, paragraph allocators and cell styles onto the metadata of those clones by array
 * index. FormatProductionDate turns a date into a "week / year" string, and
 * UpdatePropertyControlBinding pushes a bound control's value back to its source.
 */
using LorsaRa.Common;
using LorsaRa.Common.Collections;
using LorsaRa.Common.PropertyDefinitions;
using LorsaRa.Data;
using LorsaRa.Math.LinearAlgebra;
using LorsaRa.Modelling.Scene.Nodes;
using LorsaRa.Products;
using LorsaRa.UI.WPF;
using LorsaRa.UI.WPF.Reports;
using CalreLor.Core.Report;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;

namespace CalreLor.Core
{
    /// <summary>
    /// Helper
    /// </summary>
    public static partial class Helper
    {
        #region === Public methods ===================================================================================

        /// <summary>
        /// Clears user data
        /// </summary>
        public static void ClearUserData()
        {
            // The install id and stored credentials are cleared first, and Save writes the emptied
            // values to the persisted user settings; without it they would be cleared only for the
            // running session.
            Core.Properties.Settings.Default.InstallId = null;
            Core.Properties.Settings.Default.UserName = null;
            Core.Properties.Settings.Default.UserPassword = null;
            Core.Properties.Settings.Default.Save();

            // Name, contact person and logo are reset to null, while website, phone number and
            // email get new empty instances rather than null.
            ApplicationSettings.Instance.SetValue(NameProperty, null);
            ApplicationSettings.Instance.SetValue(ContactPersonProperty, null);
            ApplicationSettings.Instance.SetValue(LogoProperty, null);
            ApplicationSettings.Instance.SetValue(WebSiteProperty, new WebSite());
            ApplicationSettings.Instance.SetValue(PhoneNumberProperty, new PhoneNumber());
            ApplicationSettings.Instance.SetValue(EmailProperty, new Email());

            // The stored address object is not replaced; its fields are cleared in place. If no
            // value is stored, or it is not an Address, nothing is changed.
            Address address = ApplicationSettings.Instance.GetValue(AddressProperty) as Address;
            if (address != null)
            {
                address.City = null;
                address.Street = null;
                address.ZipCode = null;
            }
        }

        #endregion

        #region === Private methods ===================================================================================


        /// <summary>
        /// Changes property number format to F2
        /// </summary>
        /// <param name="property"></param>
        static void SetNumberFormatF2(DynamicProperty property)
        {
            // "F2" is the .NET fixed-point format with two decimals, so 3.14159 is shown as 3.14;
            // it is written into the metadata of this property.
            LorsaRa.Common.Metadata.NumberFormat[property.Metadata] = "F2";
        }

        /// <summary>
        /// Changes property number format to F1
        /// </summary>
        /// <param name="property"></param>
        static void SetNumberFormatF1(DynamicProperty property)
        {
            // Same as the F2 variant but with one decimal, so 3.14159 is shown as 3.1.
            LorsaRa.Common.Metadata.NumberFormat[property.Metadata] = "F1";
        }

        /// <summary>
        /// Changes property number format to F0
        /// </summary>
        /// <param name="property"></param>
        static void SetNumberFormatF0(DynamicProperty property)
        {
            // Zero decimals, so 3.14159 is shown as 3.
            LorsaRa.Common.Metadata.NumberFormat[property.Metadata] = "F0";
        }

        /// <summary>
        /// Appends default value sufix
        /// </summary>
        /// <param name="value">Value</param>
        /// <returns>Result value</returns>
        public static string AddDefaultSufix(this string value)
        {
            // For example "Voltage" becomes "Voltage - " followed by the localized text stored
            // under the resource key "DefaultValues".
            return string.Format("{0} - {1}", value, ResourceValue<string>.GetValue("DefaultValues"));
        }

        /// <summary>
        /// Compares two values
        /// </summary>
        /// <param name="oldValue">First value</param>
        /// <param name="newValue">Second value</param>
        /// <returns>Result</returns>
        public static bool AreValuesEqual(object oldValue, object newValue)
        {
            // The first branch whose type test matches oldValue decides the result, so branch
            // order matters. Most typed branches return false when newValue has another type, so a
            // double 1.0 compared with a boxed int 1 gives false. A null oldValue fails every
            // preceding "is" test and reaches the null branch, which is true only when newValue is
            // null too. Typed lists of appearances, groups and named URIs are checked before the
            // general IList branch, so their elements are compared recursively through this same
            // method.
            if (oldValue is string)
                return string.Equals(oldValue as string, newValue as string);

            else if (oldValue is double)
                return (newValue is double) ? ((double)(oldValue) == (double)newValue) : false;

            else if (oldValue is bool)
                return (newValue is bool) ? (bool)oldValue == (bool)newValue : false;

            else if (oldValue is int)
                return (newValue is int) ? (int)oldValue == (int)newValue : false;

            else if (oldValue is Guid)
                return (newValue is Guid) ? (Guid)oldValue == (Guid)newValue : false;

            else if (oldValue is IMultiCulture<string>)
                return (oldValue as IMultiCulture<string>).Equals(newValue);

            else if (oldValue == null)
                return newValue == null;

            else if (oldValue is IList<LorsaRa.Data.IAppearance>)
                return (newValue is IList<IAppearance>) ? LorsaRa.Common.Collections.Helper.AreEqual(oldValue as IList<IAppearance>, newValue as IList<IAppearance>, AreValuesEqual, true) : false;

            else if (oldValue is IList<Group>)
                return (newValue is IList<Group>) ? LorsaRa.Common.Collections.Helper.AreEqual(oldValue as IList<Group>, newValue as IList<Group>, AreValuesEqual, true) : false;

            else if (oldValue is IList<IMultiCulture<INamedUri>>)
                return (newValue is IList<IMultiCulture<INamedUri>>) ? LorsaRa.Common.Collections.Helper.AreEqual(oldValue as IList<IMultiCulture<INamedUri>>, newValue as IList<IMultiCulture<INamedUri>>, AreValuesEqual, true) : false;

            else if (oldValue is Group)
            {
                // When newValue is null or not a Group, the result is false. Otherwise the two
                // groups are compared with TalratixIdComparer and not by reference.
                return (newValue as Group).IsNull() ? false : Helper.TalratixIdComparer.Equals(oldValue as Group, newValue as Group);
            }

            else if (oldValue is Appearance)
            {
                // Appearance and ProductType delegate to their own Equals overrides and receive
                // newValue of any type.
                return (oldValue as Appearance).Equals(newValue);
            }

            else if (oldValue is ProductType)
            {
                return (oldValue as ProductType).Equals(newValue);
            }

            else if (oldValue is LorsaRa.Products.Product.ContentList)
                return true;

            else if (oldValue is IMultiCulture<INamedUri>)
            {
                // Only the Current culture entry of each value is compared, by Name and then by
                // Uri; entries for other cultures are not examined.
                var x = oldValue as IMultiCulture<INamedUri>;
                var y = newValue as IMultiCulture<INamedUri>;

                // Returns false when newValue is null or is not an IMultiCulture<INamedUri>,
                // because the "as" cast gives null.
                if (y.IsNull())
                    return false;

                if (!x.Current.Name.Equals(y.Current.Name))
                    return false;

                if (!x.Current.Uri.Equals(y.Current.Uri))
                    return false;

                // Reached only when both the current names and the current URIs match.
                return true;
            }

            else if (oldValue is IList)
            {
                // Untyped lists fall back to element comparison in which a null element equals
                // only null, and any other element is compared with its own Equals rather than
                // with AreValuesEqual.
                return (newValue is IList) ? LorsaRa.Common.Collections.Helper.AreEqual(oldValue as IList, newValue as IList, (object a, object b) => { return a == null ? b == null : a.Equals(b); }) : false;
            }

            else
                return false;
        }

        /// <summary>
        /// Returns action name
        /// </summary>
        /// <param name="action">Action name</param>
        /// <param name="product">Product</param>
        /// <returns>Name <paramref name="action"/> name extended with product name</returns>
        public static string GetActionName(string action, Product product)
        {
            // GetName prefers the product's current-culture name and falls back to its catalog
            // number. If both are empty, the bare action text is returned, for example "Delete";
            // otherwise the result is "Delete: <name>".
            string name = GetName(product);
            if (string.IsNullOrEmpty(name))
                return action;

            return string.Format("{0}: {1}", action, name);
        }

        /// <summary>
        /// Returns action name
        /// </summary>
        /// <param name="action">Action name</param>
        /// <param name="products">Products</param>
        /// <returns>Name <paramref name="action"/> name extended with product name</returns>
        public static string GetActionName(string action, IEnumerable<Product> products)
        {
            // Each product is labelled by GetCatalogNumberOrName and the labels are joined with
            // ",". When the joined text is empty, no colon is appended.
            string name = LorsaRa.Common.Collections.Helper.ToText<Product>(products, (Product p) => { return GetCatalogNumberOrName(p); }, ",");
            if (string.IsNullOrEmpty(name))
                return action;

            return string.Format("{0}: {1}", action, name);
        }

        /// <summary>
        /// Same pattern as the product-list overload, with each scene node labelled through
        /// GetName.
        /// </summary>
        public static string GetActionName(string action, IEnumerable<ISceneNode<LorsaRa.Math.LinearAlgebra.Vector2>> nodes)
        {
            string name = LorsaRa.Common.Collections.Helper.ToText<ISceneNode<LorsaRa.Math.LinearAlgebra.Vector2>>(nodes, (ISceneNode<LorsaRa.Math.LinearAlgebra.Vector2> n) => { return GetName<LorsaRa.Math.LinearAlgebra.Vector2>(n); }, ",");
            if (string.IsNullOrEmpty(name))
                return action;

            return string.Format("{0}: {1}", action, name);
        }

        /// <summary>
        /// Returns action name
        /// </summary>
        /// <param name="action">Action name</param>
        /// <param name="node">Node</param>
        /// <returns>Name <paramref name="action"/> name extended with product name</returns>
        public static string GetActionName(string action, ISceneNode<LorsaRa.Math.LinearAlgebra.Vector2> node)
        {
            // A single node gets its label from GetName. An empty label leaves the action text
            // unchanged.
            string name = GetName(node);
            if (string.IsNullOrEmpty(name))
                return action;

            return string.Format("{0}: {1}", action, name);
        }

        /// <summary>
        /// Label precedence is the catalog number or name of a Product stored in Tag, then the
        /// node's own Name, then DefaultName. A Tag that is not a Product, or a product label that
        /// comes out empty, falls through to the next step.
        /// </summary>
        public static string GetName<V>(ISceneNode<V> sceneNode)
            where V : struct, LorsaRa.Math.LinearAlgebra.IVector<V, double>
        {
            if (sceneNode.Tag is Product)
            {
                string name = GetCatalogNumberOrName(sceneNode.Tag as Product);
                if (!string.IsNullOrEmpty(name))
                    return name;
            }

            if (!string.IsNullOrEmpty(sceneNode.Name))
                return sceneNode.Name;

            return sceneNode.DefaultName;
        }

        public static string GetName(Product product)
        {
            // The multi-culture name is taken for the current culture or its default, and the
            // value of CatalogNumberProperty is used only when that name is null or empty.
            string name = product.Name.CurrentOrDefault<string>();
            if (!string.IsNullOrEmpty(name))
                return name;

            return product.Value<string>(CatalogNumberProperty);
        }        

        /// <summary>
        /// Gets action name
        /// </summary>
        /// <param name="e">Command event arguments</param>
        /// <returns>Action name</returns>
        public static string GetActionName(this ExecutedRoutedEventArgs e)
        {
            // Returns null when the executed command is not a RoutedUICommand; otherwise the
            // command's display Text is used as the action name.
            var command = e.Command as RoutedUICommand;
            if (command.IsNull())
                return null;

            return command.Text;
        }

        #endregion

        #region === IReportable ======================================================================================

        /// <summary>
        /// Gets component items porerties
        /// </summary>
        public static IProperty[] ReportComponentItemsProperties
        {
            get
            {
                // Columns are built from the item's catalog number and name, taken as
                // sub-properties of the ItemQuantity item property, followed by quantity,
                // temperature limits and summed power loss. Each entry is cloned with forced
                // metadata before its layout values are set.
                var itemQuantityProperty = ItemQuantity<Product, double>.ItemProperty;
                var properties = new IProperty[]
                {
                    itemQuantityProperty.SubProperty(CatalogNumberProperty.Property).CloneWithForcedMetadata(),
                    itemQuantityProperty.SubProperty(ItemWithNameDescription.NameProperty).CloneWithForcedMetadata(),
                    QuantityProperty.Instance.CloneWithForcedMetadata(),
                    TemperatureLimitsProperty.Instance.CloneWithForcedMetadata(),
                    PowerLossSumProperty.Instance.CloneWithForcedMetadata(),
                };

                // The width indexes must follow the array order above, so reordering the array
                // requires moving these lines too. The star weights add up to 0.975.
                LorsaRa.UI.WPF.Reports.Metadata.PropertiesTableColumnWidth[properties[0].Metadata] = new GridLength(0.175, GridUnitType.Star);
                LorsaRa.UI.WPF.Reports.Metadata.PropertiesTableColumnWidth[properties[1].Metadata] = new GridLength(0.25, GridUnitType.Star);
                LorsaRa.UI.WPF.Reports.Metadata.PropertiesTableColumnWidth[properties[2].Metadata] = new GridLength(0.125, GridUnitType.Star);
                LorsaRa.UI.WPF.Reports.Metadata.PropertiesTableColumnWidth[properties[3].Metadata] = new GridLength(0.225, GridUnitType.Star);
                LorsaRa.UI.WPF.Reports.Metadata.PropertiesTableColumnWidth[properties[4].Metadata] = new GridLength(0.2, GridUnitType.Star);

                // A chained assignment stores one allocator delegate for all five columns. Every
                // cell becomes a string paragraph with KeepTogether set, which stops WPF from
                // splitting it across a page break.
                LorsaRa.UI.WPF.Reports.Metadata.ParagraphAllocator[properties[0].Metadata] =
                    LorsaRa.UI.WPF.Reports.Metadata.ParagraphAllocator[properties[1].Metadata] =
                    LorsaRa.UI.WPF.Reports.Metadata.ParagraphAllocator[properties[2].Metadata] =
                    LorsaRa.UI.WPF.Reports.Metadata.ParagraphAllocator[properties[3].Metadata] =
                    LorsaRa.UI.WPF.Reports.Metadata.ParagraphAllocator[properties[4].Metadata] =
                    new Func<object, Paragraph>((object o) =>
                    {
                        Paragraph p = PropertiesTable.CreateParagraph(null, o, typeof(string));
                        p.KeepTogether = true;
                        return p;
                    });

                return properties;
            }
        }

        public static IProperty[] ReportBusbarItemsProperties
        {
            get
            {
                // Busbar rows use the catalog number and name directly, not through ItemQuantity,
                // followed by the used length and power loss. The star weights below add up to
                // 0.987.
                var properties = new IProperty[]
                {
                    CatalogNumberProperty.Property.CloneWithForcedMetadata(),
                    ItemWithNameDescription.NameProperty.CloneWithForcedMetadata(),
                    UsedLengthProperty.Property.CloneWithForcedMetadata(),
                    PowerLossProperty.Property.CloneWithForcedMetadata(),
                };

                LorsaRa.UI.WPF.Reports.Metadata.PropertiesTableColumnWidth[properties[0].Metadata] = new GridLength(0.175, GridUnitType.Star);
                LorsaRa.UI.WPF.Reports.Metadata.PropertiesTableColumnWidth[properties[1].Metadata] = new GridLength(0.35, GridUnitType.Star);
                LorsaRa.UI.WPF.Reports.Metadata.PropertiesTableColumnWidth[properties[2].Metadata] = new GridLength(0.2, GridUnitType.Star);
                LorsaRa.UI.WPF.Reports.Metadata.PropertiesTableColumnWidth[properties[3].Metadata] = new GridLength(0.262, GridUnitType.Star);

                // Uses the same keep-together string paragraph allocator as the component table,
                // applied to all four busbar columns.
                LorsaRa.UI.WPF.Reports.Metadata.ParagraphAllocator[properties[0].Metadata] =
                    LorsaRa.UI.WPF.Reports.Metadata.ParagraphAllocator[properties[1].Metadata] =
                    LorsaRa.UI.WPF.Reports.Metadata.ParagraphAllocator[properties[2].Metadata] =
                    LorsaRa.UI.WPF.Reports.Metadata.ParagraphAllocator[properties[3].Metadata] =
                    new Func<object, Paragraph>((object o) =>
                    {
                        Paragraph p = PropertiesTable.CreateParagraph(null, o, typeof(string));
                        p.KeepTogether = true;
                        return p;
                    });

                // One right-aligned TableCell style is shared by the header and body cells of the
                // power loss column at index 3. The other columns keep their default alignment.
                var style = new System.Windows.Style(typeof(System.Windows.Documents.TableCell));
                style.Setters.Add(new System.Windows.Setter(System.Windows.Documents.TableCell.TextAlignmentProperty, System.Windows.TextAlignment.Right));
                LorsaRa.UI.WPF.Reports.Metadata.PropertiesTableHeaderCellStyle[properties[3].Metadata] = style;
                LorsaRa.UI.WPF.Reports.Metadata.PropertiesTableCellStyle[properties[3].Metadata] = style;

                return properties;
            }
        }

        public static IProperty[] ProductsWithPositionAndMemoProperties
        {
            get
            {
                // Two columns, catalog number and position, each given a star weight of 0.2.
                var properties = new IProperty[]
                {
                    CatalogNumberProperty.Property.CloneWithForcedMetadata(),
                    PositionProperty.Property.CloneWithForcedMetadata(),
                };

                LorsaRa.UI.WPF.Reports.Metadata.PropertiesTableColumnWidth[properties[0].Metadata] = new GridLength(0.2, GridUnitType.Star);
                LorsaRa.UI.WPF.Reports.Metadata.PropertiesTableColumnWidth[properties[1].Metadata] = new GridLength(0.2, GridUnitType.Star);

                return properties;
            }
        }

        public static IProperty[] ProductsWithPositionAndMemoProperties2
        {
            get
            {
                // Position text, electric description and memo get star weights of 0.15, 0.4 and
                // 0.45, which add up to 1.0.
                var properties = new IProperty[]
                {                    
                    CalreLor.Core.Report.PositionTextProperty.Instance.CloneWithForcedMetadata(),
                    ElectricDescriptionProperty.Property.CloneWithForcedMetadata(),
                    LorsaRa.Products.Helper.MemoProperty.Property.CloneWithForcedMetadata(),
                };

                LorsaRa.UI.WPF.Reports.Metadata.PropertiesTableColumnWidth[properties[0].Metadata] = new GridLength(0.15, GridUnitType.Star);
                LorsaRa.UI.WPF.Reports.Metadata.PropertiesTableColumnWidth[properties[1].Metadata] = new GridLength(0.4, GridUnitType.Star);
                LorsaRa.UI.WPF.Reports.Metadata.PropertiesTableColumnWidth[properties[2].Metadata] = new GridLength(0.45, GridUnitType.Star);

                return properties;
            }
        }

        public static string FormatProductionDate(DateTime date)
        {
            // The null-conditional chain yields null when there is no selector instance or no
            // culture. In that case the parameterless WeekOfYear overload is used instead of the
            // culture's calendar, week rule and first day of week.
            System.Globalization.DateTimeFormatInfo dateTime = LorsaRa.Common.CultureSelector.Instance?.Culture?.DateTimeFormat;

            int weekOfYear;
            if (dateTime != null)
                weekOfYear = date.WeekOfYear(dateTime.Calendar, dateTime.CalendarWeekRule, dateTime.FirstDayOfWeek);
            else
                weekOfYear = date.WeekOfYear();

            // The year is reduced to two digits.
            int year = date.Year % 100;
            // A week number of 52 or higher in the first six days of a month is credited to the
            // previous year. For example, if 2 January 2021 gets week 53, the year 21 becomes 20.
            if (weekOfYear >= 52 && date.Day < 7)
                year--;

            // Both parts are zero-padded to two digits, so week 5 of 2024 gives "05 / 24".
            return weekOfYear.ToString("00") + " / " + year.ToString("00");
        }

        #endregion

        /// <summary>
        /// Returns without action when control is null, when FindChild finds no element whose bound
        /// property path equals propertyPath, or when the element found is not a PropertyControl.
        /// </summary>
        public static void UpdatePropertyControlBinding(DependencyObject control, string propertyPath)
        {
            if (control == null)
                return;

            var ctrl = control.FindChild(child => { return PropertyBinder.GetPropertyPath(child) == propertyPath; }) as LorsaRa.UI.WPF.PropertyDefinitions.PropertyControl;
            if (ctrl != null)
            {
                // UpdateSource writes the control's current Value into the bound source straight
                // away instead of waiting for the binding's own update trigger. Nothing happens if
                // Value has no binding.
                BindingExpression bindingExp = ctrl.GetBindingExpression(ValueControl.ValueProperty);
                if (bindingExp != null)
                    bindingExp.UpdateSource();
            }
        }
    }
}
