/*
 * Builds Dimension2 scene nodes interactively through four states. The first point sets both
 * PointA and PointB. The second moves PointB, recomputes the shown value and turns the
 * perpendicular offset. The third places the offset line, and after that comes the end state.
 * PointMoved previews each state from the cursor and PointConfirmed commits it, both through
 * SetSecondPoint and SetThirdPoint, which rely on GetOutgoingDirection and the viewer's working
 * plane normal. For editing a finished dimension, three manipulation nodes (PointA, PointB and the
 * corner midpoint) are created, kept in place and read back by UpdateManipulatedNode.
 */
using LorsaRa.Common;
using LorsaRa.Common.Collections;
using LorsaRa.Common.PropertyDefinitions;
using LorsaRa.Modelling.Dimensions;
using LorsaRa.Modelling.Scene.Factories;
using LorsaRa.Modelling.Scene.Materials;
using LorsaRa.Modelling.Scene.Nodes;
using LorsaRa.Modelling.Scene.Nodes.D3;
using LorsaRa.Math.LinearAlgebra;
using LorsaRa.Math.LinearAlgebra.Geometry;
using LorsaRa.Math.LinearAlgebra.Geometry.D3;

using System;
using System.Collections.Generic;

using EditorData = LorsaRa.Modelling.Scene.EditorData<LorsaRa.Math.LinearAlgebra.Vector3>;

namespace LorsaRa.Modelling.Scene.D3.Factories;

public class Dimension2Factory : SceneNodeFactory<Math.LinearAlgebra.Vector3>, IGeometryNodeFactory<Math.LinearAlgebra.Vector3>
{
    public Dimension2Factory()
    {
        // The value shown is the length times 1000 in this format, so with "F0" a length of 1.2345
        // displays as "1235".
        NumberFormat = "F0";
    }

    public override string Name => ResourceValue<string>.GetValue("Dimension");

    public override IEnumerable<IProperty> AvailableProperties
    {
        get
        {
            // The begin state offers only a position, the second point state a distance and a
            // position, and any other state only a distance.
            if (StateMachine.State == BeginState)
                yield return Common.PropertyDefinitions.Helper.SubProperty(EditorDataProperty, EditorData.PositionProperty);
            else if (StateMachine.State == SecondPointState)
            {
                yield return Common.PropertyDefinitions.Helper.SubProperty(EditorDataProperty, EditorData.DistanceProperty);
                yield return Common.PropertyDefinitions.Helper.SubProperty(EditorDataProperty, EditorData.PositionProperty);
            }
            else
                yield return Common.PropertyDefinitions.Helper.SubProperty(EditorDataProperty, EditorData.DistanceProperty);

        }
    }

    public override string Id => nameof(Dimension2);

    #region IGeometryNodeFactory

    public Func<TextMaterial<Math.LinearAlgebra.Vector3>>? CreateTextMaterial { get; set; }

    public Func<SurfaceMaterial<Math.LinearAlgebra.Vector3>>? CreateMaterial { get; set; }

    /// <summary>
    /// The interface setter casts; a delegate of any other type ends up stored as null.
    /// </summary>
    Func<IMaterial<Math.LinearAlgebra.Vector3>>? IGeometryNodeFactory<Math.LinearAlgebra.Vector3>.CreateMaterial
    {
        get => CreateMaterial;
        set => CreateMaterial = value as Func<SurfaceMaterial<Math.LinearAlgebra.Vector3>>;
    }

    /// <summary>
    /// These end and offset settings are copied onto each Dimension2 that CreateObject builds.
    /// </summary>
    public double DimensionEndSize { get; set; }

    public DimensionEnd DimensionEnd { get; set; }

    public double CornersOffset { get; set; }

    public double SkipedLenght { get; set; }

    public string NumberFormat { get; set; }
    #endregion

    #region Functions

    #region ICADImport

