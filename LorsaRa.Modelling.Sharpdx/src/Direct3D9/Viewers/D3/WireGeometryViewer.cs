/*
 * Draws 3D curves, surface outlines and polyline meshes as wires with a width, a color and a dash
 * pattern. Geometry is turned into a polyline mesh. Each counted segment vertex then expands into
 * four wire vertices and six indices, drawn as a triangle list. SetData must run before drawing:
 * it publishes view, projection, a perspective flag, the dash ratio and the control size, and it
 * turns culling off. UnsetData afterwards restores culling to the scene's default.
 * UpdateParametersBlock supplies the color, world transform, half width and dash texture for each
 * mesh.
 */
using System;
using LorsaRa.Math.LinearAlgebra;
using LorsaRa.Math.LinearAlgebra.Geometry;
using LorsaRa.Math.LinearAlgebra.Geometry.Channels;
using LorsaRa.Math.LinearAlgebra.Geometry.D3;
using IGeometry = LorsaRa.Math.LinearAlgebra.Geometry.IGeometry;
using LorsaRa.Modelling.Scene.Materials;
using LorsaRa.Modelling.Scene.Viewers;
using LorsaRa.Modelling.Sharpdx.Direct3D9.Viewers;
using SharpDX.Direct3D9;
using VertexDeclaration = LorsaRa.Modelling.Scene.Viewers.VertexDeclaration;

namespace LorsaRa.Modelling.Sharpdx.Direct3D9.Viewers.D3
{
    /// <summary>
    /// This viewer calculates GPU data and uses this data to draw wires.
    /// </summary>
    public class WireGeometryViewer : WireGeometryViewer<Vector3>
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        public WireGeometryViewer(string effectPath, int sortOrder, bool useWithTransparency)
            : base(_vertexDeclaration, effectPath, sortOrder, useWithTransparency)
        {
            DashLengthRatio = 1;
        }

        /// <summary>
        /// Gets or sets ratio of dash length to gaps between dashes.
        /// By default dash length and gap equal to each other and ratio equal one.
        /// </summary>
        public float DashLengthRatio { get; set; }

        /// <summary>
        /// This layout goes to the base viewer: two positions, three single-float color-usage
        /// elements bound to points, and two polygon normals. The vertex bytes themselves are
        /// written by UpdateWireGeometryPoints3D using WireVertex3DStride.
        /// </summary>
        private static readonly VertexDeclaration _vertexDeclaration
            = new VertexDeclaration(new IVertexElement[]
            {
                LorsaRa.Modelling.Sharpdx.Helper.PositionsElement,
                LorsaRa.Modelling.Sharpdx.Helper.PositionsElement,
                new VertexElement<float, float>(string.Empty, ElementUsage.Color,
                    ChannelBind.Points, LorsaRa.Modelling.Sharpdx.Helper.GetBytes),
                new VertexElement<float, float>(string.Empty, ElementUsage.Color,
                    ChannelBind.Points, LorsaRa.Modelling.Sharpdx.Helper.GetBytes),
                new VertexElement<float, float>(string.Empty, ElementUsage.Color,
                    ChannelBind.Points, LorsaRa.Modelling.Sharpdx.Helper.GetBytes),
                new VertexElement<Vector3, SharpDX.Mathematics.Interop.RawVector3>("PolygonNormals",
                    ElementUsage.Normal, 
                    ChannelBind.Polygon, LorsaRa.Modelling.Sharpdx.Helper.GetBytesAsFloats),
                new VertexElement<Vector3, SharpDX.Mathematics.Interop.RawVector3>("PolygonNormals",
                    ElementUsage.Normal,
                    ChannelBind.Polygon, LorsaRa.Modelling.Sharpdx.Helper.GetBytesAsFloats),
            });

        public override void SetData(Device device, Effect effect, SceneViewer<Vector3> sceneViewer, int pass)
        {
            base.SetData(device, effect, sceneViewer, pass);
            // A perspective projection has M44 equal to 0 and an orthographic one has 1. The flag
            // is therefore 1 when the projection is perspective and 0 otherwise.
            effect.SetValue(Helper.IsPerspectiveHandle, sceneViewer.SharpDXProjection.M44 != 0 ? 0 : 1);
            effect.SetValue(Helper.ViewHandle,
                sceneViewer.SharpDXView);
            effect.SetValue(Helper.ProjectionHandle, 
                sceneViewer.SharpDXProjection);
            effect.SetValue(Helper.DashLengthRatioHandle, DashLengthRatio);
            var size = sceneViewer.SharpDXControl.Size;
            // Only X and Y carry the control's width and height; Z keeps its default of 0.
            effect.SetValue(Helper.SizeHandle, new SharpDX.Mathematics.Interop.RawVector3()
            {
                X = (float)size.Width,
                Y = (float)size.Height,
            });
            // Culling is switched off so triangles are drawn whichever way they wind; UnsetData
            // switches it back.
            device.SetRenderState(RenderState.CullMode, Cull.None);
        }
        public override void UnsetData(Device device, Effect effect, SceneViewer<Vector3> sceneViewer)
        {
            base.UnsetData(device, effect, sceneViewer);
            // The cull mode comes from the scene viewer's default settings, not from a value saved
            // in SetData.
            device.SetRenderState(RenderState.CullMode, sceneViewer.DefaultSettings.Cull);
        }

