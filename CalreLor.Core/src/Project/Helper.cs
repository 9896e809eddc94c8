/*
 * Provides shared drawing materials and mesh settings, converts scene node trees between 2D and
 * 3D, inserts components into products, and lists property sets used for cabinet dimensions,
 * delivery addresses and temperature reports. The mesh parameter fields and DxfExportViewMode are
 * filled once, while static fields are initialized, by the initializer of MeshParametersSet. Most
 * material factories below read MeshParameters2D or MeshParameters3D and depend on those values.
 * ConvertTo2D walks a 3D node tree, converting each node's material and matrix and dropping hidden
 * nodes. ConvertTo3D walks a 2D tree the other way and throws on any child it cannot convert.
 * AddComponent clones a product, marks it as a component, inserts it, then recursively adds the
 * sub-products named in its components set.
 */
using LorsaRa.Common;
using LorsaRa.Common.Actions;
using LorsaRa.Common.Collections;
using LorsaRa.Common.Colors;
using LorsaRa.Common.PropertyDefinitions;
using LorsaRa.Data;
using LorsaRa.Math;
using LorsaRa.Math.LinearAlgebra;
using LorsaRa.Math.LinearAlgebra.Geometry;
using LorsaRa.Math.LinearAlgebra.Geometry.Channels;
using LorsaRa.Math.LinearAlgebra.Geometry.D2;
using LorsaRa.Math.LinearAlgebra.Geometry.D3;
using LorsaRa.Modelling;
using LorsaRa.Modelling.Materials;
using LorsaRa.Modelling.Scene;
using LorsaRa.Modelling.Scene.Materials;
using LorsaRa.Modelling.Scene.Nodes;
using LorsaRa.Physics;
using LorsaRa.Products;
using LorsaRa.UI;
using CalreLor.Core.Project;
using CalreLor.Core.TemperatureCalculations;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media.Media3D;
using D2Group = LorsaRa.Modelling.Scene.Nodes.D2.GroupNode;
using D2Text = LorsaRa.Modelling.Scene.Nodes.D2.TextNode;
using D3Group = LorsaRa.Modelling.Scene.Nodes.D3.GroupNode;
using D3Text = LorsaRa.Modelling.Scene.Nodes.D3.TextNode;
using IGeometry2D = LorsaRa.Math.LinearAlgebra.Geometry.IGeometry<LorsaRa.Math.LinearAlgebra.Vector2>;
using IGeometry3D = LorsaRa.Math.LinearAlgebra.Geometry.D3.IGeometry;
using IGeometryElement = LorsaRa.Math.LinearAlgebra.Geometry.IGeometry;
using IMaterial2D = LorsaRa.Modelling.Scene.Materials.IMaterial<LorsaRa.Math.LinearAlgebra.Vector2>;
using IMaterial3D = LorsaRa.Modelling.Scene.Materials.IMaterial<LorsaRa.Math.LinearAlgebra.Vector3>;
using NodesHelper = LorsaRa.Modelling.Scene.Nodes.Helper;
using Point2D = LorsaRa.Math.LinearAlgebra.Geometry.D2.Point;
using POLYLINEMESH2D = LorsaRa.Math.LinearAlgebra.Geometry.D2.PolylineMesh;
using SCENENODE2D = LorsaRa.Modelling.Scene.Nodes.SceneNode<LorsaRa.Math.LinearAlgebra.Vector2>;
using SCENENODE3D = LorsaRa.Modelling.Scene.Nodes.SceneNode<LorsaRa.Math.LinearAlgebra.Vector3>;
using SimpleMesher2D = LorsaRa.Math.LinearAlgebra.Geometry.D2.SimpleMesher;
using SimpleMesher3D = LorsaRa.Math.LinearAlgebra.Geometry.D3.SimpleMesher;
using VECTOR2 = LorsaRa.Math.LinearAlgebra.Vector2;
using VECTOR3 = LorsaRa.Math.LinearAlgebra.Vector3;

namespace CalreLor.Core
{
    public static partial class Helper
    {
        #region Static members

        #region SurfaceMeshParameters for content creation

        /// <summary>
        /// Surface mesh parameters of 2D content.
        /// </summary>
        public static SurfaceMeshParameters<VECTOR2> MeshParameters2D;

        /// <summary>
        /// Surface mesh parameters of 2D content with texture coordinates.
        /// </summary>
        public static SurfaceMeshParameters<VECTOR2> MeshParameters2DWithTextureCoordinates;

        /// <summary>
        /// Surface mesh parameters of 3D content.
        /// </summary>
        public static SurfaceMeshParameters<VECTOR3> MeshParameters3D;

        #endregion

