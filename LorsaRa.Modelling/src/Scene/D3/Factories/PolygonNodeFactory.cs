/*
 * Builds a polygon scene node interactively through a state machine, and edits existing polygons
 * through manipulation handles. The first confirmed point places the node, and then each further
 * confirmed point fixes a trailing live vertex that follows the cursor. Confirming the same point
 * twice advances the machine. Cursor positions are stored as vertices only after the node's
 * inverse transformation maps them into local space. The _reverse flag records whether the vertex
 * list has been flipped, and PointIndexFromEnd hides which end holds the live vertex. Once the
 * polygon has area, a cached plane (_plane) constrains later points, and edit handles are laid out
 * as all vertices followed by all edge midpoints.
 */
using LorsaRa.Common;
using LorsaRa.Common.Collections;
using LorsaRa.Common.PropertyDefinitions;
using LorsaRa.Common.StateMachine;
using LorsaRa.Math.LinearAlgebra;
using LorsaRa.Math.LinearAlgebra.Geometry;
using LorsaRa.Math.LinearAlgebra.Geometry.D3;
using LorsaRa.Modelling.Scene.Factories;
using LorsaRa.Modelling.Scene.Nodes;
using LorsaRa.Modelling.Scene.Nodes.D3;
using System.Collections.Generic;
using System.Linq;

namespace LorsaRa.Modelling.Scene.D3.Factories
{
    public class PolygonNodeFactory : GeometryNodeFactory<Polygon>
    {
        #region Constructors

        public PolygonNodeFactory()
        {         
        }

        #endregion
        #region Public Properties

        public override string Name
        {
            // Display name comes from the localized resource table.
            get { return ResourceValue<string>.GetValue("Polygon"); }
        }

        public override IEnumerable<IProperty> AvailableProperties
        {
            get
            {
                // Which editor properties are offered depends on the current state: distance is
                // offered only while collecting points.
                if (StateMachine.State == BeginState)
                {
                    yield return
                        EditorDataProperty.SubProperty(EditorData<Vector3>.PositionProperty);
                }
                else if (StateMachine.State == PointsState)
                {
                    yield return
                       EditorDataProperty.SubProperty(EditorData<Vector3>.DistanceProperty);
                    yield return
                        EditorDataProperty.SubProperty(EditorData<Vector3>.PositionProperty);
                }
                else if (StateMachine.State == AddPointState)
                {                  
                    yield return
                        EditorDataProperty.SubProperty(EditorData<Vector3>.PositionProperty);
                }
            }
        }

        public override string Id
        {
            get
            {
                return "Polygone";
            }
        }

        #endregion
        #region Public Methods

        /// <summary>
        /// Maps a moved handle back onto the geometry using the layout from
        /// CreateManipulationNodes: indices below Points.Count are vertices, the rest are edges.
        /// Example with 4 points: index 6 gives edge 2–3, index 7 gives edge 3–0 through the wrap
        /// below. Moving an edge handle shifts both endpoints by the same delta, so the edge is
        /// translated rather than stretched. The geometry is changed in place and null is returned.
        /// </summary>
        public override ITransformation<Vector3, double> UpdateManipulatedNodeGeometry(
         ITransformation<Vector3, double> inverseGlobalTransformation, ITransformation<Vector3, double> transformation, 
            Polygon geometry, List<ISceneNode<Vector3>> manipulationNodes, int changedNodeIndex)
        {
            // The handle's position is the translation part of its global matrix, brought into
            // node-local space when an inverse is given.
            Vector3 newPosition = manipulationNodes[changedNodeIndex].GlobalTransformation.ToMatrixD3().Offset;
            if (inverseGlobalTransformation != null)
            {
                inverseGlobalTransformation.TransformPoint(ref newPosition);
            }
            if (changedNodeIndex < geometry.Points.Count)
            {
                geometry.Points[changedNodeIndex] = newPosition;
            }
            else
            {
                int index1 = changedNodeIndex - geometry.Points.Count;
                int index2 = index1 + 1;
                if (index2 >= geometry.Points.Count)
                {
                    index2 = 0;
                }

                Vector3 oldMidPoint = (geometry.Points[index1] + geometry.Points[index2]) / 2;

                geometry.Points[index1] += newPosition - oldMidPoint;
                geometry.Points[index2] += newPosition - oldMidPoint;
            }
            return null;
        }

