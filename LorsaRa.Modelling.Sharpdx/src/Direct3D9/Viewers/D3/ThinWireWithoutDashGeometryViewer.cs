/*
 * Draws curves and surfaces as thin lines, turning each geometry into polylines and writing every
 * segment as two vertices of a line list with no index buffer. CreateGeometryMesh chooses the
 * polyline conversion, GetGeometryData sizes and fills a pooled vertex buffer, SetData uploads
 * per-pass camera matrices, and UpdateParametersBlock sets each mesh's world matrix and color.
 * Thickness changes are reported as needing a refresh.
 */
using LorsaRa.Math.LinearAlgebra;
using LorsaRa.Math.LinearAlgebra.Geometry;
using LorsaRa.Math.LinearAlgebra.Geometry.Channels;
using LorsaRa.Math.LinearAlgebra.Geometry.D3;
using IGeometry = LorsaRa.Math.LinearAlgebra.Geometry.IGeometry;
using LorsaRa.Modelling.Materials;
using LorsaRa.Modelling.Scene.Materials;
using LorsaRa.Modelling.Scene.Viewers;
using LorsaRa.Modelling.Sharpdx.Direct3D9.Views;
using System.ComponentModel;
using SDX = SharpDX;

namespace LorsaRa.Modelling.Sharpdx.Direct3D9.Viewers.D3;


public class ThinWireWithoutDashGeometryViewer : WireGeometryViewer<Vector3>
{
    /// <summary>
    /// Each vertex carries a position, a per-point float weight and polygon normal data, in the
    /// order the effect expects.
    /// </summary>
    private static readonly VertexDeclaration _vertexDeclaration = new(
        Sharpdx.Helper.PositionsElement,
        new VertexElement<float, float>("", ElementUsage.BlendWeight, ChannelBind.Points, Sharpdx.Helper.GetBytes),
        new VertexElement<Vector3, SDX.Mathematics.Interop.RawVector3>("PolygonNormals", ElementUsage.Normal, ChannelBind.Polygon, Sharpdx.Helper.GetBytesAsFloats),
        new VertexElement<Vector3, SDX.Mathematics.Interop.RawVector3>("PolygonNormals", ElementUsage.Normal, ChannelBind.Polygon, Sharpdx.Helper.GetBytesAsFloats));

    public ThinWireWithoutDashGeometryViewer(string effectPath, int sortOrder, bool useWithTransparency) : base(_vertexDeclaration, effectPath, sortOrder, useWithTransparency) { }

    public override void SetData(SDX.Direct3D9.Device device, SDX.Direct3D9.Effect effect, SceneViewer<Vector3> sceneViewer, int pass)
    {
        base.SetData(device, effect, sceneViewer, pass);
        // A perspective projection has zero in M44, while an orthographic one has one, so the
        // effect receives 1 only for perspective.
        effect.SetValue(Helper.IsPerspectiveHandle, sceneViewer.SharpDXProjection.M44 == 0 ? 1 : 0);
        effect.SetValue(Helper.ViewHandle, sceneViewer.SharpDXView);
        effect.SetValue(Helper.ProjectionHandle, sceneViewer.SharpDXProjection);
        effect.SetValue(Helper.IsPerspectiveHandle, sceneViewer.SharpDXProjection.M44 == 0 ? 1 : 0);
    }

    public override void UnsetData(SDX.Direct3D9.Device device, SDX.Direct3D9.Effect effect, SceneViewer<Vector3> sceneViewer)
    {
        base.UnsetData(device, effect, sceneViewer);
    }

    public override bool OnMaterialPropertyChanged(PropertyChangedEventArgs e)
    {
        // Returns true when the curve thickness changed; otherwise the base class decides.
        return (e.PropertyName == nameof(CurveMaterial<Vector3>.Thickness)) || base.OnMaterialPropertyChanged(e);
    }

    public override void UpdateParametersBlock(Mesh<Vector3> mesh, SDX.Direct3D9.Effect effect)
    {
        // Meshes whose material is not a curve material with a solid color brush return early, so
        // no world matrix or color is set for them.
        if (((mesh.Material as CurveMaterial<Vector3>)?.Brush() as ColorBrush) is not ColorBrush brush)
            return;

        var color = Sharpdx.Helper.ToSharpDXColor(brush.Color);
        // The brush opacity replaces the alpha of the converted color.
        color.A = (float)brush.Opacity;

        effect.SetValue(Helper.WorldHandle, GetTransformation(mesh));
        effect.SetValue(Helper.ColorHandle, color);
    }

    public static PolylineMesh? CreateGeometryMesh(IGeometry geometry, IMeshParameters<Vector3> meshParameters)
    {
        PolylineMesh? geometryMesh;

        // A geometry that is already a polyline mesh is returned unchanged and skips
        // ApplyTransformation.
        if (geometry is PolylineMesh polylineMesh)
            return polylineMesh;

        // The parameter type must match the geometry kind; a surface with curve parameters, or any
        // other pairing, ends in NotSupportedException.
        if (geometry is IMeshable<ISurfaceMeshParameters<Vector3>?, Vector3> surface && meshParameters is ISurfaceMeshParameters<Vector3> surfacMeshParameters)
            geometryMesh = surface.ToPolylines(surfacMeshParameters);
        else if (geometry is IMeshable<ICurveMeshParameters<Vector3>?, Vector3> curve && meshParameters is ICurveMeshParameters<Vector3> curveMeshParameters)
            geometryMesh = curve.ToPolylines(curveMeshParameters);
        else
            throw new System.NotSupportedException();

        geometryMesh.ApplyTransformation(false);
        return geometryMesh;
    }

    protected override void GetGeometryData(IGeometry geometry,
        IMaterial<Vector3> material,
        IMeshParameters<Vector3> meshParameters,
        ISceneViewer<Vector3> sceneViewer,
        out byte[] vertices,
        out int usedVerticesLength,
        out byte[] indices,
        out int usedIndicesLength,
        out int singleIndexSize,
        out SDX.Direct3D9.PrimitiveType primitiveType)
    {
        var geometryMesh = CreateGeometryMesh(geometry, meshParameters);

        var count = 0;
        // A polyline of n points has n - 1 segments, and ones with fewer than two points add
        // nothing; for example, children of 3, 1 and 5 points give 2 + 0 + 4 = 6 segments.
        for (var i = 0; i < geometryMesh.ChildrenIndexes.Count; i++)
        {
            if (geometryMesh.ChildrenIndexes[i].Count > 1)
                count += geometryMesh.ChildrenIndexes[i].Count - 1;
        }


        // Each segment needs two vertices, so 6 segments take 12 vertex strides of bytes.
        usedVerticesLength = count * Sharpdx.Helper.SimpleWireVertex3DStride * 2;

        // The pool may hand back a larger array, so only usedVerticesLength bytes are meaningful.
        vertices = System.Buffers.ArrayPool<byte>.Shared.Rent(usedVerticesLength);
        Sharpdx.Helper.UpdateThinWireWithDashGeometryPoints3D(geometryMesh, vertices);

        // A line list reads the vertex pairs directly, so no index data is produced.
        indices = null!;
        usedIndicesLength = 0;
        singleIndexSize = 0;
        primitiveType = SDX.Direct3D9.PrimitiveType.LineList;
    }
}