        /// <summary>
        /// ConvertTo2D uses these parameters to optimize any polyline mesh produced from collapsed
        /// 3D geometry. The second tolerance is 1 degree converted to radians, about 0.01745.
        /// </summary>
        public static readonly MeshOptimizationParameters OptimizationParameters = new MeshOptimizationParameters(true, true, new LorsaRa.Math.Geometry.Tolerances(1e-6, AngleHelper.DegreeToRadian(1d), 0d));

        /// <summary>
        /// This stays null until SetMeshParameters assigns it during static initialization.
        /// </summary>
        public static SceneViewMode<VECTOR3> DxfExportViewMode;

        /// <summary>
        /// A single readonly template node shared by all users: a 2D point at a default-constructed
        /// position with the light-green manipulation material.
        /// </summary>
        public static readonly ISceneNode<VECTOR2> ManipulationNodeTemplate = NodesHelper.Node2D(new Point2D(), CreateManipulationNodeMaterial());

        public static readonly double ScenePadding = 0.1;

        #endregion

        #region Static initializer

        /// <summary>
        /// Initializing this field calls SetMeshParameters as part of the class's static field
        /// initialization. That runs before any static field of the class is first read, so
        /// materials built later see non-null mesh parameters.
        /// </summary>
        private static readonly bool MeshParametersSet = SetMeshParameters();

        /// <summary>
        /// Builds the shared 2D and 3D surface mesh parameters and the DXF view mode, then returns
        /// true so its result can be stored in a field initializer.
        /// </summary>
        private static bool SetMeshParameters()
        {
            // One 3D mesher instance is passed as both mesher arguments.
            SimpleMesher3D mesher3D = SimpleMesher3D.FixedCount(50, 1d);
            MeshParameters3D = new SurfaceMeshParameters<VECTOR3>(mesher3D, mesher3D, new ChannelSetDeclaration<VECTOR3>(CommonChannelsD3.Position),
                new ChannelSetDeclaration<VECTOR3>(CommonChannelsD3.Position), 100d);

            SimpleMesher2D mesher2D = SimpleMesher2D.FixedCount(50, 1d);
            // The 2D parameters share one mesher and declare position only in both channel sets.
            // The last argument here is 25, where the other parameter sets use 100.
            MeshParameters2D = new SurfaceMeshParameters<VECTOR2>(mesher2D, mesher2D, new ChannelSetDeclaration<VECTOR2>(CommonChannelsD2.Position),
                new ChannelSetDeclaration<VECTOR2>(CommonChannelsD2.Position), 25d);
            // This differs from MeshParameters2D only in two ways: the second channel set also
            // carries texture coordinates, and the last argument is 100.
            MeshParameters2DWithTextureCoordinates = new SurfaceMeshParameters<VECTOR2>(mesher2D, mesher2D, new ChannelSetDeclaration<VECTOR2>(CommonChannelsD2.Position),
                new ChannelSetDeclaration<VECTOR2>(CommonChannelsD2.Position, CommonChannelsD2.TextureCoordinate), 100d);

            // DXF export draws every surface as its white 1-unit wire (no fill), and all text in
            // white Arial at size 22, whatever the scene's own materials are.
            CurveMaterial<VECTOR3> dxfWire = new CurveMaterial<VECTOR3>(1d, new ColorBrush(Colors.White), null, MeshParameters3D);
            // The surface material uses MeshParameters3D, so it must be built after that field is
            // assigned a few lines above.
            DxfExportViewMode = new SceneViewMode<VECTOR3>(new SurfaceMaterial<VECTOR3>(SurfaceModes.FillAndWire, null, MeshParameters3D, dxfWire),
                new TextMaterial<VECTOR3>("Arial", 22d, Colors.White));
            // The returned value is only stored in MeshParametersSet.
            return true;
        }

        #endregion

        #region Static methods

        /// <summary>
        /// Builds a 10-unit light-green square point. It reads no mesh parameters, which matters
        /// because ManipulationNodeTemplate's initializer calls it before MeshParametersSet's
        /// initializer has run.
        /// </summary>
        public static PointMaterial<VECTOR2> CreateManipulationNodeMaterial()
        {
            return new PointMaterial<VECTOR2>(10d, PointMaterial<VECTOR2>.Shapes.Square, new ColorBrush(Colors.LightGreen));
        }

        /// <summary>
        /// Creates and returns a <see cref="CurveMaterial{VECTOR2}"/> with the given parameters.
        /// </summary>
        /// <param name="color">The color of the material to create. Default is white.</param>
        /// <param name="thickness">The thickness of the material to create. Default is 1.</param>
        /// <param name="style">The dash-style of the material to create. Default is solid curve.</param>
        /// <returns>The created <see cref="CurveMaterial{VECTOR2}"/>.</returns>
        public static CurveMaterial<VECTOR2> CreateCurveMaterial(IColor color = null, double thickness = 1d, CurveDashStyle style = null, double opacity = 1d)
        {
            // A null color falls back to white. The opacity parameter reaches the brush together
            // with a true flag, so the default of 1 gives a fully opaque brush.
            if (color == null)
            {
                color = Colors.White;
            }
            return new CurveMaterial<VECTOR2>(thickness, new ColorBrush(color, opacity, true), style, MeshParameters2D);
        }