        public override void OnEnter()
        {
            // The state is captured before base.OnEnter, so the check below uses the state as it
            // was before that call.
            string oldState = StateMachine.State;

            base.OnEnter();

            if (oldState == PointsState && IsEnabled)
            {
                // Duplicates the live vertex at the same end of the list, so the copy becomes the
                // new live vertex and the old one stays fixed.
                Vector3 point = EditedGeometry.Points[PointIndexFromEnd(0)];

                if (_reverse)
                {
                    EditedGeometry.Points.Insert(0, point);
                }
                else
                {
                    EditedGeometry.Points.Add(point);
                }
            }
        }

        /// <summary>
        /// Steps back one vertex: drops the live vertex, and clears the cached plane if the
        /// remaining shape no longer has area so that it is rebuilt later.
        /// </summary>
        public override void OnBack()
        {
            int count = EditedGeometry.Points.Count;

            if (count > 0)
            {
                EditedGeometry.Points.RemoveAt(PointIndexFromEnd(0));

                if (EditedGeometry.Area < 0.000001)
                {
                    _plane = null;
                }
            }

            // With two or fewer points (the first vertex plus the live one), nothing meaningful
            // remains. Example: count 2 removes one point, then clears the rest and lets the base
            // step the state back.
            if (count <= 2)
            {
                EditedGeometry.Points.Clear();

                base.OnBack();
            }
        }

        #endregion

        #region Protected Methods

        /// <summary>
        /// Creates one handle per vertex and then one per edge; this order must match
        /// UpdateManipulationNodes and UpdateManipulatedNodeGeometry. If either template is
        /// missing, no handles are created.
        /// </summary>
        protected override void CreateManipulationNodes(ITransformation<Vector3, double> globalTransformation, Polygon geometry,
           List<ISceneNode<Vector3>> manipulationNodes)
        {

            if (ManipulationNodeTemplate == null ||
              EdgeMidPointTemplate == null)
            {
                return;
            }

            for (int index = 0; index < geometry.Points.Count; index++)
            {
                manipulationNodes.Add(ManipulationNodeTemplate.CloneOrDefault(null));
       
            }

            for (int index = 0; index < geometry.Points.Count; index++)
            {
                manipulationNodes.Add(EdgeMidPointTemplate.CloneOrDefault(null));
            }
        }

        protected override string[] CreateStates()
        {
            return new[] { BeginState, PointsState, EndState };
        }

        protected override Polygon CreateGeometry()
        {
            return new Polygon();
        }

        /// <summary>
        /// In BeginState the editor position simply follows the cursor unless it is fixed. In
        /// PointsState the live vertex is driven by the cursor.
        /// </summary>
        protected override void PointMoved()
        {
            if (StateMachine.State == BeginState)
            {
                if (!EditorData.IsPositionFixed)
                {
                    Vector3 position = CursorPositionRelativeToCreatedNode();
                    EditorData.SetPosition(position);
                }
            }
            else if (StateMachine.State == PointsState)
            {
                Polygon polygon = EditedGeometry;

                if (polygon.Points.Count == 0)
                {
                    // An empty list here means there is nothing to drive, so the machine is
                    // stepped back.
                    StateMachine.MoveStateBackward();
                }
                else if (!EditorData.IsPositionFixed)
                {
                    Vector3 position = CursorPositionRelativeToCreatedNode();
                    position = ProjectPointToPlane(position);
                    // EditorData receives the projected world position, while the vertex below
                    // gets the same position in node-local space.
                    EditorData.SetPosition(position);

                    ITransformation<Vector3, double> invGlobalT = EditedNode.InverseTransformation;
                    if (invGlobalT != null)
                    {
                        invGlobalT.TransformPoint(ref position);
                    }
                    polygon.Points[PointIndexFromEnd(0)] = position;

                    EnsureReverse(polygon);
                }
            }
            else if (StateMachine.State == AddPointState)
            {
                SetupNewPointManipulationNode(EditedGeometry.Points, true);

                if (!EditorData.IsPositionFixed)
                {
                    Vector3 position = CursorPositionRelativeToCreatedNode();
                    EditorData.SetPosition(position);
                }
            }
        }

