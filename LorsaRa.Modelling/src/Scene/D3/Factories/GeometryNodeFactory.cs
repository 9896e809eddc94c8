/*
 * Specialises the generic geometry node factory for 3D geometry. Nodes are built through the 3D
 * node helper, and derived factories can snap the cursor onto a plane, which also updates the
 * editor's stored position.
 */
using LorsaRa.Math.LinearAlgebra;
using LorsaRa.Math.LinearAlgebra.Geometry;
using LorsaRa.Math.LinearAlgebra.Geometry.D3;
using LorsaRa.Modelling.Scene.Nodes;

namespace LorsaRa.Modelling.Scene.D3.Factories
{
	public abstract class GeometryNodeFactory<G>
	       : LorsaRa.Modelling.Scene.Factories.GeometryNodeFactory<G, Vector3>
	      where G : class, Math.LinearAlgebra.Geometry.D3.IGeometry
	{
		protected GeometryNodeFactory()
		{
		}

		protected override GeometryNode<G, Vector3> CreateGeometryNode(G geometry, Materials.IMaterial<Vector3> material)
		{
			return Nodes.Helper.Node3D<G>(geometry, material);
		}

        /// <summary>
        /// Projects the cursor position, taken relative to the node being created, onto the plane
        /// and records it as the editor position before returning it.
        /// </summary>
        protected Vector3 ProjectCursorPositionToPlane(Plane plane)
        {
            var pos = plane.ProjectPointOnPlane(CursorPositionRelativeToCreatedNode());

            EditorData.SetPosition(pos);

            return pos;
        }
	}
}