        /// <summary>
        /// Creates and returns a dashed <see cref="CurveMaterial{VECTOR2}"/> with the given color.
        /// </summary>
        public static CurveMaterial<VECTOR2> CreateCurveDashedMaterial(IColor color)
        {
            // Always 1 unit thick with a fully opaque brush. Only the color is chosen by the
            // caller.
            return new CurveMaterial<VECTOR2>(1d, new ColorBrush(color), CurveDashStyles.Dash, MeshParameters2D);
        }

        public static CurveMaterial<VECTOR2> CreateCurveDashedDotMaterial(IColor color)
        {
            // Same as CreateCurveDashedMaterial except that it uses the dash-dot pattern.
            return new CurveMaterial<VECTOR2>(1d, new ColorBrush(color), CurveDashStyles.DashDot, MeshParameters2D);
        }

        public static CurveMaterial<VECTOR2> CreateCurvePreviewMaterial()
        {
            // A solid 1-unit light-green curve, the same color as the manipulation node material.
            return new CurveMaterial<VECTOR2>(1d, new ColorBrush(Colors.LightGreen), null, MeshParameters2D);
        }

        /// <summary>
        /// Creates and returns a surface material with the given color.
        /// </summary>
        public static SurfaceMaterial<VECTOR2> CreateSurfaceMaterial(IColor color = null)
        {
            if (color == null)
            {
                color = Colors.White;
            }
            // One brush instance is shared by both the fill and the wire, so fill and outline
            // always match in color.
            ColorBrush colorBrush = new ColorBrush(color);
            CurveMaterial<VECTOR2> wire = new CurveMaterial<VECTOR2>(1d, colorBrush, null, MeshParameters2D);
            return new SurfaceMaterial<VECTOR2>(SurfaceModes.Fill, colorBrush, MeshParameters2D, wire);
        }

        /// <summary>
        /// Builds a filled surface whose fill and wire use separate brushes of the same color.
        /// Unlike CreateSurfaceMaterial, it has no white fallback for a null color.
        /// </summary>
        public static SurfaceMaterial<VECTOR2> CreateDimensionMaterial(IColor color)
        {
            CurveMaterial<VECTOR2> wire = new CurveMaterial<VECTOR2>(1d, new ColorBrush(color), null, MeshParameters2D);
            return new SurfaceMaterial<VECTOR2>(SurfaceModes.Fill, new ColorBrush(color), MeshParameters2D, wire);
        }

        /// <summary>
        /// Creates and returns a text material with the given color.
        /// </summary>
        public static TextMaterial<VECTOR2> CreateTextMaterial(double fontSize = 10d, string fontName = "Arial", RelativePositions anchor = RelativePositions.Center, FontStyles style = FontStyles.Normal, 
            FontWeights weight = FontWeights.Normal, LorsaRa.Common.Alignment horizontalAlignment = LorsaRa.Common.Alignment.Near, IColor color = null)
        {
            if (color == null)
            {
                color = Colors.White;
            }

            // The content box has zero size, uses the caller's anchor and horizontal alignment,
            // fixes vertical alignment to Near and padding to 0, and has no background.
            return new TextMaterial<VECTOR2>(fontName, fontSize, FontStretches.Normal, style, weight, TextDecorations.None, null, color, new ContentBox<VECTOR2>(Size2.Zero, anchor, horizontalAlignment, LorsaRa.Common.Alignment.Near, 0d, null));
        }

        /// <summary>
        /// Builds 8-point Arial text anchored at the south-west corner of its box, in the caller's
        /// color.
        /// </summary>
        public static TextMaterial<VECTOR2> CreatePageBorderTextMaterial(IColor color)
        {
            return new TextMaterial<VECTOR2>("Arial", 8d, FontStretches.Normal, FontStyles.Normal, FontWeights.Normal, TextDecorations.None, null, color, new ContentBox<VECTOR2>(Size2.Zero, RelativePositions.SouthWest));
        }

        /// <summary>
        /// Same as CreatePageBorderTextMaterial but at 6 points.
        /// </summary>
        public static TextMaterial<VECTOR2> CreatePageBorderSmallTextMaterial(IColor color)
        {
            return new TextMaterial<VECTOR2>("Arial", 6d, FontStretches.Normal, FontStyles.Normal, FontWeights.Normal, TextDecorations.None, null, color, new ContentBox<VECTOR2>(Size2.Zero, RelativePositions.SouthWest));
        }