        /// <summary>
        /// Called once per confirmed point; the behaviour depends on the state at the time of the
        /// call.
        /// </summary>
        protected override void PointConfirmed(Vector3 point)
        {
            base.PointConfirmed(point);

            if (StateMachine.State == BeginState)
            {
                _plane = null;
                EditedGeometry.Points.Clear();
                // The node is translated to the clicked point, so the first vertex is the local
                // origin. Two zero points are added: the first fixed vertex and the live vertex
                // that will follow the cursor.
                EditedNode.Transformation = MatrixD3.Translation(point);
                EditedGeometry.Points.Add(Vector3.Zero);
                EditedGeometry.Points.Add(Vector3.Zero);
            }
            else if (StateMachine.State == PointsState)
            {
                Polygon polygon = EditedGeometry;

                if (polygon.Points.Count == 0)
                {
                    StateMachine.MoveStateBackward();
                }
                else if (IsPointValid(point))
                {
                    ITransformation<Vector3, double> invGlobalT = EditedNode.InverseTransformation;
                    if (invGlobalT != null)
                    {
                        invGlobalT.TransformPoint(ref point);
                    }

                    // Compares against the last fixed vertex. Example: with [A, B, live]
                    // unreversed, confirming B again means a repeated click, which ends point
                    // entry instead of adding a vertex.
                    if (polygon.Points[PointIndexFromEnd(1)] != point)
                    {
                        polygon.Points[PointIndexFromEnd(0)] = point;

                        EnsureReverse(polygon);

                        EditorData.Reset();
                    }
                    else
                    {
                        StateMachine.MoveStateForward();
                    }

                    // The plane is built lazily once the polygon first gains enough area.
                    if (_plane == null)
                    {
                        TryCreatePlane();
                    }
                }
            }
            else if (StateMachine.State == AddPointState)
            {
                AddNewPointToList(EditedGeometry.Points);
            }
        }

        protected override void OnStateChanged(string oldState, string newState)
        {
            // Entering PointsState without any points skips straight past it.
            if (newState == PointsState)
            {
                if (EditedGeometry.Points.Count == 0)
                {
                    StateMachine.MoveStateForward();
                }
            }
            else if (newState == EndState)
            {
                // Without a pending new point, the trailing live vertex is only a cursor follower,
                // so it is removed when finishing.
                if (NewPointNode == null)
                {
                    var points = ((PolylineBase<Vector3>)EditedGeometry)?.Points;

                    if (!points.IsNullOrEmpty())
                    {
                        points.RemoveAt(PointIndexFromEnd(0));
                    }
                }
            }

            base.OnStateChanged(oldState, newState);
        }

        protected override FactoryMode[] CreateFactoryModes()
        {
            return
                new FactoryMode[]
                    {
               new FactoryMode("PolygonByPoints",           Name),
                    };
        }

        /// <summary>
        /// Prompts exist only for the two point-collecting states; other states get null.
        /// </summary>
        protected override string GetMessage(string state)
        {
            if (state == BeginState)
            {
                return ResourceValue<string>.GetValue("SceneNodeFactory_ConfirmFirstPoint");
            }
            else if (state == PointsState)
            {
                return ResourceValue<string>.GetValue("SceneNodeFactory_ConfirmNextPoint");
            }

            return null;
        }

        protected override bool MoveStateForwardAfterPointConfirmed()
        {
            // Returns false only in PointsState, so leaving that state relies on the
            // repeated-point check in PointConfirmed.
            return StateMachine.State != PointsState;
        }

