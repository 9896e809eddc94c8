/*
 * Sets up XML reading and writing for the project's types and holds helpers that classify products
 * and place them. AddXmlActivators fills a reader's activator and enum-parser tables, and
 * AddXmlSerializators fills the matching writer tables. Both sides handle List<IndexPolyline> as a
 * binary block of 32-bit indexes. GeneratePosition numbers a product from the positions of related
 * products. A group of predicates tells product kinds apart by a negative power loss or by a
 * product type id. CanCombineCabinets checks whether two cabinets have matching dimensions along
 * an orientation.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LorsaRa.Common;
using LorsaRa.Common.Collections;
using LorsaRa.Common.XML;
using LorsaRa.Data;
using LorsaRa.Math.LinearAlgebra;
using LorsaRa.Math.LinearAlgebra.Geometry;
using LorsaRa.Math.LinearAlgebra.Geometry.D2;
using LorsaRa.Products;
using CalreLor.Core.AutomaticNumbering;
using CalreLor.Core.Project;
using CalreLor.Core.ProductCatalogs;
using CalreLor.Core.Report;
using CalreLor.Core.TemperatureCalculations;
using CalreLor.Core.TemperatureCalculations.Graphs;

using Rect = System.Windows.Rect;
using Size = System.Windows.Size;
using Vector = LorsaRa.Math.LinearAlgebra.Vector2;
using Point = System.Windows.Point;
using LorsaRa.UI.WPF;
using LorsaRa.UI.WPF.XML;
using System.Windows.Media.Imaging;
using System.Net;
using Cookie = System.Net.Cookie;
using System.Windows;
using LorsaRa.Common.WPF;
using System.Web.Services.Description;
using CalreLor.Core.AutomaticNumbering;
using CalreLor.Core.Report;
using LorsaRa.Physics;
using CabinetOrientation = CalreLor.Core.CabinetOrientation;
using LorsaRa.Modelling;
using LorsaRa.Modelling.Scene.Nodes;

namespace CalreLor.Core
{
    public static partial class Helper
    {

        /// <summary>
        /// Fills the reader's Activators and XmlParsers tables, which map type names to factories
        /// and enum types to parsers. Each assignment through the indexer replaces any entry
        /// already stored under that key. It should run before the reader deserializes anything.
        /// </summary>
        public static void AddXmlActivators(IReader reader)
        {
            // Files below version 32 use this literal key, so the string ResourceValue activator
            // is added only for them. The key is written in Type.ToString() form, which gives
            // generic arguments in brackets without assembly names.
            if (reader.Version < 32)
            {
                reader.Activators["CalreLor.Core.ResourceValue`1[System.String]"] = new ResourceValue<string>.Activator();
            }

            // Elements recorded as BitmapImage are rebuilt through a PNG activator rather than one
            // belonging to BitmapImage itself.
            reader.Activators[typeof(BitmapImage).FullName] = new PngImageSourceActivator();
            reader.Activators[typeof(Project.Project).FullName] = new Project.Project.Activator();
            reader.Activators[typeof(UriWithCheckSum).FullName] = new UriWithCheckSum.Activator();
            reader.Activators[typeof(OnlineCatalogUri).FullName] = new OnlineCatalogUri.Activator();
            reader.Activators[typeof(ReportSettingsData).FullName] = new ReportSettingsData.Activator();
            reader.Activators[typeof(ServerConfiguration).FullName] = new ServerConfiguration.Activator();
            // These keys come from ToString() and not FullName. For non-generic types the two
            // strings are the same. For a generic type such as the container on the next lines,
            // FullName would add assembly-qualified arguments, and the key would not match.
            reader.Activators[typeof(PageBorderNode).ToString()] = new PageBorderNode.Activator();
            reader.Activators[typeof(SwitchgearItem).ToString()] = new SwitchgearItem.Activator();
            LorsaRa.Common.XML.Helper.AddListActivator<IMultiCulture<INamedUri>>(reader.Activators);
            reader.Activators[typeof(StaticBaseAndDefaultUriContainer<CalreLorInitialization>).ToString()] = new StaticBaseAndDefaultUriContainer<CalreLorInitialization>.Activator();

            reader.Activators[typeof(Graphs).FullName] = new Graphs.Activator();
            reader.Activators[typeof(KConstantWithCoolingGraph).FullName] = new KConstantWithCoolingGraph.Activator();
            reader.Activators[typeof(KConstantWithoutCoolingGraph).FullName] = new KConstantWithoutCoolingGraph.Activator();
            reader.Activators[typeof(CConstantWithCoolingGraph).FullName] = new CConstantWithCoolingGraph.Activator();
            reader.Activators[typeof(CConstantWithoutCoolingForBigAeGraph).FullName] = new CConstantWithoutCoolingForBigAeGraph.Activator();
            reader.Activators[typeof(CConstantWithoutCoolingForSmallAeGraph).FullName] = new CConstantWithoutCoolingForSmallAeGraph.Activator();
            reader.Activators[typeof(Report.LabelPrint.Material).FullName] = new Report.LabelPrint.Material.Activator();
            reader.Activators[typeof(Report.LabelPrint.LabelArea).FullName] = new Report.LabelPrint.LabelArea.Activator();
            LorsaRa.Common.XML.Helper.AddListActivator<Report.LabelPrint.LabelArea>(reader.Activators);
            reader.Activators[typeof(IndexPolyline).FullName] = new IndexPolyline.Activator();
            reader.Activators[typeof(IndexPolygon).FullName] = new IndexPolygon.Activator();

            reader.Activators[typeof(CalculationData).FullName] = new CalculationData.Activator();
            // Enum parsers go into XmlParsers, not Activators. The same enums are registered as
            // writers in AddXmlSerializators, so the read and write sides must stay in step when
            // one is added.
            LorsaRa.Common.XML.Helper.AddEnumParser<CalculationData.PlacementType>(reader.XmlParsers);
            LorsaRa.Common.XML.Helper.AddEnumParser<CalculationData.TypesOfLoad>(reader.XmlParsers);
            LorsaRa.Common.XML.Helper.AddEnumParser<ReportTemplateType>(reader.XmlParsers);
            LorsaRa.Common.XML.Helper.AddNotifyChangeListActivator<CalculationData>(reader.Activators);
            LorsaRa.Common.XML.Helper.AddNotifyChangeListWithCurrentActivator<SwitchgearItem>(reader.Activators);

            // A notify-change list of plain strings is registered on its own, apart from any
            // owning type.
            LorsaRa.Common.XML.Helper.AddNotifyChangeListActivator<string>(reader.Activators);

            LorsaRa.Common.XML.Helper.AddNotifyChangeListActivator<Cable>(reader.Activators);
            LorsaRa.Common.XML.Helper.AddNotifyChangeListActivator<Report.Item>(reader.Activators);
            reader.Activators[typeof(Cable).FullName] = new Cable.Activator();

            /// Tuple with 2 types
            LorsaRa.Common.XML.Helper.AddListActivator<Tuple<string, double>>(reader.Activators);
            // The list of string/double tuples above needs both this tuple activator and its own
            // list activator to read nested values. The writer registers the same pair.
            LorsaRa.Common.XML.Helper.AddNotifyChangeListActivator<PrefixItem>(reader.Activators);
            LorsaRa.Common.XML.Helper.AddTupleActivator<string, double>(reader.Activators);
            reader.Activators[typeof(PrefixItem).FullName] = new PrefixItem.Activator();
            reader.Activators[typeof(ProductType).FullName] = new ProductType.Activator();

            LorsaRa.Common.XML.Helper.AddNotifyChangeListActivator<NodeLink>(reader.Activators);
            reader.Activators[typeof(NodeLink).FullName] = new NodeLink.Activator();

            LorsaRa.Common.XML.Helper.AddEnumParser<CabinetOrientation>(reader.XmlParsers);
            LorsaRa.Common.XML.Helper.AddEnumParser<ComponentDeploymentDirection>(reader.XmlParsers);
            LorsaRa.Common.XML.Helper.AddEnumParser<CalculationData.MainFuseCurrent>(reader.XmlParsers);            
            LorsaRa.Common.XML.Helper.AddEnumParser<ConductorArrangement>(reader.XmlParsers);            
            LorsaRa.Common.XML.Helper.AddEnumParser<ConductorMaterial>(reader.XmlParsers);
            LorsaRa.Common.XML.Helper.AddEnumParser<ConductorIsolation>(reader.XmlParsers);            
            LorsaRa.Common.XML.Helper.AddEnumParser<ConductorPlacement>(reader.XmlParsers);

            LorsaRa.Common.XML.Helper.AddArrayActivator<Rectangle>(reader.Activators);

            // The binary list format is read only from version 38 on. Older files keep whatever
            // List<IndexPolyline> handling is already registered, while the writer always uses the
            // binary form.
            if (reader.Version >= 38)
            {
                // The first lambda decodes one element from its stride bytes at offset. The second
                // lambda creates the empty list with room for count elements before the elements
                // are added.
                reader.Activators[typeof(List<IndexPolyline>).ToString()] = new BinaryUnalignedArrayActivator<IndexPolyline>(
                    (byte[] buffer, int offset, int stride) =>
                {
                    // Every four bytes of the stride make one index, so a stride of 12 gives three
                    // indexes. A stride that is not a multiple of four drops the remaining bytes.
                    var indexes = new List<int>(stride / 4);
                    for (int i = 0; i < stride / 4; i++)
                    {
                        // BitConverter uses the machine's byte order, so the bytes must have been
                        // written the same way.
                        var value = BitConverter.ToInt32(buffer, offset);
                        indexes.Add(value);
                        // offset is a local copy, so moving it forward only walks through this
                        // element and does not affect the caller's position.
                        offset += 4;
                    }
                    return new IndexPolyline(indexes);
                },
                (int count, IDeserializationData data) =>
                {
                    return new List<IndexPolyline>(count);
                }
                );
            }
        }

        /// <summary>
        /// Registers writer-side counterparts: enum writers, the SwitchgearItem list with current
        /// item, the string/double tuple list, and the binary IndexPolyline list.
        /// </summary>
        public static void AddXmlSerializators(IWriter writer)
        {
            LorsaRa.Common.XML.Helper.AddEnumXmlWriter<CalculationData.PlacementType>(writer);
            LorsaRa.Common.XML.Helper.AddEnumXmlWriter<CalculationData.TypesOfLoad>(writer);
            LorsaRa.Common.XML.Helper.AddEnumXmlWriter<ReportTemplateType>(writer);
            LorsaRa.Common.XML.Helper.AddEnumXmlWriter<CabinetOrientation>(writer);
            LorsaRa.Common.XML.Helper.AddEnumXmlWriter<ComponentDeploymentDirection>(writer);
            LorsaRa.Common.XML.Helper.AddEnumXmlWriter<CalculationData.MainFuseCurrent>(writer);            
            LorsaRa.Common.XML.Helper.AddEnumXmlWriter<ConductorArrangement>(writer);            
            LorsaRa.Common.XML.Helper.AddEnumXmlWriter<ConductorMaterial>(writer);
            LorsaRa.Common.XML.Helper.AddEnumXmlWriter<ConductorIsolation>(writer);            
            LorsaRa.Common.XML.Helper.AddEnumXmlWriter<ConductorPlacement>(writer);
            LorsaRa.Common.XML.Helper.AddNotifyChangeListWithCurrentSerializator<SwitchgearItem>(writer);
            LorsaRa.Common.XML.Helper.AddListSerializator<Tuple<string, double>>(writer);
            LorsaRa.Common.XML.Helper.AddTupleSerializator<string, double>(writer);            

            // Each polyline is given Count * 4 bytes, four per index. That size matches the
            // reader's stride / 4 decoding of 32-bit integers.
            writer.Serializators[typeof(List<IndexPolyline>)] = new BinaryUnalignedArraySerializator<IndexPolyline>(
                (IndexPolyline p) => p.Count * 4,
                (IndexPolyline p, byte[] buffer, int offset) =>
            {
                p.AddBytes(buffer, offset);
            }
            );
        }

        /// <summary>
        /// Builds a new array on every get. It holds the default font sizes in their existing order
        /// with 250 appended last, so it has one more entry than the defaults.
        /// </summary>
        public static IEnumerable<double> FontSizes
        {
            get
            {
                double[] selectableValues = new double[FontSizeSelector.DefaultFontSizes.Length + 1];
                FontSizeSelector.DefaultFontSizes.CopyTo(selectableValues, 0);
                selectableValues[selectableValues.Length - 1] = 250;

                return selectableValues;
            }
        }

        /// <summary>
        /// Gives a product a numeric position string, starting at 1, unless it already has one. The
        /// number goes one past the highest numeric position found among related products, and it
        /// is never lower than the number of related products.
        /// </summary>
        public static void GeneratePosition(SwitchgearItem item, LorsaRa.Products.Product product, IEnumerable<LorsaRa.Products.Product> additionalProducts = null)
        {
            // An existing position is kept as it is, and nothing else is changed, including the
            // prefix.
            if (product.Value<IMultiCulture<string>>(Helper.PositionProperty) != null)
            {
                return;
            }

            // A single HashSet is shared by all three tree walks and by the additional products,
            // so a product reached more than once counts only once.
            HashSet<LorsaRa.Products.Product> prefixProducts = new HashSet<LorsaRa.Products.Product>();
            AddProductsWithUsedNodes(item.Scheme.Children, product, prefixProducts);
            AddProductsWithUsedNodes(item.ThreePoleScheme.Children, product, prefixProducts);
            AddProductsWithUsedNodes(item.Model.Children, product, prefixProducts);

            if (additionalProducts != null)
            {
                foreach (var element in additionalProducts)
                {
                    // Only additional products that PositionPrefixComparer finds equal to the
                    // target are counted.
                    if (PositionPrefixComparer.Equals(product, element))
                    {
                        prefixProducts.Add(element);
                    }
                }
            }

            int highestNumber = 0;
            foreach (var p in prefixProducts)
            {
                var position = Position(p);
                if (position == null)
                {
                    continue;
                }

                // Positions that are not integers, such as "A", are skipped for the maximum but
                // still count toward prefixProducts.Count.
                if (int.TryParse(position.Current, out int num))
                {
                    if (num > highestNumber)
                    {
                        highestNumber = num;
                    }
                }
            }

            highestNumber++;

            // Example: related positions "2" and "x" give highest 2, so the result is 3. Four
            // products with no numeric positions give highest 0+1 = 1 and count 4, so the result
            // is 4. An empty set gives 1.
            int value = Math.Max(Math.Max(1, prefixProducts.Count), highestNumber);
            string valueString = value.ToString();

            // The prefix is set to empty only when it is missing, so a prefix already there is
            // kept.
            if (!product.Contains(PositionPrefixProperty))
            {
                product.SetValue<string>(Helper.PositionPrefixProperty, string.Empty);
            }
            // The number is stored as an invariant, culture-independent string.
            product.SetValue<IMultiCulture<string>>(Helper.PositionProperty, valueString.Invariant());
        }

        /// <summary>
        /// A negative PowerLoss value is what marks a cabinet. No product type id is checked.
        /// </summary>
        public static bool IsCabinet(this Product product)
        {
            return product.Value<double>(PowerLossProperty) < 0;
        }

        public static bool IsCabinetNode(ISceneNode<Vector> sceneNode)
        {
            // True only when the node's Tag is a Product that is a cabinet. Nodes with other tags
            // give false.
            return sceneNode.Tag is Product p && IsCabinet(p);
        }

        public static Product CreateDefaultCabinet()
        {
            var cabinet = new Product
            {
                Name = new ResourceValue<string>("DefaultCabinet"),
            };
            // Setting PowerLoss to -1 is what lets IsCabinet recognize this product.
            cabinet.SetValue(Helper.PowerLossProperty, -1);
            return cabinet;
        }

        /// <summary>
        /// A default cabinet is a cabinet with no catalog number that does not belong to the
        /// imported custom product group. A cabinet whose Groups is null counts as default.
        /// </summary>
        public static bool IsDefaultCabinet(this Product product)
        {
            if (!IsCabinet(product))
            {
                return false;
            }

            if (product.Contains(CatalogNumberProperty))
            {
                return false;
            }

            if (product.Groups != null)
            {
                // This is the opposite of IsCustomProduct's group test, but only for a non-null
                // Groups.
                return !product.Groups.Any(g =>g.Id == (ImportedProductsDataSource.CustomProductGroupId));
            }

            return true;
        }

        /// <summary>
        /// Returns true when any group has the imported custom product id. Null Groups gives false.
        /// </summary>
        public static bool IsCustomProduct(Product product)
        {
            if (product.Groups != null)
            {
                return product.Groups.Any(g => g.Id == ImportedProductsDataSource.CustomProductGroupId);
            }

            return false;
        }

        public static bool IsBusbar(this Product product)
        {
            // A null product or a missing product type makes the id null. The ordinal string
            // comparison then gives false, and no exception is thrown. The other type predicates
            // below work the same way.
            var productType = product?.Value<ProductType>(Helper.ProductTypeProperty);
            return "31280" == (productType?.Id)/* busbar */;
        }

        public static bool IsWiringDucts(Product product)
        {
            var productType = product?.Value<ProductType>(Helper.ProductTypeProperty);
            return "31938" == (productType?.Id)/* wiring ducts */;
        }

        
        public static bool IsDINRail(Product product)
        {
            var productType = product?.Value<ProductType>(Helper.ProductTypeProperty);
            return "31939" == (productType?.Id)/* DIN rail */;
        }

        public static bool IsTerminal(Product product)
        {
            var productType = product?.Value<ProductType>(Helper.ProductTypeProperty);
            return "31282" == (productType?.Id)/* Terminal */;
        }

        /// <summary>
        /// Cutting to length is allowed only for the three type ids checked here. Terminals and all
        /// other types are excluded.
        /// </summary>
        public static bool AllowCuttingLength(this Product product)
        {
            return IsBusbar(product) || IsWiringDucts(product) || IsDINRail(product);
        }

        public static bool IsVentilation(this Product product)
        {
            var productType = product?.Value<ProductType>(Helper.ProductTypeProperty);
            return "31276" == (productType?.Id)/* ventilation */;
        }

        public static bool IsFrontplate(this Product product)
        {
            var productType = product?.Value<ProductType>(Helper.ProductTypeProperty);
            return "31774" == (productType?.Id)/* frontplate */;
        }

        public static bool IsFrontplateNode(ISceneNode<Vector> sceneNode)
        {
            // Combines the Tag type check with IsFrontplate. A null Tag or a non-Product Tag gives
            // false.
            return sceneNode.Tag is Product p && IsFrontplate(p);
        }

        public static bool IsMeterBox(this Product product)
        {
            var productType = product?.Value<ProductType>(Helper.ProductTypeProperty);
            return "31775" == (productType?.Id)/* meter box */;
        }

        public static bool IsMeterBoxNode(ISceneNode<Vector> sceneNode)
        {
            return sceneNode.Tag is Product p && IsMeterBox(p);
        }

        public static bool IsHeating(this Product product)
        {
            var productType = product?.Value<ProductType>(Helper.ProductTypeProperty);
            return "31277" == (productType?.Id)/* heating */;
        }

        public static bool IsRCCB(this Product product)
        {
            var productType = product?.Value<ProductType>(Helper.ProductTypeProperty);
            return "31935" == (productType?.Id)/* RCCB */;
        }

        public static bool IsRCCBMCBSet(Product product)
        {
            var productType = product?.Value<ProductType>(Helper.ProductTypeProperty);
            return "31937" == (productType?.Id)/* RCCB MCB set */;
        }

        public static bool IsMCB(this Product product)
        {
            var productType = product?.Value<ProductType>(Helper.ProductTypeProperty);
            return "31936" == (productType?.Id)/* MCB */;
        }

        public static bool IsMainFuse(this Product product)
        {
            var productType = product?.Value<ProductType>(Helper.ProductTypeProperty);
            return "32373" == (productType?.Id)/* MainFuse */;
        }

        public static bool IsContactor(this Product product)
        {
            var productType = product?.Value<ProductType>(Helper.ProductTypeProperty);
            return "32374" == (productType?.Id)/* Contactor */;
        }

        public static bool IsUserGroup(this Group group)
        {
            // The tag is read only from an InvariantValue description. A culture-specific
            // description with the same text is not treated as a user group.
            return group.Description is InvariantValue<string> v && UserProductCatalog.UserGroupTag.Equals(v.Value);
        }

        /// <summary>
        /// Unlike IsUserGroup, this checks the group id and not the description.
        /// </summary>
        public static bool IsImportedProductsUserGroup(Group group)
        {
            return group.Id == ImportedProductsDataSource.CustomProductGroupId;
        }

        public static Group CreateUserGroup(string name)
        {
            // The description carries the user group tag, so IsUserGroup returns true for groups
            // made here.
            return new Group
            {
                Description = new InvariantValue<string>(CalreLor.Core.ProductCatalogs.UserProductCatalog.UserGroupTag),                
                Name = new InvariantValue<string>(name),
            };
        }

        /// <summary>
        /// Side-by-side cabinets (Horizontal) need equal height and depth, and stacked ones
        /// (Vertical) need equal width and depth. The remaining dimension may differ. Each pair is
        /// compared with a precision of 0.001 passed to Equal.
        /// </summary>
        public static bool CanCombineCabinets(Product cabinet, Product secondCabinet, CabinetOrientation orientation)
        {
            switch (orientation)
            {

                case CabinetOrientation.Horizontal:
                    {
                        const double precision = 0.001;

                        //check height
                        var height = cabinet.Height();
                        var height_2 = secondCabinet.Height();
                        // Height is checked first, and the method returns false on the first
                        // mismatch, so depth is not compared when heights differ.
                        if (!height.Equal(height_2, precision: precision))
                        {
                            return false;
                        }

                        //check depth
                        var depth = cabinet.Depth();
                        var depth_2 = secondCabinet.Depth();
                        if (!depth.Equal(depth_2, precision: precision))
                        {
                            return false;
                        }
                    }
                    break;

                case CabinetOrientation.Vertical:
                    {
                        const double precision = 0.001;

                        //check width
                        var width = cabinet.Width();
                        var width_2 = secondCabinet.Width();
                        if (!width.Equal(width_2, precision: precision))
                        {
                            return false;
                        }

                        //check depth
                        var depth = cabinet.Depth();
                        var depth_2 = secondCabinet.Depth();
                        if (!depth.Equal(depth_2, precision: precision))
                        {
                            return false;
                        }
                    }
                    break;

                // Any other value, including an undefined value cast to the enum, throws instead
                // of returning false.
                default:
                    throw new Exception($"Unknown orientation value: {orientation}");
            }

            return true;
        }
    }
}
