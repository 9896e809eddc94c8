/*
 * Builds the default keyboard shortcut table, checks product fit, expands component sets and
 * mandatory accessories into a project, makes product web links, registers XML readers and writers
 * for the product data source, and measures scene-node bounds. The shortcut list is built in fixed
 * groups and then ordered by SortKeyBoardShortcuts. AddSetComponents and AddMandatoryAccessories
 * both read a list of catalog-number and count pairs from a product property. Where a current
 * switchgear is available, they insert while its item collection's regeneration is suppressed.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Windows;
using LorsaRa.Common;
using LorsaRa.Common.Actions;
using LorsaRa.Common.Collections;
using LorsaRa.Common.XML;
using LorsaRa.Data;
using LorsaRa.Math;
using LorsaRa.Math.LinearAlgebra;
using LorsaRa.Math.LinearAlgebra.Geometry.D2;
using LorsaRa.Modelling.Scene.Nodes;
using LorsaRa.Products;
using LorsaRa.UI.WPF;
using CalreLor.Core.Project;

namespace CalreLor.Core
{
    public static partial class Helper 
    {
        /// <summary>
        /// Each group label is resolved once into name and shared by the entries that follow, until
        /// name is reassigned for the next group. The first argument is the command identifier and
        /// the second is the localized display text. The optional fourth argument is the default
        /// key gesture.
        /// </summary>
        public static List<KeyboardShortCutItem> CreateDefaultKeyboardShortCuts()
        {
            // Insertion order does not matter to callers, because the list is re-sorted before it
            // is returned.
            var shortcuts = new List<KeyboardShortCutItem>();
            
            string name = ResourceValue<string>.GetValue("Group_General");
            shortcuts.Add(new KeyboardShortCutItem("Support", ResourceValue<string>.GetValue("Support"),name, "F1"));
            shortcuts.Add(new KeyboardShortCutItem("GoBackOrCancel", ResourceValue<string>.GetValue("Cancel"), name, "Esc"));
            shortcuts.Add(new KeyboardShortCutItem("Up", ResourceValue<string>.GetValue("Up"), name, "Ctrl+Up"));
            shortcuts.Add(new KeyboardShortCutItem("Down", ResourceValue<string>.GetValue("Down"), name, "Ctrl+Down"));
            shortcuts.Add(new KeyboardShortCutItem("Home", ResourceValue<string>.GetValue("Home"), name, "Ctrl+Home"));
            shortcuts.Add(new KeyboardShortCutItem("End", ResourceValue<string>.GetValue("End"), name, "Ctrl+End"));
            
            // Several commands share Enter as their default gesture.
            shortcuts.Add(new KeyboardShortCutItem("Login", ResourceValue<string>.GetValue("Login"),name, "Enter"));
            shortcuts.Add(new KeyboardShortCutItem("Apply", ResourceValue<string>.GetValue("Apply"), name, "Enter"));
            shortcuts.Add(new KeyboardShortCutItem("OK", ResourceValue<string>.GetValue("OK"), name, "Enter"));
            shortcuts.Add(new KeyboardShortCutItem("GenerateScheme", ResourceValue<string>.GetValue("GenerateScheme"),name, "Enter"));
            shortcuts.Add(new KeyboardShortCutItem("GoNextOrFinish", ResourceValue<string>.GetValue("Finish"), name, "Enter"));
            shortcuts.Add(new KeyboardShortCutItem("Add", ResourceValue<string>.GetValue("Add"), name, "Enter"));
            shortcuts.Add(new KeyboardShortCutItem("Edit", ResourceValue<string>.GetValue("Edit"), name, "F2"));
            shortcuts.Add(new KeyboardShortCutItem(CommandHelper.RemoveAllCommand.Name, ResourceValue<string>.GetValue("RemoveAll"), name, "Delete"));
            shortcuts.Add(new KeyboardShortCutItem("About", ResourceValue<string>.GetValue("CommandHelper_AboutCommand"), name, "Alt+F1"));
            shortcuts.Add(new KeyboardShortCutItem("Settings", ResourceValue<string>.GetValue("Settings"), name, "F10"));
            shortcuts.Add(new KeyboardShortCutItem("Remove", ResourceValue<string>.GetValue("Remove"), name, "Delete"));

            name = ResourceValue<string>.GetValue("Group_File");
            shortcuts.Add(new KeyboardShortCutItem("Open", ResourceValue<string>.GetValue("UIDocuments_OpenCommand"),name, "Ctrl+O"));
            shortcuts.Add(new KeyboardShortCutItem("New", ResourceValue<string>.GetValue("UIDocuments_NewCommand"),name, "Ctrl+N"));
            shortcuts.Add(new KeyboardShortCutItem("Save", ResourceValue<string>.GetValue("UIDocuments_SaveCommand"), name, "Ctrl+S"));
            shortcuts.Add(new KeyboardShortCutItem("SaveAs", ResourceValue<string>.GetValue("UIDocuments_SaveAsCommand"),name, "Ctrl+Shift+S"));
            shortcuts.Add(new KeyboardShortCutItem("Print", ResourceValue<string>.GetValue("ReportPrint_PrintCommand"),name, "Ctrl+P"));
            shortcuts.Add(new KeyboardShortCutItem("SaveAll", ResourceValue<string>.GetValue("SaveAll"),name, "Ctrl+Alt+S"));
            shortcuts.Add(new KeyboardShortCutItem("Close", ResourceValue<string>.GetValue("Close"),name, "Ctrl+F4"));
            shortcuts.Add(new KeyboardShortCutItem("CloseAll", ResourceValue<string>.GetValue("CloseAll"),name, "Ctrl+Alt+F4"));
            shortcuts.Add(new KeyboardShortCutItem("CloseAllButCurrent", ResourceValue<string>.GetValue("CloseAllButCurrent"),name, "Ctrl+Shift+F4"));

            name = ResourceValue<string>.GetValue("Group_Edit");
            shortcuts.Add(new KeyboardShortCutItem("Undo", ResourceValue<string>.GetValue("Undo"),name, "Ctrl+Z"));
            shortcuts.Add(new KeyboardShortCutItem("Redo", ResourceValue<string>.GetValue("Redo"), name, "Ctrl+Y"));
            shortcuts.Add(new KeyboardShortCutItem("ClipboardCopy", ResourceValue<string>.GetValue("Copy"), name, "Ctrl+C"));
            shortcuts.Add(new KeyboardShortCutItem("ClipboardPaste", ResourceValue<string>.GetValue("Paste"),name, "Ctrl+V"));

            name = ResourceValue<string>.GetValue("Group_Drawing");
            shortcuts.Add(new KeyboardShortCutItem("ZoomAll", ResourceValue<string>.GetValue("AutoZoomCamera"), name, "Ctrl+A"));
            shortcuts.Add(new KeyboardShortCutItem("ZoomIn", ResourceValue<string>.GetValue("ZoomIn"), name, "Ctrl+Add"));
            shortcuts.Add(new KeyboardShortCutItem("ZoomOut", ResourceValue<string>.GetValue("ZoomOut"),name, "Ctrl+Subtract"));
            shortcuts.Add(new KeyboardShortCutItem("LineTwoPoints", ResourceValue<string>.GetValue("Line"), name, "Ctrl+L"));
            shortcuts.Add(new KeyboardShortCutItem("RectangleTwoCorners", ResourceValue<string>.GetValue("Rectangle"), name, "Ctrl+R"));
            shortcuts.Add(new KeyboardShortCutItem("EllipseTwoCorners", ResourceValue<string>.GetValue("Ellipse"),name, "Ctrl+K"));
            shortcuts.Add(new KeyboardShortCutItem("CornerLine", ResourceValue<string>.GetValue("CornerLine"),name, "Ctrl+Alt+C"));
            shortcuts.Add(new KeyboardShortCutItem("Dimension2", ResourceValue<string>.GetValue("Dimension"),name, "Ctrl+M"));
            shortcuts.Add(new KeyboardShortCutItem("Point", ResourceValue<string>.GetValue("Point"), name, "Ctrl+OemPeriod"));
            shortcuts.Add(new KeyboardShortCutItem("Text", ResourceValue<string>.GetValue("Text"), name, "Ctrl+T"));
            shortcuts.Add(new KeyboardShortCutItem("ImportImage", ResourceValue<string>.GetValue("ImportImage"), name, "Ctrl+F"));
            // Entries from here to the end of the group pass no key string, so they get no default
            // gesture.
            shortcuts.Add(new KeyboardShortCutItem("Translate",ResourceValue<string>.GetValue("Translate"), name));
            shortcuts.Add(new KeyboardShortCutItem("TranslateEnclosures", ResourceValue<string>.GetValue("TranslateEnclosures"), name));
            shortcuts.Add(new KeyboardShortCutItem("SmartLine",ResourceValue<string>.GetValue("SmartLine"), name));
            shortcuts.Add(new KeyboardShortCutItem("AddLWires", ResourceValue<string>.GetValue("LWires"), name));
            shortcuts.Add(new KeyboardShortCutItem("AddLPENWires", ResourceValue<string>.GetValue("LPENWires"), name));
            shortcuts.Add(new KeyboardShortCutItem("AddLNPEWires", ResourceValue<string>.GetValue("LNPEWires"), name));
            shortcuts.Add(new KeyboardShortCutItem("AddLoadOutput", ResourceValue<string>.GetValue("AddOutputLoad"), name));
            shortcuts.Add(new KeyboardShortCutItem("AddPageBorder", ResourceValue<string>.GetValue("AddPageBorder"), name));
            shortcuts.Add(new KeyboardShortCutItem("AddSymbol", ResourceValue<string>.GetValue("AddOutputLoad"), name));
            shortcuts.Add(new KeyboardShortCutItem("CreateLinks", ResourceValue<string>.GetValue("CreateLinks"), name));
            shortcuts.Add(new KeyboardShortCutItem("AddContactTable", ResourceValue<string>.GetValue("AddContactTable"), name));
            shortcuts.Add(new KeyboardShortCutItem("RemoveLinks", ResourceValue<string>.GetValue("RemoveLinks"), name));
            shortcuts.Add(new KeyboardShortCutItem("AddWindow", ResourceValue<string>.GetValue("AddWindow"), name));

            // The final order is set by this sort, so the groups and items above can be added in
            // any order.
            SortKeyBoardShortcuts(shortcuts);
            return shortcuts;
        }        
        
        /// <summary>
        /// Sorts in place by group first, using the index GetSortIndexFromName gives for the group
        /// label, then by CommandText. The label comes from the resource lookup, so it is
        /// localized. For example, two entries in the same group with texts "Redo" and "Copy" end
        /// up as Copy, Redo.
        /// </summary>
        public static void SortKeyBoardShortcuts(List<KeyboardShortCutItem> commands)
        {
            commands.Sort((a, b) =>
            {
                var result = GetSortIndexFromName(a.Group).CompareTo(GetSortIndexFromName(b.Group));
                if (result != 0)
                    return result;

                // string.Compare with two arguments uses the current culture, so the order of
                // texts within a group follows the UI language.
                return string.Compare(a.CommandText, b.CommandText);
            });
        }

        /// <summary>
        /// A default cabinet accepts any ventilation. Otherwise the ventilation must be at least
        /// 0.1 shallower than the cabinet. For example, a cabinet depth of 400 accepts a
        /// ventilation depth of 399.9 but rejects 399.95.
        /// </summary>
        public static bool IsVentilationUsableWithCabinet(this Product ventilation, Product cabinet)
        {
            return IsDefaultCabinet(cabinet) || LorsaRa.Products.Helper.Depth(ventilation) <= LorsaRa.Products.Helper.Depth(cabinet) - 0.1;
        }

        /// <summary>
        /// Expands a product's component-set property into individual components added through
        /// project.AddComponent. It does nothing when the property is absent or there is no current
        /// switchgear.
        /// </summary>
        public static void AddSetComponents(Project.Project project, Product product, Transaction transaction)
        {
            var components = LorsaRa.Common.Collections.Helper.Value<List<Tuple<string, double>>>(product, ComponentsSetProperty);
            if (components == null)
                return;

            var switchgear = project.EnclosureItems.Current;
            if (switchgear == null)
                return;

            ComponentItemCollection items = null;
            // If the switchgear already holds an item for this product's catalog-number path, the
            // components go into that item's own collection.
            var componentSet = switchgear.FindComponentItem(ComponentItem.ProductCatalogNumberPath(product));
            if (componentSet != null)
            {
                items = componentSet.Items;
            }
            else
            {
                // Without an existing set item, only a cabinet may place its components directly
                // into the switchgear's top-level items.
                if (!IsCabinet(product))
                    return;

                items = switchgear.Items;
            }

            if (items == null)
                return;

            // Regeneration stays suppressed for the whole batch, and the scope is disposed at the
            // end, even if an exception is thrown.
            using (items.SuppressRegeneration())
            {
                foreach (var item in components)
                {
                    var component = DataSource.Instance.FindProduct(item.Item1);
                    // Catalog numbers that the data source cannot resolve are skipped silently.
                    if (!component.IsNull())
                    {
                        // The count is a double compared against an int counter, so a fractional
                        // count rounds up. For 2.5 the loop runs for i = 0, 1 and 2. A count of
                        // zero or less adds nothing. The loop index is passed on to AddComponent.
                        for (int i = 0; i < item.Item2; i++)
                        {
                            project.AddComponent(transaction, product, component, i);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Only ventilation or heating products are handled, and only when they carry a
        /// mandatory-accessories list. The optional cabinet is passed straight through to
        /// DoAddAccessories.
        /// </summary>
        public static void AddMandatoryAccessories(Project.Project project, Product product, Product cabinet = null)
        {
            if(!IsVentilation(product) && !IsHeating(product))
                return;

            var accessories = LorsaRa.Common.Collections.Helper.Value<List<Tuple<string,double>>>(product, MandatoryAccessoriesProperty);
            if (accessories == null)
                return;

            var switchgear = project.EnclosureItems.Current;
            // With no current switchgear the accessories are still added, just without suppressing
            // any regeneration.
            if (switchgear == null)
            {
                DoAddAccessories(project, product, cabinet, accessories);
                return;
            }

            using (switchgear.Items.SuppressRegeneration())
            {
                DoAddAccessories(project, product, cabinet, accessories);
            }
        }

        /// <summary>
        /// True only when the component-set property exists and holds at least one entry.
        /// </summary>
        public static bool HasSetComponents(this Product product)
        {
            return !LorsaRa.Common.Collections.Helper.Value<List<Tuple<string, double>>>(product, ComponentsSetProperty).IsNullOrEmpty();

        }

        public static string GetCatalogNumberOrName(this Product product)
        {
            var catalogNumber = LorsaRa.Common.Collections.Helper.Value<string>(product, CatalogNumberProperty);
            // The name is used only when the property is null. An empty catalog number is returned
            // as it is.
            if (catalogNumber == null)
                catalogNumber = product.Name.CurrentOrDefault();
            return catalogNumber;
        }

        /// <summary>
        /// Appends the catalog number unescaped to the server's search address. It returns null for
        /// a null or empty number, or when no server configuration is loaded.
        /// </summary>
        public static Uri CreateWebpageUri(string catalogNumber)
        {
            if (string.IsNullOrEmpty(catalogNumber))
                return null;

            var serverConfiguration = DeploymentManager.Instance.ServerConfiguration;
            if (serverConfiguration == null)
                return null;

            try
            {
                return new Uri(serverConfiguration.WebPageSearch + catalogNumber);
            }
            catch (Exception e)
            {
                ApplicationLog.Instance.AddException(e);
                return null;
            }
        }

        /// <summary>
        /// Registers basic-type deserializers and then each library's activators on the same
        /// reader, with this assembly's own activators added last. The reader's Version is passed
        /// to each registration.
        /// </summary>
        public static void SetupProductsDataSourceReaders(IReader reader)
        {
            LorsaRa.Common.Helper.AddXMLBasicTypeDeserializators(reader.Version, reader.Activators, reader.XmlParsers);
            LorsaRa.Common.Helper.AddXMLActivators(reader.Version, reader.Activators, reader.XmlParsers);
            LorsaRa.Data.Helper.AddXMLActivators(reader.Version, reader.Activators, reader.XmlParsers);
            LorsaRa.Products.Helper.AddXMLActivators(reader.Version, reader.Activators, reader.XmlParsers);
            LorsaRa.Math.Helper.AddXMLActivators(reader.Version, reader.Activators, reader.XmlParsers);
            LorsaRa.Modelling.Helper.AddXMLActivators(reader.Version, reader.Activators, reader.XmlParsers);
            AddXmlActivators(reader);
        }

        /// <summary>
        /// Writer-side counterpart of the reader setup. It registers basic-type serializers first,
        /// then library serializers, and this assembly's own serializers last.
        /// </summary>
        public static void SetupProductsDataSourceWriters(XMLDataSource dataSource)
        {
            LorsaRa.Common.Helper.AddXMLBasicTypeSerializators(dataSource.Writer);
            LorsaRa.Common.Helper.AddXMLSerializators(dataSource.Writer);
            LorsaRa.Math.Helper.AddXMLSerializators(dataSource.Writer);
            LorsaRa.Modelling.Helper.AddXMLSerializators(dataSource.Writer);
            AddXmlSerializators(dataSource.Writer);
        }

        /// <summary>
        /// Unions the bounds of every enabled, visible geometry node in the subtree, including the
        /// node itself. Text nodes count only when includeTextNodes is set. The result is null for
        /// a null node or when no node qualifies.
        /// </summary>
        public static BoundingBox GetBoundingBoxOfGeometryNodes(this ISceneNode<Vector2> node, bool includeTextNodes = false, bool getGlobalBounding = true)
        {
            if (node == null)
                return null;

            // Both corners start as NaN, so the first qualifying node sets them and later nodes
            // grow them.
            var (min, max) = (Vector2.NaN, Vector2.NaN);
            foreach (var child in node.ThisAndAllChildren())
            {
                // Each node is tested on its own enabled and visible flags.
                if (!child.IsEnabled || !child.IsVisible)
                    continue;

                if (child is IGeometryNode<Vector2> || (includeTextNodes && child is TextNode<Vector2>))
                {
                    // getGlobalBounding selects world coordinates. Otherwise each child's
                    // transformation is taken relative to the starting node, which gives a box in
                    // that node's local frame.
                    var transformation = getGlobalBounding
                        ? child.GlobalTransformation
                        : child.Transformation(node);
                    child.GrowBoundingBoxByThisNode(ref min, ref max, transformation);
                }
            }

            // A min corner still NaN after the loop is treated as no node having contributed, so
            // null is returned rather than a box with NaN corners.
            return min.IsNaN()
                ? null
                : new BoundingBox() { MinCorner = min, MaxCorner = max };
        }

        public static void InitCommands()
        {

        }
    }
}
