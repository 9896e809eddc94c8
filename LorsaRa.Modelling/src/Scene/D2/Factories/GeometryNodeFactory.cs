/*
 * Specialises the shared geometry node factory to Vector2 geometry, so a concrete factory supplies
 * only the geometry steps while Nodes.Helper.Node2D builds the node.
 */
using LorsaRa.Math.LinearAlgebra;
using LorsaRa.Math.LinearAlgebra.Geometry;
using LorsaRa.Modelling.Scene.Factories;
using LorsaRa.Modelling.Scene.Materials;
using LorsaRa.Modelling.Scene.Nodes;

namespace LorsaRa.Modelling.Scene.D2.Factories
{
    public abstract class GeometryNodeFactory<G> : Scene.Factories.GeometryNodeFactory<G, Vector2> where G : class, IModellingGeometry<Vector2>
    {
        protected GeometryNodeFactory()
        {
        }

        protected override GeometryNode<G, Vector2> CreateGeometryNode(G geometry, IMaterial<Vector2> material)
        {
            return Nodes.Helper.Node2D(geometry,material);
        }
    }
}