    /// <summary>
    /// Rebuilds the line from the first two manipulation nodes. Each node's global transformation
    /// is applied to the origin to get its world position, which the inverse transformation then
    /// maps into local space. Needs at least two nodes in the list and returns null.
    /// </summary>
    public ITransformation<Math.LinearAlgebra.Vector3, double>? UpdateManipulatedNodeGeometry(ITransformation<Math.LinearAlgebra.Vector3, double>? inverseGlobalTransformation, ITransformation<Math.LinearAlgebra.Vector3, double>? transformation, Line geometry, List<ISceneNode<Math.LinearAlgebra.Vector3>> manipulationNodes, int changedNodeIndex, IMaterial<Math.LinearAlgebra.Vector3> material)
    {
        Math.LinearAlgebra.Vector3 startPt = Math.LinearAlgebra.Vector3.Zero;

        if (manipulationNodes[0].GlobalTransformation is not null)
            manipulationNodes[0].GlobalTransformation!.TransformPoint(ref startPt);

        Math.LinearAlgebra.Vector3 endPt = Math.LinearAlgebra.Vector3.Zero;

        if (manipulationNodes[1].GlobalTransformation is not null)
            manipulationNodes[1].GlobalTransformation!.TransformPoint(ref endPt);

        if (inverseGlobalTransformation is not null)
        {
            inverseGlobalTransformation.TransformPoint(ref startPt);
            inverseGlobalTransformation.TransformPoint(ref endPt);
        }

        geometry.Start = startPt;
        geometry.End = endPt;

        return null;
    }

    public void CreateManipulationNodes(ITransformation<Math.LinearAlgebra.Vector3, double>? globalTransformation, Line geometry, List<ISceneNode<Math.LinearAlgebra.Vector3>> manipulationNodes)
    {
    }

    bool IGeometryNodeFactory<Math.LinearAlgebra.Vector3>.CanEditGeometry(IGeometry<Math.LinearAlgebra.Vector3> geometry) => geometry is Line;

    /// <summary>
    /// A geometry that is not a Line is passed on as null, and the material is passed as null.
    /// </summary>
    ITransformation<Math.LinearAlgebra.Vector3, double> IGeometryNodeFactory<Math.LinearAlgebra.Vector3>.UpdateManipulatedNodeGeometry(ITransformation<Math.LinearAlgebra.Vector3, double> inverseGlobalTransformation,
        ITransformation<Math.LinearAlgebra.Vector3, double> transformation, IGeometry<Math.LinearAlgebra.Vector3> geometry, List<ISceneNode<Math.LinearAlgebra.Vector3>> manipulationNodes, int changedNodeIndex)
        => UpdateManipulatedNodeGeometry(inverseGlobalTransformation, transformation, geometry as Line, manipulationNodes, changedNodeIndex, null);

    #endregion

    #region ISceneNodeFactory

    public bool AddManipulationNodes(ISceneNode<Math.LinearAlgebra.Vector3> manipulatedNode, IGeometry<Math.LinearAlgebra.Vector3> geometry)
    {
        return false;
    }

    /// <summary>
    /// No node is created when CreateTextMaterial is unset or yields null; the surface material may
    /// stay null.
    /// </summary>
    public override ISceneNode<Math.LinearAlgebra.Vector3> CreateObject()
    {
        TextMaterial<Math.LinearAlgebra.Vector3>? textMaterial = CreateTextMaterial?.Invoke();
        SurfaceMaterial<Math.LinearAlgebra.Vector3>? material = CreateMaterial?.Invoke();
        
        return textMaterial is null ? null : new Dimension2(textMaterial)
        {
            Material = material,
            DimensionEndSize = DimensionEndSize,
            DimensionEnd = DimensionEnd,
            CornersOffset = CornersOffset,
            SkipedLenght = SkipedLenght
        };

    }

    public bool UpdateManipulationNodes(ITransformation<Math.LinearAlgebra.Vector3, double>? globalTransformation, IGeometry<Math.LinearAlgebra.Vector3> geometry, List<ISceneNode<Math.LinearAlgebra.Vector3>> manipulationNodes)
    {
        return false;
    }

    public void CreateManipulationNodes(ITransformation<Math.LinearAlgebra.Vector3, double>? globalTransformation, IGeometry<Math.LinearAlgebra.Vector3> geometry, List<ISceneNode<Math.LinearAlgebra.Vector3>> manipulationNodes)
    {
    }
    #endregion

    /// <summary>
    /// The states are listed in order: start point, second point, offset point, end.
    /// </summary>
    protected override string[] CreateStates()
    {
        return [
            BeginState,
                SecondPointState,
                ThirdPointState,
                EndState];
    }