        /// <summary>
        /// Builds a green fill at 0.4 opacity with a solid white 1-unit outline.
        /// CreateSelectorBoxOverlapMaterial differs only in using blue.
        /// </summary>
        public static SurfaceMaterial<VECTOR2> CreateSelectorBoxIntersectionMaterial()
        {
            return new SurfaceMaterial<VECTOR2>(SurfaceModes.Fill, new ColorBrush(Colors.Green, 0.4, true), MeshParameters2D, new CurveMaterial<VECTOR2>(1d, new ColorBrush(Colors.White), null, MeshParameters2D));
        }

        /// <summary>
        /// Builds a blue fill at 0.4 opacity with a white outline, the counterpart of the green
        /// intersection material.
        /// </summary>
        public static SurfaceMaterial<VECTOR2> CreateSelectorBoxOverlapMaterial()
        {
            return new SurfaceMaterial<VECTOR2>(SurfaceModes.Fill, new ColorBrush(Colors.Blue, 0.4, true), MeshParameters2D, new CurveMaterial<VECTOR2>(1d, new ColorBrush(Colors.White), null, MeshParameters2D));
        }

        /// <summary>
        /// Builds a wire-only surface at 0.8 opacity: red sRGB (254, 39, 18) when overheated, green
        /// (102, 176, 50) otherwise. The wire material is null.
        /// </summary>
        public static SurfaceMaterial<VECTOR2> CreateOverheatedMaterial(bool isOverheated)
        {
            // The color is given as sRGB byte components.
            ColorSRGB color = isOverheated ? new ColorSRGB(254, 39, 18) : new ColorSRGB(102, 176, 50);
            return new SurfaceMaterial<VECTOR2>(SurfaceModes.Wire, new ColorBrush(color, 0.8, true), MeshParameters2D, null);
        }

        /// <summary>
        /// Creates and returns the default 3D surface material.
        /// </summary>
        public static SurfaceMaterial<VECTOR3> CreateDefaultMaterial3D()
        {
            // This material does not use the shared MeshParameters3D. It builds its own mesher
            // with a count of 25 and adds normals to the surface output channels.
            ColorBrush fill = new ColorBrush(Colors.LightYellow);
            SimpleMesher3D simpleMesher = SimpleMesher3D.FixedCount(25, 1d);
            CurveMeshParameters<VECTOR3> curveMeshParameters = new CurveMeshParameters<VECTOR3>(simpleMesher, new ChannelSetDeclaration<VECTOR3>(CommonChannelsD3.Position), 100d);
            SurfaceMeshParameters<VECTOR3> surfaceMeshParameters = new SurfaceMeshParameters<VECTOR3>(simpleMesher, simpleMesher, new ChannelSetDeclaration<VECTOR3>(CommonChannelsD3.Position), 
                new ChannelSetDeclaration<VECTOR3>(CommonChannelsD3.Position, CommonChannelsD3.Normal), 100d);
            // The outline is gray at 0.75 opacity, so the light-yellow fill remains the dominant
            // color.
            CurveMaterial<VECTOR3> wire = new CurveMaterial<VECTOR3>(1d, new ColorBrush(Colors.Gray, 0.75, true), null, curveMeshParameters);
            return new SurfaceMaterial<VECTOR3>(SurfaceModes.Fill, fill, surfaceMeshParameters, wire);
        }

        /// <summary>
        /// Builds a 7-unit circle filled with the given color.
        /// </summary>
        public static PointMaterial<VECTOR2> CreateDefaultPointMaterial(IColor color)
        {
            return new PointMaterial<VECTOR2>(7d, PointMaterial<VECTOR2>.Shapes.Circle, new ColorBrush(color));
        }

        /// <summary>
        /// Returns the position of node among only those appearances whose tag matches the view,
        /// not among all appearances, or -1 when it is absent. For example, with tags [singleline
        /// A, cadsymbol B, singleline C] in the Scheme view, node C gives 1.
        /// </summary>
        public static int FindAppearanceIndex(Product product, ProjectView projectView, ISceneNode<VECTOR2> node)
        {
            string symbol = "cadsymbol";
            // Scheme maps to "singleline" and ThreePoleScheme to "multiline". Model and every
            // other view keep "cadsymbol", whereas ProjectViewToFileProvider throws for views it
            // does not list.
            if (projectView == ProjectView.Scheme)
            {
                symbol = "singleline";
            }
            else if (projectView == ProjectView.ThreePoleScheme)
            {
                symbol = "multiline";
            }

            int index = 0;
            foreach (SceneNodeAppearance<VECTOR2> appearance in product.Appearances.OfType<SceneNodeAppearance<VECTOR2>>())
            {
                // The static object.Equals call tolerates a null Tag. Appearances with a different
                // tag are skipped without advancing index.
                if (Equals(symbol, appearance.Tag))
                {
                    // Matching is by reference identity, so an equal but distinct node is not
                    // found.
                    if (ReferenceEquals(appearance.SceneNode, node))
                    {
                        return index;
                    }
                    index++;
                }
            }
            return -1;
        }