        protected override void GetGeometryData(IGeometry geometry,
            IMaterial<Vector3> material,
            IMeshParameters<Vector3> meshParameters,
            Scene.Viewers.ISceneViewer<Vector3> sceneViewer, out byte[] vertices,
            out int usedVerticesLength, out byte[] indices,
            out int usedIndicesLength, out int singleIndexSize,
            out PrimitiveType primitiveType)
        {
            // This calls the thin-wire viewer's CreateGeometryMesh, not the one declared in this
            // class.
            var polylineMesh = ThinWireWithoutDashGeometryViewer.CreateGeometryMesh(geometry, meshParameters);
            int totalSegmentsVerticesCount = LorsaRa.Modelling.Sharpdx.Helper.GetSegmentVerticesCount(polylineMesh);
            // Each counted vertex gets four wire vertices. For example, a count of 10 gives 40
            // vertices, taking 40 times WireVertex3DStride bytes.
            usedVerticesLength = totalSegmentsVerticesCount * LorsaRa.Modelling.Sharpdx.Helper.WireVertex3DStride * 4;
            vertices = System.Buffers.ArrayPool<byte>.Shared.Rent(usedVerticesLength);
            LorsaRa.Modelling.Sharpdx.Helper.UpdateWireGeometryPoints3D(polylineMesh, vertices);
            // Six indices per counted vertex are the two triangles of one quad, so a count of 10
            // requests 60 indices starting at 0.
            UpdateIndices(totalSegmentsVerticesCount * 6, 0,
                out indices, out usedIndicesLength, out singleIndexSize);
            primitiveType = PrimitiveType.TriangleList;
        }
        /// <summary>
        /// The checks run in order, so geometry that is meshable both as a surface and as a curve
        /// takes the surface path. Unsupported geometry throws NotSupportedException instead of
        /// returning null.
        /// </summary>
        public static PolylineMesh CreateGeometryMesh(IGeometry<Vector3> geometry, IMeshParameters<Vector3> meshParameters)
        {
            if (geometry is PolylineMesh)
            {
                return geometry as PolylineMesh;
            }
            else if (geometry is IMeshable<ISurfaceMeshParameters<Vector3>, Vector3>)
            {
                return (geometry as IMeshable<ISurfaceMeshParameters<Vector3>, Vector3>)
                    .ToPolylines(meshParameters as ISurfaceMeshParameters<Vector3>);
            }
            else if (geometry is IMeshable<ICurveMeshParameters<Vector3>, Vector3>)
            {
                return (geometry as IMeshable<ICurveMeshParameters<Vector3>, Vector3>)
                    .ToPolylines(meshParameters as ICurveMeshParameters<Vector3>);
            }
            else
            {
                throw new NotSupportedException();
            }
        }
        public override void UpdateParametersBlock(Views.Mesh<Vector3> mesh, Effect effect)
        {
            // Only a curve material whose brush is a ColorBrush is handled. For any other material
            // the method returns before setting anything.
            if (!((mesh.Material is CurveMaterial<Vector3> curveMaterial
                    ? Scene.Materials.Helper.Brush(curveMaterial) : null) is LorsaRa.Modelling.Materials.ColorBrush colorBrush))
                    return;
            var rawColor = colorBrush.Color.ToSharpDXColor();
            // The brush opacity overwrites the color's own alpha.
            rawColor.A = (float)colorBrush.Opacity;
            effect.SetValue(Helper.WorldHandle, GetTransformation(mesh));
            effect.SetValue(Helper.ColorHandle, rawColor);
            // The pattern length stays 1 for a material with no style. When a style is set, its
            // DashesSum value is used.
            float pattern = 1f;
            if ((mesh.Material as CurveMaterial<Vector3>).Style != null)
            {
                pattern = (mesh.Material as CurveMaterial<Vector3>).Style.DashesSum();
            }
            // The style, which is null when none is set, is passed to the texture helper as is.
            var texture = Helper.GetLineDashTexture(
                (mesh.SceneNodeView.SceneViewer.RenderWindowHost as SharpDXControl),
                (mesh.Material as CurveMaterial<Vector3>).Style);
            effect.SetTexture(Helper.DashTextureHandle, texture);
            // The effect receives half the thickness; for example, a thickness of 3 becomes 1.5.
            effect.SetValue(Helper.HalfLineWidthHandle,
                (float)((mesh.Material as CurveMaterial<Vector3>).Thickness / 2d));
            effect.SetValue(Helper.PatternLengthHandle, pattern);
        }
    }
}