    protected override void OnStateChanged(string oldState, string newState)
    {
        base.OnStateChanged(oldState, newState);

        // Entering the offset state first reorders the two points, so the offset is placed
        // relative to the final PointA and PointB.
        if (newState == ThirdPointState)
            SanitizePoints(EditedNode as Dimension2);
    }

    protected bool UpdateManipulationNodes(ITransformation<Math.LinearAlgebra.Vector3, double>? globalTransformation, Line geometry, List<ISceneNode<Math.LinearAlgebra.Vector3>> manipulationNodes)
    {
        return Helper.UpdateManipulationNodes(globalTransformation, manipulationNodes, new Math.LinearAlgebra.Vector3[] { geometry.Start, geometry.End });
    }

    protected override void PointMoved()
    {
        if (StateMachine.State == BeginState)
        {
            var editorData = EditorData;

            // In every state a fixed position in the editor data stops the cursor from driving the
            // preview.
            if (!editorData.IsPositionFixed)
            {
                var ptn = CursorPositionRelativeToCreatedNode();
                if (EditedNode is Dimension2 dimension)
                {
                    // Both points start at the cursor, giving a zero-length dimension until the
                    // second point is chosen.
                    dimension.PointA = ptn;
                    dimension.PointB = ptn;
                }
                    
                editorData.SetPosition(ptn);
            }
        }
        else if (StateMachine.State == SecondPointState)
        {
            var editorData = EditorData;
            if (!editorData.IsPositionFixed)
            {
                var ptn = CursorPositionRelativeToCreatedNode();
                SetSecondPoint(EditedNode as Dimension2, ptn, NumberFormat);
                editorData.SetPosition(ptn);
            }
        }
        else if (StateMachine.State == ThirdPointState)
        {
            var editorData = EditorData;
            if (!editorData.IsPositionFixed)
            {
                var ptn = CursorPositionRelativeToCreatedNode();
                SetThirdPoint(EditedNode as Dimension2, ptn);
                editorData.SetPosition(ptn);
            }
        }
    }

    /// <summary>
    /// The base call runs before the state checks, then the confirmed point is applied the same way
    /// the preview applies the cursor.
    /// </summary>
    protected override void PointConfirmed(Math.LinearAlgebra.Vector3 point)
    {
        base.PointConfirmed(point);

        if (StateMachine.State == BeginState)
        {
            if (EditedNode is Dimension2 dimension)
            {
                dimension.PointA = point;
                dimension.PointB = point;
            }
        }
        else if (StateMachine.State == SecondPointState)
            SetSecondPoint(EditedNode as Dimension2, point, NumberFormat);
        else if (StateMachine.State == ThirdPointState)
            SetThirdPoint(EditedNode as Dimension2, point);
    }

    protected override FactoryMode[] CreateFactoryModes()
    {
        return [new FactoryMode(nameof(Dimension2), Name)];
    }

    protected override string GetMessage(string state)
    {
        if (state == BeginState)
            return Common.Collections.ResourceValue<string>.GetValue(nameof(Modelling.Properties.Resources.SceneNodeFactory_ConfirmFirstPoint));
        
        if (state == SecondPointState)
            return Common.Collections.ResourceValue<string>.GetValue(nameof(Modelling.Properties.Resources.SceneNodeFactory_ConfirmSecondPoint));
        
        // The offset and end states show no prompt.
        return null;
    }

    protected override void CreateManipulationNodes(ISceneNode<Math.LinearAlgebra.Vector3> manipulatedNode, List<ISceneNode<Math.LinearAlgebra.Vector3>> manipulationNodes, out IGeometry<Math.LinearAlgebra.Vector3>? geometry)
    {
        geometry = null;
        if (manipulatedNode is Dimension2 dimension)
        {
            // Three nodes are added, in the order PointA, PointB, corner midpoint, to match the
            // control points in UpdateManipulationNodes and the indices read by
            // UpdateManipulatedNode. A null template adds null entries.
            manipulationNodes.Add(ManipulationNodeTemplate?.CloneOrDefault());
            manipulationNodes.Add(ManipulationNodeTemplate?.CloneOrDefault());            
            manipulationNodes.Add(ManipulationNodeTemplate?.CloneOrDefault());
            geometry = (dimension.LinesNode as IGeometryNode<Math.LinearAlgebra.Vector3>)?.Geometry!;
        }
    }

