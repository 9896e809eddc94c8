/*
 * Provides the shared Helper extensions for product appearances and positions, together with
 * comparers, brushes and validation rules that the static constructor builds once and keeps in
 * static fields. Scene node appearances are picked out by comparing each appearance's tag with the
 * string that ProjectViewToFileProvider gives for a project view. ConvertAppearances hands image
 * appearances with a symbol-type tag to ConvertAppearance with a colour taken from the project,
 * and sets each scene node's Tag back to its product. DownloadAppearancesIfNeccessary fetches a
 * symbol file and its DXF counterpart when the checksum calls for it or the local DXF file is
 * absent.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows;
using System.IO;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using LorsaRa.Common;
using LorsaRa.Common.Actions;
using LorsaRa.Common.Collections;
using LorsaRa.Common.Colors;
using LorsaRa.Common.Qualities;
using LorsaRa.Common.Reports;
using LorsaRa.Common.WPF;
using LorsaRa.Common.WPF.Converters;
using LorsaRa.Data;
using LorsaRa.Math.LinearAlgebra;
using LorsaRa.Modelling;
using LorsaRa.Modelling.Scene;
using LorsaRa.Modelling.Scene.Nodes;
using LorsaRa.Products;
using CalreLor.Core.Project;
using CalreLor.Core.Report;
using Metadata = LorsaRa.Common.Metadata;

namespace CalreLor.Core
{
    public static partial class Helper
    {
        /// <summary>
        /// Disables the metadata of the two positions table properties and creates the comparers,
        /// brushes and validation rules once, before any member of this class is first used.
        /// </summary>
        static Helper()
        {
            Metadata.IsEnabled[PositionsTableProductTypesProperty.Metadata] = false;
            Metadata.IsEnabled[PositionsTableProductOrderProperty.Metadata] = false;

            // A missing prefix counts as the empty one, as GeneratePosition and the automatic
            // numbering treat it.
            PositionPrefixComparer = new EqualityComparison<Product>((a, b) => (a.Value<string>(PositionPrefixProperty) ?? string.Empty) == (b.Value<string>(PositionPrefixProperty) ?? string.Empty))
                .ToEqualityComparer(p => (p.Value<string>(PositionPrefixProperty) ?? string.Empty).GetHashCode());
            // The hash uses only the catalog number, so items that are equal, which share that
            // number, hash alike. A null catalog number hashes to 0, and two null numbers compare
            // equal.
            CatalogNumberAndIsComponentComparer = new EqualityComparison<DynamicProperties>((a, b) => a.Value<string>(CatalogNumberProperty) == b.Value<string>(CatalogNumberProperty) && a.Value<bool>(IsComponentProperty) == b.Value<bool>(IsComponentProperty))
                .ToEqualityComparer(p => p.Value<string>(CatalogNumberProperty)?.GetHashCode() ?? 0);
            // Reusing the catalog-number hash stays consistent because equal products already
            // match on catalog number. object.Equals makes two null names equal.
            CatalogNumberAndIsComponentAndNameComparer = new EqualityComparison<Product>((a, b) => CatalogNumberAndIsComponentComparer.Equals(a, b) && object.Equals(a.Name, b.Name))
                .ToEqualityComparer(p => CatalogNumberAndIsComponentComparer.GetHashCode(p));
            // Ventilation and heating parts are kept per instance (see ComponentItem.IsAlwaysSignle),
            // so such a product equals only itself.
            CatalogNumberAndIsComponentAndNameAndIsVentilationOrHeatingComparer = new EqualityComparison<Product>((a, b) => ReferenceEquals(a, b) ||
                    CatalogNumberAndIsComponentAndNameComparer.Equals(a, b) && !(a.IsVentilation() || a.IsHeating() || b.IsVentilation() || b.IsHeating()))
                .ToEqualityComparer(p => CatalogNumberAndIsComponentComparer.GetHashCode(p));
            // Two items without a TalratixId compare equal and both hash to 0.
            TalratixIdComparer = new EqualityComparison<DynamicProperties>((a, b) => a.Value<string>(TalratixIdProperty) == b.Value<string>(TalratixIdProperty))
                .ToEqualityComparer(p => p.Value<string>(TalratixIdProperty)?.GetHashCode() ?? 0);

            // Reading order: rows from top to bottom by the centre of the bounding box (X2 rounded
            // to DefaultComponentWidth, so parts centred on one rail share a row), then left to right.
            SceneNodePositionComparer = new Comparison<ISceneNode<Vector2>>((a, b) =>
            {
                Vector2 positionA = a.GlobalBoundingBox.Position, positionB = b.GlobalBoundingBox.Position;
                // B is compared to A, so a larger rounded X2 sorts first. Math.Round uses banker's
                // rounding: X2 / DefaultComponentWidth of 2.5 gives 2, while 3.5 gives 4.
                int result = Math.Round(positionB.X2 / DefaultComponentWidth).CompareTo(Math.Round(positionA.X2 / DefaultComponentWidth));
                // Only when both nodes fall into the same rounded row does ascending X1 decide.
                return result != 0 ? result : positionA.X1.CompareTo(positionB.X1);
            }).ToComparer();

            // Stock brushes are frozen, so they can be used from any thread.
            CalreLortBlue = Brushes.RoyalBlue;
            CalreLortDarkBlue = Brushes.Navy;
            CalreLortGray = Brushes.Gray;
            CalreLorHighlightBlue = Brushes.DodgerBlue;
            CalreLorHighlightBlueBackground = Brushes.AliceBlue;
            // A pen built here is not a stock brush, so it must be frozen explicitly before it can
            // be shared across threads. After Freeze it can no longer be modified.
            DragDropPen = new Pen(CalreLorHighlightBlue, 2);
            DragDropPen.Freeze();

            GreaterThanZeroValidationRule = new RangeValidationRule<double>(0, double.PositiveInfinity);
            // Unlike the double rule, the int rule passes two extra flags.
            GreaterThanZeroIntValidationRule = new RangeValidationRule<int>(0, int.MaxValue, false, true);
        }

        public static IMultiCulture<string> Position(this IHaveDynamicProperties item)
        {
            return item.Value<IMultiCulture<string>>(PositionProperty);
        }

        public static void SetPosition(this IHaveDynamicProperties item, IMultiCulture<string> position)
        {
            item.SetValue(PositionProperty, position);
        }

        /// <summary>
        /// Appends to the caller's list without clearing it. The early return skips the tag lookup
        /// for products that have no appearances. The filter is the same one
        /// GetSceneNodeAppearances uses.
        /// </summary>
        public static void AddSceneNodeAppearances(this Product product, ProjectView projectView, List<ISceneNode<Vector2>> appearanceNodes)
        {
            if (product.Appearances.Count == 0)
                return;

            string tag = projectView.ProjectViewToFileProvider();

            for (int i = 0; i < product.Appearances.Count; i++)
            {
                SceneNodeAppearance<Vector2> sceneNodeAppearance = product.Appearances[i] as SceneNodeAppearance<Vector2>;
                // The static string.Equals tolerates nulls. A tag that is not a string becomes
                // null through as, so it matches when the view's tag is also null.
                if (!TypeHelper.IsNull(sceneNodeAppearance) && string.Equals(tag, sceneNodeAppearance.Tag as string))
                    appearanceNodes.Add(sceneNodeAppearance.SceneNode);
            }
        }

        /// <summary>
        /// This is a lazy iterator. Neither the count check nor ProjectViewToFileProvider runs
        /// until the result is enumerated, so appearances added or removed before then are seen.
        /// </summary>
        public static IEnumerable<ISceneNode<Vector2>> GetSceneNodeAppearances(Product product, ProjectView projectView)
        {
            if (product.Appearances.Count > 0)
            {
                string tag = projectView.ProjectViewToFileProvider();

                for (int i = 0; i < product.Appearances.Count; i++)
                {
                    SceneNodeAppearance<Vector2> sceneNodeAppearance = product.Appearances[i] as SceneNodeAppearance<Vector2>;
                    if (!TypeHelper.IsNull(sceneNodeAppearance) && string.Equals(tag, sceneNodeAppearance.Tag as string))
                        yield return sceneNodeAppearance.SceneNode;
                }
            }
        }

        /// <summary>
        /// converts appearance tags and download respective appearance
        /// </summary>
        public static void ConvertAppearances(Project.Project project, Transaction transaction, Product product, bool canDownloadFilesAsync = true)
        {
            // Walking from the end keeps the indices of entries not yet visited valid, even if the
            // entry at the current index is removed.
            for (int i = product.Appearances.Count - 1; i >= 0; i--)
            {
                IAppearance appearance = product.Appearances[i];
                if (appearance is ImageAppearance)
                {
                    string tag = appearance.Tag as string;
                    // Image appearances whose tag is not a symbol type are left unchanged.
                    if (FileProvider.Instance.IsSymbolType(tag))
                    {
                        // Only the exact tag "cadsymbol" gets the front view colour. Every other
                        // symbol tag gets the scheme colour.
                        IColor color = "cadsymbol".Equals(tag) ? project.DefaultFrontViewColor : project.DefaultSchemeColor;
                        ConvertAppearance(project, transaction, product, appearance as ImageAppearance, true, canDownloadFilesAsync, color);
                    }
                }
                else if (appearance is SceneNodeAppearance<Vector2>)
                {
                    ISceneNode<Vector2> sceneNode = (appearance as SceneNodeAppearance<Vector2>).SceneNode;
                    if (!TypeHelper.IsNull(sceneNode))
                        sceneNode.Tag = product;
                }
            }
        }

        /// <summary>
        /// downloads the symbol files of the product's image appearances if they are missing or outdated
        /// </summary>
        /// <param name="product"></param>
        public static void DownloadAppearancesIfNeccessary(Product product)
        {
            // Checks that product is not null before its appearances are read.
            ValidationHelper.ValidateNonNullArgument(product, nameof(product));

            for (int i = product.Appearances.Count - 1; i >= 0; i--)
            {
                ImageAppearance imageAppearance = product.Appearances[i] as ImageAppearance;
                if (imageAppearance != null && FileProvider.Instance.IsSymbolType(imageAppearance.Tag as string))
                {
                    UriWithCheckSum uri = imageAppearance.Uri as UriWithCheckSum;
                    string originalPath = uri.Value.OriginalString;
                    // The DXF path is derived from the original path. Its local full path is what
                    // the existence check below looks at.
                    string dxfPath = FileProvider.ReplaceDwgDxf(originalPath);
                    string localFileName = FileProvider.Instance.GetFullPath(dxfPath);

                    // This return leaves the whole method, so appearances at lower indices are not
                    // processed.
                    if (dxfPath == null) // should never happen ...
                        return;

                    // Staleness is judged by the checksum of the original file, while presence is
                    // judged by the local DXF file. Either condition downloads both files, the
                    // original first.
                    if (FileProvider.Instance.NeedsToDownloadFile(originalPath, uri.CheckSum) ||
                        !File.Exists(localFileName))
                    {
                        FileProvider.Instance.DownloadFile(originalPath);
                        FileProvider.Instance.DownloadFile(dxfPath);
                    }
                }
            }
        }
    }
}
