namespace LorsaRa.Modelling.Scene.D2.Factories
{
    using LorsaRa.Common;
#if !Mini_Profile
    using LorsaRa.Common.Collections;
    using LorsaRa.Common.PropertyDefinitions;
    using System.Collections.Generic;
#endif
    using LorsaRa.Modelling.Dimensions;
    using LorsaRa.Math;
    using LorsaRa.Math.LinearAlgebra.Geometry;
    using LorsaRa.Math.LinearAlgebra.Geometry.D2;
    using LorsaRa.Math.LinearAlgebra;
    using LorsaRa.Modelling;
    using LorsaRa.Modelling.Scene.Factories;
    using LorsaRa.Modelling.Scene.Materials;
    using LorsaRa.Modelling.Scene.Nodes;
    using LorsaRa.Modelling.Scene.Nodes.D2;
    using System;
    using System.Collections.Generic;
    using ED = LorsaRa.Modelling.Scene.EditorData<LorsaRa.Math.LinearAlgebra.Vector2>;
#if Mini_Profile
    using ResourceValue=System.String;
#else
    using ResourceValue = LorsaRa.Common.Collections.ResourceValue<string>;
#endif

    public class Dimension2Factory : SceneNodeFactory<Vector2>, IGeometryNodeFactory<Vector2>
    {
        public override string Name
        {
            get { return ResourceValue.GetValue("Dimension"); }
        }

        public override IEnumerable<IProperty> AvailableProperties
        {
            get
            {
                if (this.StateMachine.State == BeginState)
                {
                    yield return
                        EditorDataProperty.SubProperty(ED.PositionProperty);
                }

                else if (this.StateMachine.State == SecondPointState)
                {
                    yield return
                        EditorDataProperty.SubProperty(ED.DistanceProperty);

                    yield return
                        EditorDataProperty.SubProperty(ED.PositionProperty);
                }

                else
                {
                    yield return
                        EditorDataProperty.SubProperty(ED.DistanceProperty);
                }
            }
        }

        public override string Id
        {
            get { return "Dimension2"; }
        }
        public Func<TextMaterial<Vector2>> CreateTextMaterial { get; set; }

        public Func<SurfaceMaterial<Vector2>> CreateMaterial { get; set; }

        Func<IMaterial<Vector2>> IGeometryNodeFactory<Vector2>.CreateMaterial
        {
            get { return this.CreateMaterial; }
            set { this.CreateMaterial = value as Func<SurfaceMaterial<Vector2>>; }
        }
        public double DimensionEndSize { get; set; }
        public DimensionEnd DimensionEnd { get; set; }
        public double CornersOffset { get; set; }
        public double SkipedLenght { get; set; }
        public ITransformation<Vector2, double> UpdateManipulatedNodeGeometry(
            ITransformation<Vector2, double> inverseGlobalTransformation,
            ITransformation<Vector2, double> transformation,
            Line geometry,
            List<ISceneNode<Vector2>> manipulationNodes,
            int changedNodeIndex)
        {
            Vector2 start = Vector2.Zero;
            Vector2 end = Vector2.Zero;
            if (manipulationNodes[0].GlobalTransformation != null)
                manipulationNodes[0].GlobalTransformation.TransformPoint(ref start);
            if (manipulationNodes[1].GlobalTransformation != null)
                manipulationNodes[1].GlobalTransformation.TransformPoint(ref end);

            if (inverseGlobalTransformation != null)
            {
                inverseGlobalTransformation.TransformPoint(ref start);
                inverseGlobalTransformation.TransformPoint(ref end);
            }
            geometry.Start = start;
            geometry.End = end;
            return null; // No based transformation
        }

        public void CreateManipulationNodes(ITransformation<Vector2, double> globalTransformation, Line geometry, List<ISceneNode<Vector2>> manipulationNodes)
        {
        }

        bool IGeometryNodeFactory<Vector2>.CanEditGeometry(IGeometry<Vector2> geometry) => geometry is Line;

        bool IGeometryNodeFactory<Vector2>.AddManipulationNodes(ISceneNode<Vector2> manipulatedNode, IGeometry<Vector2> geometry) => false;

        ITransformation<Vector2, double> IGeometryNodeFactory<Vector2>.UpdateManipulatedNodeGeometry(ITransformation<Vector2, double> inverseGlobalTransformation,
            ITransformation<Vector2, double> transformation, IGeometry<Vector2> geometry, List<ISceneNode<Vector2>> manipulationNodes, int changedNodeIndex)
            => UpdateManipulatedNodeGeometry(inverseGlobalTransformation, transformation, geometry as Line, manipulationNodes, changedNodeIndex);