        /// <summary>
        /// Creates and returns the default 3D text material.
        /// </summary>
        public static TextMaterial<VECTOR3> CreateDefaultTextMaterial3D()
        {
            return new TextMaterial<VECTOR3>("Arial", 16d);
        }

        /// <summary>
        /// Component handling: Transforms and inserts the component at the index into project.
        /// </summary>
        public static void AddComponent(this Project.Project project, Transaction transaction, Product container, Product component, int index)
        {
            // The transaction argument is not validated here. It is only passed on to
            // ConvertAppearances.
            ValidationHelper.ValidateNonNullArgument(project, "project");
            ValidationHelper.ValidateNonNullArgument(container, "container");
            ValidationHelper.ValidateNonNullArgument(component, "component");

            // All remaining steps, including the insert, act on the result of CloneOrDefault and
            // not on the product the caller passed in.
            component = component.CloneOrDefault();
            component.RemoveTalratixGroups();
            // Appearances are converted for the component itself and then, when it has content,
            // for every item returned by AllContent.
            Core.Helper.ConvertAppearances(project, transaction, component, true);

            if (component.HasContent)
            {
                foreach (IItemQuantity<Product, double> pair in component.AllContent())
                {
                    Core.Helper.ConvertAppearances(project, transaction, pair.Item, true);
                }
            }
            // The component flag is set on the clone before insertion, so the inserted item
            // already carries it.
            component.SetValue(Core.Helper.IsComponentProperty, true);

            // The clone is wrapped as an item-quantity entry at the requested index of the
            // container's content.
            container.Content.Insert(index, LorsaRa.Common.Helper.One<Product, double>(component, false));

            // Each pair names a product and a count. The product is looked up and added Item2
            // times into the new component, not into the container. Each added sub-component goes
            // through this same method, so its own components set is expanded as well.
            List<Tuple<string, double>> list = component.Value<List<Tuple<string, double>>>(Core.Helper.ComponentsSetProperty);
            if (list != null)
            {
                foreach (Tuple<string, double> pair in list)
                {
                    // Names that the data source cannot resolve are skipped without error.
                    Product subComponent = DataSource.Instance.FindProduct(pair.Item1);
                    if (!subComponent.IsNull())
                    {
                        // Copy i is inserted at index i, so a set's copies land at the front of
                        // the component's content. With pairs (A, 1) then (B, 1), B ends up before
                        // A. A fractional count such as 1.5 gives two copies.
                        for (int i = 0; i < pair.Item2; i++)
                        {
                            AddComponent(project, transaction, component, subComponent, i);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Sets the component placeholders of the product and of all of its content.
        /// </summary>
        public static void SetsProductAndContentPlaceholders(Product product)
        {
            // A null product ends the recursion. Otherwise the product's own placeholders are set
            // before those of its content, depth first.
            if (product.IsNull()) return;

            product.SetsComponentPlaceholders();
            // When Content is null, the lifted comparison is false and the loop is skipped.
            if (product.Content?.Count > 0)
            {
                foreach (IItemQuantity<Product, double> pair in product.Content)
                {
                    SetsProductAndContentPlaceholders(pair.Item);
                }
            }
        }

        #endregion

        #region Helper methods

        /// <summary>
        /// Maps each listed view to its symbol tag, the same strings FindAppearanceIndex matches.
        /// Any other view throws.
        /// </summary>
        public static string ProjectViewToFileProvider(this ProjectView projectView)
        {
            switch (projectView)
            {
                case ProjectView.Model: return "cadsymbol";
                case ProjectView.ThreePoleScheme: return "multiline";
                case ProjectView.Scheme: return "singleline";
                default: throw new InvalidOperationException(string.Format("{0} is not valid value", projectView));
            }
        }

        public static ISceneNode<VECTOR2> ConvertTo2D(ISceneNode<VECTOR3> sceneNode, IColor color)
        {
            SceneNode<VECTOR2> result = null;
            // Disabled or hidden nodes return null, and callers skip them.
            if (!sceneNode.IsEnabled || !sceneNode.IsVisible)
            {
                return null;
            }
            // A node without a layer is treated as visible.
            ISceneNodeLayer layer = sceneNode.Layer;
            if (!layer.IsNull() && !layer.IsVisible)
            {
                return null;
            }
            // The first three checks compare exact runtime types, so a subclass of these node
            // types does not match them and falls through to the geometry check. The order of the
            // branches therefore decides how such a subclass is converted.
            if (sceneNode.GetType() == typeof(SceneNode<VECTOR3>))
            {
                result = new SceneNode<VECTOR2>();
            }
            else if (sceneNode.GetType() == typeof(D3Group))
            {
                result = new D2Group();
            }
            else if (sceneNode.GetType() == typeof(D3Text))
            {
                D3Text node2 = sceneNode as D3Text;
                // The text is converted with the caller's color replacing its own.
                TextMaterial<VECTOR2> material = ConvertMaterialTo2D(node2.Material, color) as TextMaterial<VECTOR2>;
                result = new D2Text(node2.Value, material);
            }
            else if (sceneNode is IGeometryNode<VECTOR3>)
            {
                // Geometry nodes need geometry that can collapse to 2D, otherwise an exception is
                // thrown. Their material goes through ConvertMaterialTo2D, which returns null for
                // solid curve materials.
                IGeometryNode<VECTOR3> node = (sceneNode as IGeometryNode<VECTOR3>);
                I2DCollapsible geometry = node.Geometry as I2DCollapsible;
                if (!geometry.IsNull())
                {
                    IMaterial2D material2 = ConvertMaterialTo2D(node.Material, color);
                    // The non-transformed equivalent is built because the node's own
                    // transformation is copied separately below and would otherwise be applied
                    // twice.
                    IGeometry2D temp = geometry.CreateNonTransformed2DEquivalent();
                    // Only polyline meshes are optimized, using the shared OptimizationParameters.
                    if (temp is POLYLINEMESH2D)
                    {
                        (temp as POLYLINEMESH2D).Optimize(OptimizationParameters);
                    }
                    result = new LorsaRa.Modelling.Scene.Nodes.D2.GeometryNode<IGeometry<VECTOR2>>(temp, material2);
                }
                else
                {
                    throw new InvalidOperationException(string.Format("Geometry is not I2DCollapsible : {0}.", node.Geometry.GetType().Name));
                }
            }

            // Any node type that matched no branch leaves result null and ends up here.
            if (result.IsNull())
            {
                throw new InvalidOperationException(string.Format("Unable to convert scene node to 2D. Scene node type : {0}.", sceneNode.GetType().FullName));
            }

            // The 3D matrix is reduced to 2D by the ConvertTo2D overload for transformations. Tag
            // and name are copied as well.
            if (!sceneNode.Transformation.IsNull())
            {
                result.SetTransformationFast(ConvertTo2D(sceneNode.Transformation));
            }
            result.SetTagFast(sceneNode.Tag);
            result.SetNameFast(sceneNode.Name);

            // Children are converted recursively with the same color. Hidden or disabled children
            // come back null and are dropped, so the 2D node can have fewer children than the
            // source.
            for (int m = 0; m < sceneNode.Children.Count; m++)
            {
                ISceneNode<VECTOR2> child = ConvertTo2D(sceneNode.Children[m], color);
                if (!child.IsNull())
                {
                    result.Children.Add(child);
                }
            }

            return result;
        }

        /// <summary>
        /// A null material gives null. A solid or styleless curve also gives null, while a dashed
        /// curve becomes a 1-unit curve in the given color with its dash style kept. Surface, point
        /// and any other material types throw.
        /// </summary>
        public static IMaterial2D ConvertMaterialTo2D(IMaterial3D material, IColor color)
        {
            if (material.IsNull())
            {
                return null;
            }

            if (material is CurveMaterial<VECTOR3>)
            {
                var typed = material as CurveMaterial<VECTOR3>;
                if (typed.Style == null || typed.Style == CurveDashStyles.Solid)
                {
                    return null;
                }
                return new CurveMaterial<VECTOR2>(1d, new ColorBrush(color), typed.Style, MeshParameters2D);
            }
            else if (material is TextMaterial<VECTOR3>)
            {
                var typed = material as TextMaterial<VECTOR3>;
                var box3D = typed.Box;
                // The 2D box keeps size, anchor, alignments and padding, but its background is
                // always dropped.
                var box2D = new ContentBox<VECTOR2>(box3D.Size, box3D.Anchor, box3D.HorizontalAlignment, box3D.VerticalAlignment, box3D.Padding, null);
                // The font settings are kept, while the caller's color replaces the text's own
                // color.
                return new TextMaterial<VECTOR2>(typed.Family, typed.Size, typed.Stretch, typed.Style, typed.Weight, typed.Decoration, null, color, box2D);
            }
            throw new InvalidOperationException("Unable to convert to 2d material: " + material.GetType().Name + ".");
        }

        /// <summary>
        /// Copies the 2x2 linear part from the upper-left of the 3D matrix and takes the
        /// translation from M41 and M42. Everything involving Z is discarded, so a 3D translation
        /// (5, 3, 7) becomes a 2D offset (5, 3). Any matrix type other than MatrixD3 throws.
        /// </summary>
        public static ITransformation<VECTOR2, double> ConvertTo2D(ITransformation<VECTOR3, double> transformation)
        {
            if (transformation.IsNull())
            {
                return null;
            }
            else if (transformation is MatrixD3)
            {
                MatrixD3 temp = (MatrixD3)transformation;
                var transformation_new = MatrixD2.Identity;
                transformation_new.M11 = temp.M11;
                transformation_new.M12 = temp.M12;
                transformation_new.M21 = temp.M21;
                transformation_new.M22 = temp.M22;
                transformation_new.M31 = temp.M41; //translation.X;
                transformation_new.M32 = temp.M42; //translation.Y;
                return transformation_new;
            }
            else
            {
                throw new InvalidOperationException(string.Format("Unable to convert to 2D transformation: {0}.", transformation.GetType().Name));
            }
        }

        /// <summary>
        /// Builds a 3D node tree from a 2D one. An unknown node type returns null at the top level,
        /// while an unknown child throws.
        /// </summary>
        public static ISceneNode<VECTOR3> ConvertTo3D(ISceneNode<VECTOR2> sceneNode)
        {
            ISceneNode<VECTOR3> result = null;
            if (sceneNode.GetType() == typeof(SceneNode<VECTOR2>))
            {
                result = new SceneNode<VECTOR3>();
            }
            else if (sceneNode is GroupNode<VECTOR2>)
            {
                result = new D3Group();
            }
            else if (sceneNode.GetType() == typeof(D2Text))
            {
                D2Text node2 = sceneNode as D2Text;
                TextMaterial<VECTOR3> material = ConvertTo3D(node2.Material) as TextMaterial<VECTOR3>;
                result = new D3Text(node2.Value, material);
            }
            else if (sceneNode is IGeometryNode<VECTOR2>)
            {
                IGeometryNode<VECTOR2> node = sceneNode as IGeometryNode<VECTOR2>;
                I3DExpandable geometry2 = node.Geometry as I3DExpandable;

                // The material is converted before the geometry is checked, so a hatched surface
                // keeps its converted surface material while its geometry is replaced below.
                IMaterial2D material2 = node.Material;
                IMaterial3D material3 = ConvertTo3D(material2);
                if (!geometry2.IsNull())
                {
                    // A surface filled with a hatch brush is turned into a polyline mesh. The
                    // hatch lines and the geometry's own mesh are written into the same mesh,
                    // which then takes the place of the original geometry.
                    if (material2 is SurfaceMaterial<VECTOR2> && (material2 as SurfaceMaterial<VECTOR2>).Fill is HatchBrush)
                    {
                        HatchBrush hatch = (material2 as SurfaceMaterial<VECTOR2>).Fill as HatchBrush;
                        var polylineMesh = new POLYLINEMESH2D(new List<VECTOR2>(), new List<IndexPolyline>());
                        HatchGeometryNodeViewer.CreateHatchGeometry(geometry2 as IGeometry2D, polylineMesh, hatch);
                        (geometry2 as IMeshable<ISurfaceMeshParameters<VECTOR2>, VECTOR2>).Mesh(polylineMesh, Helper.MeshParameters2D);
                        geometry2 = polylineMesh;
                    }
                    result = NodesHelper.Node3D(geometry2.CreateNonTransformed3DEquivalent(), material3);
                }
                else
                {
                    throw new InvalidOperationException(string.Format("Geometry is not I3DExpandable : {0}.", node.Geometry.GetType().Name));
                }
            }
            else
            {
                return null;
            }

            if (!sceneNode.Transformation.IsNull())
            {
                // Only the tag is copied here. The node's name is not carried into 3D.
                result.Transformation = ConvertTo3D(sceneNode.Transformation);
            }

            result.Tag = sceneNode.Tag;

            // Unlike ConvertTo2D, a child that cannot be converted is not skipped: it throws.
            foreach (ISceneNode<VECTOR2> node2 in sceneNode.Children)
            {
                ISceneNode<VECTOR3> temp = ConvertTo3D(node2);
                if (temp.IsNull())
                {
                    throw new InvalidOperationException(string.Format("Unable to convert to 3d node: {0}.", node2.GetType().Name));
                }

                result.Children.Add(temp);
            }

            return result;
        }

        /// <summary>
        /// Converts a 2D material to its 3D counterpart, always using MeshParameters3D for the mesh
        /// settings.
        /// </summary>
        public static IMaterial3D ConvertTo3D(IMaterial2D material)
        {
            var defaultFill = new ColorBrush(Colors.White);

            // A null material becomes a 1-unit white curve. As a result, a surface with no wire
            // still gets a white 3D wire.
            if (material.IsNull())
            {
                return new CurveMaterial<VECTOR3>(1d, defaultFill, null, MeshParameters3D);
            }

            if (material is SurfaceMaterial<VECTOR2>)
            {
                var surfaceMaterial = material as SurfaceMaterial<VECTOR2>;
                var wire = ConvertTo3D(surfaceMaterial.Wire) as CurveMaterial<VECTOR3>;
                // The mode and fill brush are reused as they are. The wire is converted through
                // this same method, including the null-to-white fallback.
                return new SurfaceMaterial<VECTOR3>(surfaceMaterial.Mode, surfaceMaterial.Fill, MeshParameters3D, wire);
            }
            else if (material is CurveMaterial<VECTOR2>)
            {
                var typed = material as CurveMaterial<VECTOR2>;
                // Thickness, fill and dash style are all kept.
                return new CurveMaterial<VECTOR3>(typed.Thickness, typed.Fill, typed.Style, MeshParameters3D);
            }
            else if (material is TextMaterial<VECTOR2>)
            {
                var typed = material as TextMaterial<VECTOR2>;
                var box2D = typed.Box;
                // The background is converted through this method too. A null background becomes a
                // curve material, which the as-cast turns into null, so the 3D box then has no
                // background.
                var box3D = new ContentBox<VECTOR3>(box2D.Size, box2D.Anchor, box2D.HorizontalAlignment, box2D.VerticalAlignment, box2D.Padding, ConvertTo3D(box2D.Background) as SurfaceMaterial<VECTOR3>);
                return new TextMaterial<VECTOR3>(typed.Family, typed.Size, typed.Stretch, typed.Style, typed.Weight, typed.Decoration, null, typed.Color, box3D);
            }
            else if (material is PointMaterial<VECTOR2>)
            {
                var typed = material as PointMaterial<VECTOR2>;
                // The shape is cast by its underlying enum value. The fill is always white,
                // whatever the 2D fill was.
                return new PointMaterial<VECTOR3>(typed.Size, (PointMaterial<VECTOR3>.Shapes)typed.Shape, defaultFill);
            }

            throw new InvalidOperationException(string.Format("Unable to convert to 3d material: {0}.", material.GetType().Name));
        }

        /// <summary>
        /// Copies the 2x2 linear part into the upper-left of a 3D identity matrix. The 2D offset is
        /// then applied through Translate with Z set to 0, rather than by writing the translation
        /// entries directly. Any matrix type other than MatrixD2 throws.
        /// </summary>
        public static ITransformation<VECTOR3, double> ConvertTo3D(ITransformation<VECTOR2, double> transformation)
        {
            if (transformation.IsNull())
            {
                return null;
            }
            else if (transformation is MatrixD2)
            {
                MatrixD2 temp = (MatrixD2)transformation;
                var transformation_new = MatrixD3.Identity;
                transformation_new.M11 = temp.M11;
                transformation_new.M12 = temp.M12;
                transformation_new.M21 = temp.M21;
                transformation_new.M22 = temp.M22;
                transformation_new.Translate(new VECTOR3(temp.Offset, 0d));
                return transformation_new;
            }
            else
            {
                throw new InvalidOperationException(string.Format("Unable to convert to 3D transformation: {0}.", transformation.GetType().Name));
            }
        }

        #endregion

        #region Specific helper methods

        /// <summary>
        /// Yields width, height and depth in that order. Each enumeration runs the iterator again
        /// from the start.
        /// </summary>
        public static IEnumerable<IProperty> CabinetDimensionsProperties
        {
            get
            {
                yield return SwitchgearItem.WidthProperty;
                yield return SwitchgearItem.HeightProperty;
                yield return SwitchgearItem.DepthProperty;
            }
        }
        /// <summary>
        /// Yields the underlying property of each delivery address definition: address, contact
        /// person and phone number, in that order.
        /// </summary>
        public static IEnumerable<IProperty> DeliveryAddressProperties
        {
            get
            {
                yield return Core.Helper.DeliveryAddressProperty.Property;
                yield return Core.Helper.DeliveryAddressContactPersonProperty.Property;
                yield return Core.Helper.DeliveryAddressPhoneNumberProperty.Property;
            }
        }

        /// <summary>
        /// Yields the ambient minimum and maximum first, then the maximum temperature and the
        /// maximum temperature rise.
        /// </summary>
        public static IEnumerable<IProperty> TemperatureCalculationDataReportProperties
        {
            get
            {
                yield return CalculationData.MinAmbientTemperatureProperty;
                yield return CalculationData.MaxAmbientTemperatureProperty;

                yield return CalculationData.MaxTemperatureProperty;
                yield return CalculationData.MaxTemperatureRiseProperty;
            }
        }

        public static IEnumerable<IProperty> TemperatureCalculationDataReportProperties2
        {
            get
            {
                yield return CalculationData.PlacementProperty;
                yield return CalculationData.AssumedLoadingFactorProperty;
                yield return CalculationData.MainFuseProperty;
                yield return CalculationData.ComponentPowerLossSumProperty;
                yield return CalculationData.RemainingPowerLossCapacityProperty;
                yield return CalculationData.AdditionalPowerLossProperty;
                // The last entry is the norm list property reached through the cabinet property,
                // not a property of the calculation data itself.
                yield return CalculationData.CabinetProperty.SubProperty(Core.Helper.NormListProperty.Property);
            }
        }

        #endregion
    }
}