    protected override void CreateManipulationNodes(ISceneNode<Math.LinearAlgebra.Vector3> manipulatedNode, List<ISceneNode<Math.LinearAlgebra.Vector3>> manipulationNodes, IGeometry<Math.LinearAlgebra.Vector3> geometry)
    {

    }

    protected override bool IsNodeValid(ISceneNode<Math.LinearAlgebra.Vector3> sceneNode)
    {
        return true;
    }

    protected override bool UpdateManipulationNodes(ISceneNode<Math.LinearAlgebra.Vector3> manipulatedNode, IGeometry<Math.LinearAlgebra.Vector3> geometry, List<ISceneNode<Math.LinearAlgebra.Vector3>> manipulationNodes)
    {
        if (manipulatedNode is Dimension2 dimension)
        {
            // The third control point is the midpoint between CornerA and CornerB, which places
            // the handle on the offset line.
            var controlPoints = new Math.LinearAlgebra.Vector3[] { dimension.PointA, dimension.PointB, (dimension.CornerA + dimension.CornerB) / 2.0 };
            return Helper.UpdateManipulationNodes(dimension.GlobalTransformation, manipulationNodes, controlPoints);
        }

        return false;
    }

    protected override void UpdateManipulatedNode(SceneNodeData sceneNodeData, int changedNodeIndex)
    {
        Dimension2 dimension = (sceneNodeData.SceneNode as Dimension2)!;
        // Manipulation node positions are world offsets; the inverse global transformation brings
        // them into the dimension's local space, where PointA and PointB live.
        MatrixD3 inverseTrafo = dimension.GlobalTransformation.ToMatrixD3().Inverse;

        var point1 = sceneNodeData.ManipulationNodes[0].GlobalTransformation.ToMatrixD3().Offset;
        var point2 = sceneNodeData.ManipulationNodes[1].GlobalTransformation.ToMatrixD3().Offset;
        var point3 = sceneNodeData.ManipulationNodes[2].GlobalTransformation.ToMatrixD3().Offset;

        inverseTrafo.TransformPoint(ref point1);
        inverseTrafo.TransformPoint(ref point2);
        inverseTrafo.TransformPoint(ref point3);

        // Index 0 or 1 means an endpoint moved. Both endpoints are taken from nodes 0 and 1, and
        // SetSecondPoint recomputes the value and the offset direction while keeping the offset
        // length.
        if (changedNodeIndex<=1)
        {
            dimension.PointA = point1;
            var previousOutgoing = dimension.OutgoingDirection;
            SetSecondPoint(dimension, point2, NumberFormat);

            var outgoing = dimension.OutgoingDirection;

            if (!outgoing.IsZero)
            {
                var normal = dimension.PointA - dimension.PointB;
                if (!normal.IsZero)
                {
                    // The new perpendicular is flipped to the side of the previous offset and
                    // scaled to the current offset length. Passing point2 plus that vector to
                    // SetThirdPoint keeps the dimension line on the same side and at the same
                    // distance.
                    var dim3 = GetOutgoingDirection(dimension);
                    //ensure same direction for dim3 with the outgoing vector
                    if (dim3.DotProduct(previousOutgoing) < 0)
                        dim3.Negate();
                    var normalized = dim3.Normalized;
                    outgoing = dimension.OutgoingDirection;
                    dim3 = normalized * outgoing.Norm;
                    SetThirdPoint(dimension, point2 + dim3);
                }
            }
        }
        else
        {
            // Index 2 moves only the offset. With no offset yet, the perpendicular of A−B is used,
            // flipped so that its dot product with point3 is not negative.
            var outgoing = dimension.OutgoingDirection;
            if (outgoing.IsZero)
            {
                outgoing = (dimension.PointA - dimension.PointB).Perpendicular;
                if (outgoing.DotProduct(point3) < 0)
                    outgoing.Negate();
            }
            var offsetPoint = (dimension.PointA + dimension.PointB) / 2.0;
            // point3 is projected onto the line through the midpoint of A and B along the offset,
            // so only movement across the dimension counts. It is then re-based on PointB, since
            // SetThirdPoint measures from there, and CornersOffset is added along the offset. For
            // example, with A=(0,0,0), B=(2,0,0), offset (0,1,0), CornersOffset 0 and
            // point3=(1.5,3,0): the projection is (1,3,0), giving (2,3,0).
            point3 = Math.LinearAlgebra.Geometry.Helper.LineClosestPoint(point3, offsetPoint, outgoing, LineTypes.Line);
            var point3Next = dimension.PointB + (point3 - offsetPoint) + outgoing.Normalized * CornersOffset;
            SetThirdPoint(dimension, point3Next);
        }
    }