        public override ISceneNode<Vector2> CreateObject()
        {
            TextMaterial<Vector2> textMaterial = this.CreateTextMaterial != null ? this.CreateTextMaterial() : null;
            SurfaceMaterial<Vector2> newObjectMaterial = this.CreateMaterial != null ? this.CreateMaterial() : null;
            if (textMaterial == null) return null;
            return new Dimension2(textMaterial)
            {
                Material = newObjectMaterial,
                DimensionEndSize = this.DimensionEndSize,
                DimensionEnd = this.DimensionEnd,
                CornersOffset = this.CornersOffset,
                SkipedLenght = this.SkipedLenght
            };
        }

        public bool UpdateManipulationNodes(ITransformation<Vector2, double> globalTransformation, IGeometry<Vector2> geometry, List<ISceneNode<Vector2>> manipulationNodes)
        {
            return false;
        }

        public void CreateManipulationNodes(ITransformation<Vector2, double> globalTransformation, IGeometry<Vector2> geometry, List<ISceneNode<Vector2>> manipulationNodes)
        {
        }

        protected override string[] CreateStates()
        {
            return
            new[]
            {
                BeginState,
                SecondPointState,
                ThirdPointState,
                EndState,
            };
        }

        protected override void OnStateChanged(string oldState, string newState)
        {
            base.OnStateChanged(oldState, newState);

            if (newState == ThirdPointState)
            {
                var dimension = this.EditedNode as Dimension2;
                SanitizePoints(dimension);
            }
        }

        protected bool UpdateManipulationNodes(
            ITransformation<Vector2, double> globalTransformation,
            Line geometry, List<ISceneNode<Vector2>> manipulationNodes)
        {
            return
                Scene.Helper.UpdateManipulationNodes(
                    globalTransformation,
                    manipulationNodes,
                    new[] { geometry.Start, geometry.End });
        }

        protected override void PointMoved()
        {
            if (this.StateMachine.State == BeginState)
            {
                if (!EditorData.IsPositionFixed)
                {
                    var relative = this.CursorPositionRelativeToCreatedNode();
                    var dimension = this.EditedNode as Dimension2;
                    if (dimension != null)
                    {
                        dimension.PointA = relative;
                        dimension.PointB = relative;
                    }
                    EditorData.SetPosition(relative);
                }
            }
            else if (this.StateMachine.State == SecondPointState)
            {
                if (!EditorData.IsPositionFixed)
                {
                    var relative = this.CursorPositionRelativeToCreatedNode();
                    SetSecondPoint(this.EditedNode as Dimension2, relative);
                    EditorData.SetPosition(relative);
                }
            }
            else if (this.StateMachine.State == ThirdPointState)
            {
                if (!EditorData.IsPositionFixed)
                {
                    var relative = this.CursorPositionRelativeToCreatedNode();
                    SetThirdPoint(this.EditedNode as Dimension2, relative);
                    EditorData.SetPosition(relative);
                }

            }

        }

        protected override void PointConfirmed(Vector2 point)
        {
            base.PointConfirmed(point);

            if (this.StateMachine.State == BeginState)
            {
                var dimension = this.EditedNode as Dimension2;
                if (dimension != null)
                {
                    dimension.PointA = point;
                    dimension.PointB = point;
                }
            }
            else if (this.StateMachine.State == SecondPointState)
            {
                SetSecondPoint(this.EditedNode as Dimension2, point);
            }
            else if (this.StateMachine.State == ThirdPointState)
            {
                SetThirdPoint(this.EditedNode as Dimension2, point);
            }
        }

        protected override FactoryMode[] CreateFactoryModes()
        {
            return
                new[]
                    {
                        new FactoryMode(this.Id, this.Name, null)
                    };
        }

        protected override string GetMessage(string state)
        {
            if (state == BeginState)
                return ResourceValue.GetValue("SceneNodeFactory_ConfirmFirstPoint");
            else if (state == SecondPointState)
                return ResourceValue.GetValue("SceneNodeFactory_ConfirmSecondPoint");
            else
                return null;
        }

        protected override void CreateManipulationNodes(ISceneNode<Vector2> manipulatedNode, List<ISceneNode<Vector2>> manipulationNodes, out IGeometry<Vector2> geometry)
        {
            geometry = null;
            if (manipulatedNode is Dimension2)
            {
                manipulationNodes.Add(this.ManipulationNodeTemplate.CloneOrDefault(null));
                manipulationNodes.Add(this.ManipulationNodeTemplate.CloneOrDefault(null));
                manipulationNodes.Add(this.ManipulationNodeTemplate.CloneOrDefault(null));
            }
        }

        protected override void CreateManipulationNodes(
            ISceneNode<Vector2> manipulatedNode,
            List<ISceneNode<Vector2>> manipulationNodes,
            IGeometry<Vector2> geometry)
        {
        }