        protected override void DoOnPropertyChanged(string propertyName, object newValue = null, object oldValue = null)
        {
            base.DoOnPropertyChanged(propertyName, newValue, oldValue);
            if (propertyName == nameof(EditedNode))
            {
                // The flag describes the vertex order of the edited node's list, so it resets
                // whenever a different node is edited.
                _reverse = false;
            }
        }

        /// <summary>
        /// Rejects polygons whose segments intersect, using a 1e-12 tolerance.
        /// </summary>
        protected override bool IsNodeValid(ISceneNode<Vector3> sceneNode)
        {
            if (!base.IsNodeValid(sceneNode))
            {
                return false;
            }
            return !LorsaRa.Math.LinearAlgebra.Geometry.Helper.SegmentsIntersects((sceneNode as GeometryNode<Polygon>).Geometry.Points, true, 0.000000000001);
        }

        protected override bool UpdateManipulationNodes(ITransformation<Vector3, double> globalTransformation, Polygon geometry, List<ISceneNode<Vector3>> manipulationNodes)
        {
            if (geometry.Points.Count == 0)
            {
                return false;
            }

            // The array holds n vertices followed by n edge midpoints. Example with n = 3: [P0,
            // P1, P2, m01, m12, m20].
            Vector3[] points = new Vector3[geometry.Points.Count * 2];
            geometry.Points.CopyTo(points, 0);
            for (int index = 0; index < geometry.Points.Count; index++)
            {
                points[geometry.Points.Count + index] = (points[index] + points[index + 1]) / 2;
            }
            // The closing edge midpoint, between the last and first vertex, is set explicitly.
            points[points.Length - 1] = (points[geometry.Points.Count - 1] + points[0]) / 2;

            return Helper.UpdateManipulationNodes(globalTransformation, manipulationNodes, points);
        }

        protected override void OnSceneEditorLeftMouseUp()
        {
            string oldState = StateMachine.State;

            base.OnSceneEditorLeftMouseUp();

            // Same live-vertex duplication as OnEnter, with a guard against an empty list.
            if (oldState == PointsState && IsEnabled && EditedGeometry.Points.Count > 0)
            {
                Vector3 point = EditedGeometry.Points[PointIndexFromEnd(0)];

                if (_reverse)
                {
                    EditedGeometry.Points.Insert(0, point);
                }
                else
                {
                    EditedGeometry.Points.Add(point);
                }
            }
        }

        protected override bool RemovePoint(SceneNodeData nodeData, ISceneNode<Vector3> manipulationNode)
        {
            // Transforming the zero vector yields the handle's world origin. Without a
            // transformation, it stays at zero.
            Vector3 point = Vector3.Zero;
            manipulationNode.GlobalTransformation?.TransformPoint(ref point);

            Polygon polygon = nodeData.Geometry as Polygon;
            nodeData.SceneNode.InverseGlobalTransformation?.TransformPoint(ref point);

            // Searches from the end and removes only the first vertex that matches within 1e-12.
            // Returns false when no vertex matches.
            for (int index = polygon.Points.Count - 1; index >= 0; index--)
            {
                if (polygon.Points[index].VectorEqual(point, 0.000000000001))
                {
                    polygon.Points.RemoveAt(index);
                    return true;
                }
            }

            return false;
        }
        /// <summary>
        /// Switches the factory to editing this node in AddPointState. The polygon's plane is moved
        /// into world space with the node's global transformation so that new points can be checked
        /// against it. Always returns true.
        /// </summary>
        protected override bool AddPoint(SceneNodeData nodeData, ISceneNode<Vector3> manipulationNode, object parameter)
        {
            EditedNode = nodeData.SceneNode;
            SetStateMachineToAddPoint(AddPointState);

            IsEnabled = true;

            Polygon polygon = nodeData.Geometry as Polygon;
            _plane = new Plane(polygon.PlaneNormal, polygon.PlaneD);
            if (nodeData.SceneNode.GlobalTransformation != null)
            {
                _plane.Transform(nodeData.SceneNode.GlobalTransformation);
            }
            return true;
        }
        #endregion
        #region Private Methods