    /// <summary>
    /// Swaps the points when B−A points the wrong way. If AbsMaxComponentIndex is 0 the sign of X1
    /// decides; for any other index the sign of X2 decides. A zero-length dimension is left as it
    /// is. For example, A=(5,1,0) and B=(1,2,0) give B−A=(−4,1,0), index 0, X1 negative, so the
    /// points are swapped.
    /// </summary>
    private static void SanitizePoints(Dimension2? dimension)
    {
        if (dimension is null)
            return;

        var orientationVector = dimension.PointB - dimension.PointA;
        
        if (orientationVector.IsZero)
            return;

        bool needsSwap = false;

        if (orientationVector.AbsMaxComponentIndex == 0)
            needsSwap = orientationVector.X1 < 0;
        else
            needsSwap = orientationVector.X2 < 0;

        if (needsSwap)
        {
            var point1 = dimension.PointA;
            var point2 = dimension.PointB;
            Common.Helper.Swap(ref point1, ref point2);
            dimension.PointA = point1;
            dimension.PointB = point2;
        }
    }

    /// <summary>
    /// Sets PointB and shows the A–B length times 1000 in the given format; a length of 0.25 with
    /// "F0" shows "250". The offset is turned perpendicular to the new A–B direction. It keeps its
    /// current length, or 0.01 when there is no offset yet.
    /// </summary>
    private void SetSecondPoint(Dimension2? dimension, Math.LinearAlgebra.Vector3 point, string format)
    {
        if (dimension is null)
            return;

        dimension.PointB = point;
        var normal = dimension.PointB - dimension.PointA;
        var dist = normal.Norm;
        dimension.Value = (dist * 1000.0).ToString(format);
        double offsetDist = 0.01;
        if (!dimension.OutgoingDirection.IsZero)
            offsetDist = dimension.OutgoingDirection.Norm;
        var newOffset = GetOutgoingDirection(dimension);
        //keep length because it might be already adjusted
        dimension.OutgoingDirection = newOffset * offsetDist;
    }

    private void SetThirdPoint(Dimension2? dimension, Math.LinearAlgebra.Vector3 point)
    {
        if (dimension is null)
            return;

        var direction = dimension.PointB - dimension.PointA;

        if (direction.AbsMaxComponentIndex == 0)
        {
            if (direction.X1 < 0)
                direction.Negate();
        }
        else
        {
            if (direction.X2 < 0)
                direction.Negate();
        }
        
        // The signed distance of the point from PointB along the unit perpendicular decides the
        // side.
        var outgoingDirection = GetOutgoingDirection(dimension);
        var orientationCoord = outgoingDirection.DotProduct( point - dimension.PointB);       
        outgoingDirection.Product(orientationCoord);
        dimension.OutgoingDirection = outgoingDirection;
        const double Tolerance = 1e-12;
        // Values at or above −1e-12 count as the positive side, so a point on the dimension line
        // puts the text outside and not inverted. A negative side puts it inside and inverted.
        if (orientationCoord > -Tolerance)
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

    /// <summary>
    /// Returns the unit vector of (A−B) normalized crossed with the working plane normal, or zero
    /// when the points coincide. For example, A−B=(−1,0,0) with normal (0,0,1) gives (0,1,0).
    /// </summary>
    Math.LinearAlgebra.Vector3 GetOutgoingDirection(Dimension2 dimension)
    {
        Math.LinearAlgebra.Vector3 outgoingDirection = Math.LinearAlgebra.Vector3.Zero;
        var direction = dimension.PointA - dimension.PointB;
        if (!direction.IsZero)
        {
            var normal = Nodes.D3.Helper.WorldSpacePlaneNormal(Observable.WorkingPlane);
            var normalized = direction.Normalized;
            normalized = normalized.CrossProduct(normal);
            outgoingDirection = normalized.Normalized;
        }
        return outgoingDirection;
    }
        #endregion
}
