/*
 * Abstract base for drawing geometry as wire lines. GetGeometryAndMaterial takes the geometry from
 * a mesh node view and swaps a surface material for its wire CurveMaterial, asking the scene view
 * mode for one when none is set. Mesh parameters still come from the original material.
 * IsCompatible then filters on curve validity or border mode, wire mode, matching depth test
 * between viewer and wire fill, and whether the geometry can be meshed with the material's
 * parameter kind. UpdateIndices picks two or four bytes per index.
 */
using System.Buffers;
using LorsaRa.Math;
using LorsaRa.Math.LinearAlgebra;
using LorsaRa.Math.LinearAlgebra.Geometry;
using LorsaRa.Modelling.Materials;
using LorsaRa.Modelling.Scene.Materials;
using LorsaRa.Modelling.Scene.Viewers;
using LorsaRa.Modelling.Scene.Views;
using LorsaRa.Modelling.Sharpdx.Direct3D9.Views;
using SharpDX.Direct3D9;
using Device = SharpDX.Direct3D9.Device;
using Effect = SharpDX.Direct3D9.Effect;
using PrimitiveType = SharpDX.Direct3D9.PrimitiveType;
using VertexDeclaration = LorsaRa.Modelling.Scene.Viewers.VertexDeclaration;

namespace LorsaRa.Modelling.Sharpdx.Direct3D9.Viewers
{
    public abstract class WireGeometryViewer<V> : GeometryViewer<V>
        where V : struct, IVector<V, double>
    {
        protected WireGeometryViewer(VertexDeclaration vertexDeclaration, string effectPath, int sortOrder, bool useWithTransparency)
            : base(vertexDeclaration, effectPath, sortOrder, useWithTransparency) { }


        #region Overrides of GeometryViewer<IVector>

        protected override void GetGeometryAndMaterial(ISceneNodeView<V> view, out IGeometry geometry, out IMaterial<V> material, out IMeshParameters<V> meshParameters)
        {
            GeometryNodeView<Mesh<V>, V> geometryNodeView = view as GeometryNodeView<Mesh<V>, V>;

            if (geometryNodeView != null)
            {
                geometry = geometryNodeView?.Geometry;
                material = geometryNodeView?.ActualMaterial;
                IMaterial<V> actualMaterial = material;

                // Mesh parameters are taken from the node's own material before it is replaced by
                // the wire material below.
                meshParameters = actualMaterial == null ?
                    null : Modelling.Scene.Materials.Helper.MeshParameters(actualMaterial);

                if (material is SurfaceMaterial<V> surfaceMaterial)
                {
                    CurveMaterial<V> wire = surfaceMaterial.Wire;

                    if (wire == null)
                        view.SceneViewer.SceneViewMode.CreateCurveMaterial(view, surfaceMaterial, ref wire);

                    material = wire;
                }
            }
            else
            {
                geometry = null;
                meshParameters = null;
                material = null;
            }
        }

        protected override bool IsCompatible(IGeometry<V> geometry, IMaterial<V> material)
        {
            if (!base.IsCompatible(geometry, material))
                return false;

            // Curves must be valid, and other geometry with a border mode must be in a border
            // mode; geometry of neither kind passes this step.
            if (geometry is ICurve<V>)
            {
                if (!((ICurve<V>)geometry).IsValidCurve)
                    return false;
            }
            else
            if (geometry is IGeometryWithBorderMode)
            {
                if (!((IGeometryWithBorderMode)geometry).Mode.IsBorder())
                    return false;
            }

            CurveMaterial<V> wire = material as CurveMaterial<V>;

            if (wire == null)
            {
                SurfaceMaterial<V> surfaceMaterial = material as SurfaceMaterial<V>;

                if (surfaceMaterial != null)
                {
                    if (!surfaceMaterial.Mode.IsWire())
                        return false;

                    wire = surfaceMaterial.Wire;
                }
            }
            
            // The depth test on the viewer and on the wire fill must agree. A depth-testing viewer
            // also accepts a missing wire, while a viewer without depth test needs a wire whose
            // fill has it off too.
            if (EnableDepthTest)
            {
                if (wire != null && !wire.Fill.EnableDepthTest)
                    return false;
            }
            else
            {    
                if (wire == null || wire.Fill.EnableDepthTest)
                    return false;
            }

            // Here mesh parameters are read from the material passed in, which may be the wire or
            // the surface material.
            IMeshParameters<V> meshParameters = Modelling.Scene.Materials.Helper.MeshParameters(material);

            if (geometry is IMeshable<ISurfaceMeshParameters<V>, V> && (meshParameters is ISurfaceMeshParameters<V>))
                return true;

            if (geometry is IMeshable<ICurveMeshParameters<V>, V> && (meshParameters is ICurveMeshParameters<V>))
                return true;

            return false;
        }

        #endregion

        protected static void UpdateIndices(int indexCount, int vertexOffset, out byte[] indices, out int usedIndicesLength, out int singleIndexSize)
        {
            // Two-byte indices are used while indexCount plus offset stays below 65535. For
            // example, 30000 indices at offset 40000 sum to 70000, so four-byte indices are used
            // and usedIndicesLength is 120000.
            if (indexCount + vertexOffset < ushort.MaxValue)
            {
                singleIndexSize = 2;
                usedIndicesLength = indexCount * 2;

                indices = ArrayPool<byte>.Shared.Rent(usedIndicesLength);
                Sharpdx.Helper.FillWireTriangleIndicesAsShorts(indexCount, vertexOffset, indices);
            }
            else
            {
                singleIndexSize = 4;
                usedIndicesLength = indexCount * 4;

                indices = ArrayPool<byte>.Shared.Rent(usedIndicesLength);
                Sharpdx.Helper.FillWireTriangleIndicesAsInts(indexCount, vertexOffset, indices);
            }
        }
    }
}
