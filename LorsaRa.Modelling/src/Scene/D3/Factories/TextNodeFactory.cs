/*
 * Creates 3D text nodes. CreateObject builds a TextNode from the current value and a new material,
 * or returns null when no material factory is set. On the first confirmed point the node is
 * oriented so its Z axis follows the cursor normal and is moved to the editor position. No
 * manipulation nodes or geometry are produced, so a created text node has no drag handles.
 */
using System.Collections.Generic;

using LorsaRa.Math.LinearAlgebra;
using LorsaRa.Math.LinearAlgebra.Geometry;
using LorsaRa.Modelling.Scene.Nodes;
using LorsaRa.Modelling.Scene.Nodes.D3;

namespace LorsaRa.Modelling.Scene.D3.Factories
{
    public class TextNodeFactory : Scene.Factories.TextNodeFactory<Vector3>
    {
        public TextNodeFactory()
        {

        }

        public override string Id => "Text";
        public sealed override ISceneNode<Vector3> CreateObject()
        {
            if (CreateMaterial == null)
            {
                return null;
            }
            return new TextNode(Value, CreateMaterial());
        }

        protected override void PointConfirmed(Vector3 point)
        {
            base.PointConfirmed(point);
            if (StateMachine.State == BeginState)
            {
                // The rotation maps Z onto the cursor normal, and the translation to the editor
                // position is appended after it.
                var rotation = MatrixD3.Rotation(Vector3.E3, CursorNormalRelativeToCreatedNode());
                rotation.Append(MatrixD3.Translation(EditorData.Position));
                EditedNode.Transformation = rotation;
            }
        }

        /// <summary>
        /// Leaves geometry null and adds no nodes, and the matching update reports false.
        /// </summary>
        protected override void CreateManipulationNodes(ISceneNode<Vector3> manipulatedNode, List<ISceneNode<Vector3>> manipulationNodes, out IGeometry<Vector3> geometry)
        {
            geometry = null;
        }

        protected override bool UpdateManipulationNodes(ISceneNode<Vector3> manipulatedNode, IGeometry<Vector3> geometry, List<ISceneNode<Vector3>> manipulationNodes)
        {
            return false;
        }

        protected override void CreateManipulationNodes(ISceneNode<Vector3> manipulatedNode, List<ISceneNode<Vector3>> manipulationNodes, IGeometry<Vector3> geometry)
        {

        }
    }
}
