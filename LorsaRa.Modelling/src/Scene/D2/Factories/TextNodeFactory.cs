/*
 * Creates 2D text nodes: one confirmed point places the node by a translation, and the node takes
 * its text from Value and a fresh material from CreateMaterial. It offers no manipulation handles
 * and no geometry, so no handles are ever reported as updated.
 */
using System.Collections.Generic;
using LorsaRa.Common.StateMachine;
using LorsaRa.Math.LinearAlgebra;
using LorsaRa.Math.LinearAlgebra.Geometry;
using LorsaRa.Math.LinearAlgebra.Geometry.D2;
using LorsaRa.Modelling.Scene.Factories;
using LorsaRa.Modelling.Scene.Nodes;
using LorsaRa.Modelling.Scene.Nodes.D2;

namespace LorsaRa.Modelling.Scene.D2.Factories
{
    public class TextNodeFactory : Scene.Factories.TextNodeFactory<Vector2>
    {
        public TextNodeFactory() : base()
        { }

        public override string Id
        {
            get { return "Text"; }
        }

        public sealed override ISceneNode<Vector2> CreateObject()
        {
            // Without a material delegate no node is built and null is returned.
            if (CreateMaterial == null)
                return null;

            return new TextNode(Value, CreateMaterial());
        }

        protected override void PointConfirmed(Vector2 point)
        {
            base.PointConfirmed(point);

            // Only the first confirmation positions the node; the point becomes its translation.
            if (StateMachine.State == BeginState)
            {
                EditedNode.Transformation = MatrixD2.Translation(point);
            }
        }

        protected override void CreateManipulationNodes(ISceneNode<Vector2> manipulatedNode, List<ISceneNode<Vector2>> manipulationNodes, out IGeometry<Vector2> geometry)
        {
            // Text has no editable geometry here, so callers receive null.
            geometry = null;
        }

        protected override bool UpdateManipulationNodes(ISceneNode<Vector2> manipulatedNode, IGeometry<Vector2> geometry, List<ISceneNode<Vector2>> manipulationNodes)
        {
            // Always reports that no handles changed.
            return false;
        }

        protected override void CreateManipulationNodes(ISceneNode<Vector2> manipulatedNode, List<ISceneNode<Vector2>> manipulationNodes, IGeometry<Vector2> geometry)
        { }
    }
}