        protected override bool IsNodeValid(ISceneNode<Vector2> sceneNode)
        {
            return true;
        }

        protected override bool UpdateManipulationNodes(ISceneNode<Vector2> manipulatedNode, IGeometry<Vector2> geometry, List<ISceneNode<Vector2>> manipulationNodes)
        {
            var dimension = manipulatedNode as Dimension2;
            if (dimension != null)
            {
                var points = new[]
                {
                    dimension.PointA,
                    dimension.PointB,
                    (dimension.CornerA + dimension.CornerB) / 2,
                };

                return
                    Scene.Helper.UpdateManipulationNodes(
                        dimension.GlobalTransformation,
                        manipulationNodes,
                        points);
            }

            return false;
        }

        protected override void UpdateManipulatedNode(SceneNodeData sceneNodeData, int changedNodeIndex)
        {
            var dimension = sceneNodeData.SceneNode as Dimension2;
            MatrixD2 inverse = sceneNodeData.SceneNode.GlobalTransformation.ToMatrixD2().Inverse;
            Vector2 node0 = sceneNodeData.ManipulationNodes[0].GlobalTransformation.ToMatrixD2().Offset;
            Vector2 node1 = sceneNodeData.ManipulationNodes[1].GlobalTransformation.ToMatrixD2().Offset;
            Vector2 node2 = sceneNodeData.ManipulationNodes[2].GlobalTransformation.ToMatrixD2().Offset;
            inverse.TransformPoint(ref node0);
            inverse.TransformPoint(ref node1);
            inverse.TransformPoint(ref node2);

            if (changedNodeIndex <= 1)
            {
                dimension.PointA = node0;
                SetSecondPoint(dimension, node1);

                if (!dimension.OutgoingDirection.IsZero)
                {
                    var toLength = dimension.PointA - dimension.PointB;
                    if (!toLength.IsZero)
                    {
                        var outgoing = toLength.Perpendicular;
                        if (outgoing.DotProduct(dimension.OutgoingDirection) < 0.0)
                            outgoing.Negate();
                        outgoing =
                            outgoing.Normalized * dimension.OutgoingDirection.Norm;
                        SetThirdPoint(dimension, node1 + outgoing);
                    }
                }
            }
            else
            {
                var outgoing = dimension.OutgoingDirection;
                if (outgoing.IsZero)
                {
                    outgoing = (dimension.PointA - dimension.PointB).Perpendicular;
                    if (outgoing.DotProduct(node2) < 0.0)
                        outgoing.Negate();
                }

                var p = (dimension.PointA + dimension.PointB) / 2;
                node2 = LorsaRa.Math.LinearAlgebra.Geometry.Helper.LineClosestPoint(node2, p, outgoing, LineTypes.Line);

                SetThirdPoint(dimension, dimension.PointB + (node2 - p) + outgoing.Normalized * this.CornersOffset);
            }
        }

        private static void SanitizePoints(Dimension2 dimension)
        {
            if (dimension == null)
                return;

            var direction = dimension.PointB - dimension.PointA;
            if (direction.IsZero)
                return;

            var negate = false;
            if (direction.AbsMaxComponentIndex == 0)
                negate = direction.X1 < 0.0;
            else
                negate = direction.X2 < 0.0;
            if (negate)
            {
                var pointA = dimension.PointA;
                var pointB = dimension.PointB;
                LorsaRa.Common.Helper.Swap(ref pointA, ref pointB);
                dimension.PointA = pointA;
                dimension.PointB = pointB;
            }
        }

        private static void SetSecondPoint(Dimension2 dimension, Vector2 point)
        {
            if (dimension == null)
                return;

            dimension.PointB = point;
            var length = dimension.PointB - dimension.PointA;

            dimension.Value = (length.Norm*1000).ToString("F0");
        }

        private static void SetThirdPoint(Dimension2 dimension, Vector2 point)
        {
            if (dimension == null)
                return;

            var toLength = dimension.PointB - dimension.PointA;
            if (toLength.AbsMaxComponentIndex == 0)
            {
                if (toLength.X1 < 0.0)
                    toLength.Negate();
            }
            else if (toLength.X2 < 0.0)
                toLength.Negate();

            var outgoing = toLength.Perpendicular.Normalized;
            var v = outgoing.DotProduct(point - dimension.PointB);
            outgoing.Product(v);
            dimension.OutgoingDirection = outgoing;
            if (v > -1E-12)
            {
                dimension.TextInside = false;
                dimension.InvertText = false;
            }
            else
            {
                dimension.TextInside = true;
                dimension.InvertText = true;
            }
        }
    }
}
