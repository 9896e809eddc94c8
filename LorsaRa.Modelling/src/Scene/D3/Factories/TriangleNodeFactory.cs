/*
 * Builds and edits a three-dimensional triangle interactively, moving through the begin,
 * second-point and third-point states. While a state is active, cursor moves write the current
 * vertex and collapse the not-yet-placed vertices onto it, so the preview stays degenerate until
 * all three points are set. PointConfirmed fixes the vertex for that state, and OnBack collapses
 * vertices again after stepping back. When an existing triangle is edited, one manipulation node
 * is cloned per border corner, and dragging node i rewrites vertex i. The offered properties and
 * prompts depend on the current state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LorsaRa.Common.Collections;
using LorsaRa.Common.PropertyDefinitions;
using LorsaRa.Math;
using LorsaRa.Math.LinearAlgebra;
using LorsaRa.Math.LinearAlgebra.Geometry.D3;
using LorsaRa.Modelling.Scene.Factories;
using LorsaRa.Modelling.Scene.Nodes;
using System.Collections;

namespace LorsaRa.Modelling.Scene.D3.Factories
{
    /// <summary>
    /// Provides a factory for three dimensional <see cref="Triangle"/> nodes.
    /// </summary>
    public class TriangleNodeFactory : GeometryNodeFactory<Triangle>
    {
        #region Constructors

        /// <summary>
        /// Initializes a new <see cref="TriangleNodeFactory"/> instance.
        /// </summary>
        public TriangleNodeFactory()
        {
        }

        #endregion Constructors

        #region Properties

        /// <summary>
        /// Gets the name of the node factory.
        /// </summary>
        public override string Name => ResourceValue<string>.GetValue("Triangle");

        /// <summary>
        /// Gets all properties available at the current creation state in no specific order.
        /// </summary>
        public override IEnumerable<LorsaRa.Common.PropertyDefinitions.IProperty> AvailableProperties
        {
            get
            {
                // In the begin state only a position is offered. The second and third point states
                // add a distance, and any other state yields nothing.
                if (StateMachine.State == ObservableWithStateMachine<Vector3>.BeginState)
                {
                    yield return LorsaRa.Common.PropertyDefinitions.Helper.SubProperty(ObservableWithStateMachine<Vector3>.EditorDataProperty, EditorData<Vector3>.PositionProperty, null);
                }
                else if (StateMachine.State == SecondPointState || StateMachine.State == ThirdPointState)
                {
                    yield return LorsaRa.Common.PropertyDefinitions.Helper.SubProperty(ObservableWithStateMachine<Vector3>.EditorDataProperty, EditorData<Vector3>.DistanceProperty, null);
                    yield return LorsaRa.Common.PropertyDefinitions.Helper.SubProperty(ObservableWithStateMachine<Vector3>.EditorDataProperty, EditorData<Vector3>.PositionProperty, null);
                }
            }
        }

        /// <summary>
        /// Gets the unique id of the node factory. This id is not required to be globally-unique!
        /// If possible, id's shouldn't be created programmatically (from namespace and object type name).
        /// Built-in factories must override id.
        /// </summary>
        public override string Id => "Triangle";

        #endregion Properties

        #region Methods

        /// <inheritdoc/>
        public override Math.LinearAlgebra.ITransformation<Vector3, double> UpdateManipulatedNodeGeometry(
            Math.LinearAlgebra.ITransformation<Vector3, double> inverseGlobalTransformation,
            Math.LinearAlgebra.ITransformation<Vector3, double> transformation,
            Triangle geometry,
            List<ISceneNode<Vector3>> manipulationNodes,
            int changedNodeIndex)
        {
            // The node's location is found by transforming the origin with its global
            // transformation. It is then brought into the triangle's local space with the inverse
            // global transformation. For example, a node translated by (1,2,3) and an inverse
            // translating by (-1,0,0) give p = (0,2,3).
            var p = Vector3.Zero;
            if (manipulationNodes[changedNodeIndex].GlobalTransformation != null)
            {
                manipulationNodes[changedNodeIndex].GlobalTransformation.TransformPoint(ref p);
            }
            inverseGlobalTransformation?.TransformPoint(ref p);

            // Indices 0 to 2 set Point1 to Point3, and any other index leaves the geometry
            // unchanged.
            switch (changedNodeIndex)
            {
                case 0: geometry.Point1 = p; break;
                case 1: geometry.Point2 = p; break;
                case 2: geometry.Point3 = p; break;
                default: break;
            }

            // Null is returned in every case; the edit is made in place on the geometry.
            return null;            
        }        

        /// <inheritdoc/>
        public override void OnBack()
        {
            // The state is read after base.OnBack has run.
            base.OnBack();

            // The third vertex is reset onto Point1, not Point2.
            if (StateMachine.State == SecondPointState)
            {
                EditedGeometry.Point3 = EditedGeometry.Point1;
            }
            else if(StateMachine.State == ObservableWithStateMachine<Vector3>.BeginState)
            {
                EditedGeometry.Point2 = EditedGeometry.Point1;
                EditedGeometry.Point3 = EditedGeometry.Point1;
            }
        }

        /// <inheritdoc/>
        protected override void CreateManipulationNodes(
            Math.LinearAlgebra.ITransformation<Vector3, double> globalTransformation,
            Triangle geometry,
            List<ISceneNode<Vector3>> manipulationNodes)
        {
            // Without a template no nodes are added, so the list stays empty.
            if (ManipulationNodeTemplate == null)
            {
                return;
            }

            // One clone per border corner, with null as the fallback passed to CloneOrDefault.
            for (int i = 0; i < geometry.BorderCorners.Length; i++)
            {
                manipulationNodes.Add(
                    LorsaRa.Common.Helper.CloneOrDefault<ISceneNode<Vector3>>(ManipulationNodeTemplate, null));
            }
        }

        /// <inheritdoc/>
        protected override string[] CreateStates()
        {
            // The array order is the order in which the creation steps are offered.
            return
                new string[]
                {
                    ObservableWithStateMachine<Vector3>.BeginState,
                    SecondPointState,
                    ThirdPointState,
                    ObservableWithStateMachine<Vector3>.EndState,
                };
        }

        /// <inheritdoc/>
        protected override Triangle CreateGeometry()
        {
            return new Triangle();
        }

        /// <inheritdoc/>
        protected override void PointMoved()
        {
            // When the position is fixed in a state, cursor moves leave the geometry and editor
            // data untouched.
            if (StateMachine.State == ObservableWithStateMachine<Vector3>.BeginState)
            {
                if (!EditorData.IsPositionFixed)
                {
                    var cursorPositionRelativeToCreatedNode = CursorPositionRelativeToCreatedNode();

                    var geometry = EditedGeometry;
                    // All three vertices follow the cursor, so the triangle is a single point
                    // until the second state.
                    geometry.Point1 = cursorPositionRelativeToCreatedNode;
                    geometry.Point2 = cursorPositionRelativeToCreatedNode;
                    geometry.Point3 = cursorPositionRelativeToCreatedNode;

                    // The editor position follows the cursor so that the offered position property
                    // shows the current vertex.
                    EditorData.SetPosition(cursorPositionRelativeToCreatedNode);

                    return;
                }
            }
            else if (StateMachine.State == SecondPointState)
            {
                if (!EditorData.IsPositionFixed)
                {
                    var cursorPositionRelativeToCreatedNode = CursorPositionRelativeToCreatedNode();

                    var geometry = EditedGeometry;
                    // Point3 follows Point2, so the preview is a line segment until the third
                    // state.
                    geometry.Point2 = cursorPositionRelativeToCreatedNode;
                    geometry.Point3 = cursorPositionRelativeToCreatedNode;

                    EditorData.SetPosition(cursorPositionRelativeToCreatedNode);

                    return;
                }
            }
            else if (StateMachine.State == ThirdPointState)
            {
                if (!EditorData.IsPositionFixed)
                {
                    var cursorPositionRelativeToCreatedNode = CursorPositionRelativeToCreatedNode();
                    EditedGeometry.Point3 = cursorPositionRelativeToCreatedNode;

                    EditorData.SetPosition(cursorPositionRelativeToCreatedNode);
                }
            }
        }

        /// <inheritdoc/>
        protected override void PointConfirmed(Vector3 point)
        {
            // The base handling runs first, and the vertex to set is then chosen by the current
            // state.
            base.PointConfirmed(point);

            if (StateMachine.State == ObservableWithStateMachine<Vector3>.BeginState)
            {
                EditedGeometry.Point1 = point;
                EditedGeometry.Point2 = point;
                EditedGeometry.Point3 = point;

                return;
            }
            else if (StateMachine.State == SecondPointState)
            {
                // Only Point2 is set here; Point3 keeps the value PointMoved last wrote.
                EditedGeometry.Point2 = point;

                return;
            }
            else if (StateMachine.State == ThirdPointState)
            {
                EditedGeometry.Point3 = point;
            }
        }

        /// <inheritdoc/>
        protected override FactoryMode[] CreateFactoryModes()
        {
            // A single mode, which places the triangle by three points.
            return
                new FactoryMode[]
                {
                    new FactoryMode(
                        "TriangleThreePoints",
                        Name,
                        null)
                };
        }

        /// <inheritdoc/>
        protected override string GetMessage(string state)
        {
            // The prompt matches the point about to be confirmed; the end state and unknown states
            // get null.
            if (state == ObservableWithStateMachine<Vector3>.BeginState)
            {
                return ResourceValue<string>.GetValue("SceneNodeFactory_ConfirmFirstPoint");
            }
            else if (state == SecondPointState)
            {
                return ResourceValue<string>.GetValue("SceneNodeFactory_ConfirmSecondPoint");
            }
            else if (state == ThirdPointState)
            {
                return ResourceValue<string>.GetValue("SceneNodeFactory_ConfirmThirdPoint");
            }

            return null;
        }

        /// <inheritdoc/>
        protected override bool UpdateManipulationNodes(
            Math.LinearAlgebra.ITransformation<Vector3, double> globalTransformation,
            Triangle geometry,
            List<ISceneNode<Vector3>> manipulationNodes)
        {
            // The node positions come from the triangle's border corners, and the helper's result
            // is returned as is.
            return
                Helper.UpdateManipulationNodes(
                    globalTransformation,
                    manipulationNodes,
                    geometry.BorderCorners);
        }
        #endregion Methods
    }

}