        /// <summary>
        /// Index of the vertex `offset` positions from the live end. Example with 5 points:
        /// unreversed, offsets 0 and 1 give 4 and 3; reversed, they give 0 and 1.
        /// </summary>
        private int PointIndexFromEnd(int offset)
        {
            if (_reverse)
            {
                return offset;
            }
            return EditedGeometry.Points.Count - offset - 1;
        }

        private void EnsureReverse(Polygon polygon)
        {
            var normal = polygon.PlaneNormal;
            // A NaN normal means the polygon has no defined plane yet, so the orientation is left
            // alone.
            if (normal.IsNaN())
            {
                return;
            }

            EditedNode.GlobalTransformation?.TransformVector(ref normal);
            Observable.CurrentRenderWindow.SceneViewer.WorldToViewport.TransformVector(ref normal);

            // When the normal in viewport space has positive X3, the list is flipped. Toggling
            // _reverse at the same time keeps PointIndexFromEnd pointing at the live vertex, which
            // has moved from the end of the list to index 0.
            if (normal.X3 > 0.0)
            {
                _reverse = !_reverse;
                polygon.Points.Reverse();
            }
        }

        private Vector3 ProjectPointToPlane(Vector3 point)
        {
            // With three or fewer points, the cursor position is returned unchanged; after that,
            // the plane is created on demand.
            if (EditedGeometry.Points.Count <= 3)
            {
                return point;
            }
            if (_plane.IsNull())
            {
                TryCreatePlane();
            }
            if (_plane.IsNull())
            {
                return point;
            }

            Vector3 viewerNormal = Observable.CursorPositionNormal;

            // helpV is perpendicular to both the cursor normal and the plane normal. When it is
            // nearly zero (the normals are almost parallel), the point is returned unprojected.
            Vector3 helpV = viewerNormal.CrossProduct(_plane.Normal);
            if (helpV.NormSquared > 0.000001)
            {
                Vector3 dummyP = helpV.CrossProduct(viewerNormal);

                // The buffer is cleared before each query, and the first intersection is taken as
                // the projected point.
                _intersectionsBuffer.Clear();
                _plane.CreateIntersectable(null).IntersectionPoints(_intersectionsBuffer, point, dummyP, LineTypes.Line, 0);
                return _intersectionsBuffer.First().Point;
            }

            return point;
        }

        /// <summary>
        /// Early points are always accepted. Once a plane exists, a point must lie within 1e-6 of
        /// it.
        /// </summary>
        private bool IsPointValid(Vector3 point)
        {
            if (EditedGeometry.Points.Count <= 3)
            {
                return true;
            }
            if (_plane.IsNull())
            {
                TryCreatePlane();
            }
            if (_plane.IsNull())
            {
                return true;
            }

            return Plane.PointDistance(_plane.Normal, _plane.D, point) <= 0.000001;
        }

        private void TryCreatePlane()
        {
            Polygon polygon = EditedGeometry;
            // A plane is built only when the polygon has an area above 1e-6. It is then moved by
            // the node's own Transformation.
            if (!polygon.IsNull() && polygon.Area > 0.000001)
            {
                _plane = new Plane(polygon.PlaneNormal, polygon.PlaneD);
                _plane.Transform(EditedNode.Transformation);
            }
        }

        #endregion



        /// <summary>
        /// Intersection results are reused between ProjectPointToPlane calls.
        /// </summary>
        List<PointIntersection<Vector3>> _intersectionsBuffer = new List<PointIntersection<Vector3>>();

        /// <summary>
        /// True when the vertex list has been flipped so that the live vertex sits at index 0.
        /// </summary>
        private bool _reverse;
        /// <summary>
        /// Null until the polygon has area. It is cleared at the first point and when OnBack
        /// collapses the area.
        /// </summary>
        Plane _plane;
    }
}
