/*
 * Drives the interactive, step-by-step creation and later resizing of an ellipsoid scene node. A
 * state machine walks through a begin state, a second-point state, a height state and an end
 * state. Cursor moves preview the shape, and confirmed points fix it. The fields _first, _second
 * and _plane are shared between PointMoved, PointConfirmed and UpdatePositionAndSize, so the begin
 * state must be confirmed first because it sets the plane. After creation, dragging a manipulation
 * node resizes the geometry against an anchor node and returns the translation that recentres it.
 */
using System.Collections.Generic;

using LorsaRa.Common;
using LorsaRa.Common.Collections;
using LorsaRa.Common.PropertyDefinitions;
using LorsaRa.Common.StateMachine;
using LorsaRa.Math;
using LorsaRa.Math.LinearAlgebra;
using LorsaRa.Math.LinearAlgebra.Geometry;
using LorsaRa.Math.LinearAlgebra.Geometry.D3;
using LorsaRa.Modelling.Scene.Factories;
using LorsaRa.Modelling.Scene.Nodes;

namespace LorsaRa.Modelling.Scene.D3.Factories
{
  public class EllipsoidNodeFactory
    : GeometryNodeFactory<Ellipsoid>
  {
    /// <summary>
    /// First confirmed point, which is also the in-plane base corner of the width/depth rectangle.
    /// </summary>
    private Vector3 _first;
    /// <summary>
    /// Opposite corner of the width/depth rectangle, kept on _plane; later the base point for
    /// measuring height.
    /// </summary>
    private Vector3 _second;
    /// <summary>
    /// Drawing plane through _first; its normal orients the node and the height extrusion.
    /// </summary>
    private Plane _plane;

    public EllipsoidNodeFactory() : base()
    {
    }

    public override string Name => ResourceValue<string>.GetValue("Ellipsoid");

    public override IEnumerable<IProperty> AvailableProperties
    {
      get
      {
        // Yields only the editor values that make sense in the current step; the end state yields
        // none.
        if (BeginState == StateMachine.State)
          yield return LorsaRa.Common.PropertyDefinitions.Helper.SubProperty(EditorDataProperty, EditorData<Vector3>.PositionProperty, null);
        else if (SecondPointState == StateMachine.State)
        {
          yield return LorsaRa.Common.PropertyDefinitions.Helper.SubProperty(EditorDataProperty, EditorData<Vector3>.WidthProperty, null);
          yield return LorsaRa.Common.PropertyDefinitions.Helper.SubProperty(EditorDataProperty, EditorData<Vector3>.DepthProperty, null);
          yield return LorsaRa.Common.PropertyDefinitions.Helper.SubProperty(EditorDataProperty, EditorData<Vector3>.PositionProperty, null);
        }
        else if (HeightState == StateMachine.State)
        {
          yield return LorsaRa.Common.PropertyDefinitions.Helper.SubProperty(EditorDataProperty, EditorData<Vector3>.HeightProperty, null);
        }
      }
    }

    public override string Id
    {
      get { return "Ellipsoid"; }
    }

    public override ITransformation<Vector3, double> UpdateManipulatedNodeGeometry(
      ITransformation<Vector3, double> inverseGlobalTransformation,
      ITransformation<Vector3, double> transformation, Ellipsoid geometry,
      List<ISceneNode<Vector3>> manipulationNodes, int changedNodeIndex)
    {
      // The anchor node is looked up with the cuboid factory's index rule; its position and the
      // dragged node's position together define the new extent.
      int anchorNodeIndex = CuboidNodeFactory.GetAnchorNodeIndex(changedNodeIndex);

      var globalNodePosition = Vector3.Zero;
      var anchorNodePosition = Vector3.Zero;

      // Transforming the zero vector yields each node's origin in global space.
      manipulationNodes[changedNodeIndex].GlobalTransformation.TransformPoint(ref globalNodePosition);
      manipulationNodes[anchorNodeIndex].GlobalTransformation.TransformPoint(ref anchorNodePosition);

      // Both points are brought back into the node's own space so that the size is measured there;
      // with no inverse, global coordinates are used as they are.
      if (inverseGlobalTransformation != null)
      {
        inverseGlobalTransformation.TransformPoint(ref globalNodePosition);
        inverseGlobalTransformation.TransformPoint(ref anchorNodePosition);
      }

      return UpdatePositionAndSizeFromManipulationNodes(transformation, geometry, globalNodePosition, anchorNodePosition);
    }

    protected override void CreateManipulationNodes(ITransformation<Vector3, double> globalTransformation, Ellipsoid geometry,
      List<ISceneNode<Vector3>> manipulationNodes)
    {
      var manipulationNodeTemplate = ManipulationNodeTemplate;
      if (manipulationNodeTemplate == null)
        return;

      // Four visible handles are added first, then four hidden ones; nothing is added when there
      // is no template.
      for (int i = 0; i < 4; ++i)
        manipulationNodes.Add(manipulationNodeTemplate.CloneOrDefault(null));
      for (int i = 0; i < 4; ++i)
      {
        var manipulationNode = manipulationNodeTemplate.CloneOrDefault(null);
        manipulationNode.IsVisible = false;
        manipulationNodes.Add(manipulationNode);
      }
    }

    protected override string[] CreateStates()
    {
      return new[] { BeginState, SecondPointState, HeightState, EndState };
    }

    protected override Ellipsoid CreateGeometry()
    {
      return new Ellipsoid();
    }

    protected override void PointMoved()
    {
      if (BeginState == StateMachine.State)
      {
        if (!EditorData.IsPositionFixed)
        {
          Vector3 candidate = CursorPositionRelativeToCreatedNode();
          // Both points coincide, so the shape has zero size until the second step.
          _first = _second = candidate;

          EditorData.SetPosition(candidate);
        }
      }
      else if (SecondPointState == StateMachine.State)
      {
        if (!EditorData.IsPositionFixed)
        {
          // Guess plane
          Helper.TryGuessPlane(_first, CursorPositionRelativeToCreatedNode(), CursorNormalRelativeToCreatedNode(), ref _plane);

          // Project
          _second = ProjectCursorPositionToPlane(_plane);

          UpdatePositionAndSize();
        }
      }
      else if (HeightState == StateMachine.State)
      {
        UpdatePositionAndSize();
      }
    }

    protected override void PointConfirmed(Vector3 point)
    {
      base.PointConfirmed(point);
      if (BeginState == StateMachine.State)
      {
        _first = point;
        _second = _first;
        // The plane takes the surface normal under the cursor, and the node is moved to the first
        // point without rotation for now.
        _plane = new Plane(_first, CursorNormalRelativeToCreatedNode());
        EditedNode.Transformation = MatrixD3.Translation(_first);
      }
      else if (SecondPointState == StateMachine.State)
      {
        _second = _plane.ProjectPointOnPlane(point);
        UpdatePositionAndSize();
      }
      else if (HeightState == StateMachine.State)
      {
        Vector3 projectedPoint = point;
        _first.X2 = (_second - projectedPoint).Norm;
        UpdatePositionAndSize();
      }
    }

    protected override void OnStateChanged(string oldState, string newState)
    {
      // The working plane exists only during the height step, so it is removed on leaving that
      // step and built on entering it.
      if (oldState == HeightState)
        Helper.RemoveHeightExtrusionWorkingPlane(this);
      if (newState == HeightState)
      {
        // A shape with no valid surface, such as zero width or depth, skips the height step
        // entirely.
        if (!EditedGeometry.IsValidSurface)
          StateMachine.MoveStateForward();
        else
          Helper.PrepareHeightExtrusionWorkingPlane(this, _second, _plane.Normal);
      }

      base.OnStateChanged(oldState, newState);
    }

    protected override void DoUnsubscribe(ISceneViewerHost<Vector3> observable)
    {
      // This also clears the working plane when creation stops mid-height-step.
      Helper.RemoveHeightExtrusionWorkingPlane(this);
      base.DoUnsubscribe(observable);
    }

    protected override FactoryMode[] CreateFactoryModes()
    {
      return new[] { new FactoryMode("Ellipsoid", Name, null) };
    }

    protected override string GetMessage(string state)
    {
      if (state == BeginState)
        return ResourceValue<string>.GetValue("SceneNodeFactory_ConfirmFirstPoint");
      if (state == SecondPointState)
        return ResourceValue<string>.GetValue("SceneNodeFactory_ConfirmSecondPoint");
      if (state == HeightState)
        return ResourceValue<string>.GetValue("SceneNodeFactory_ConfirmHeight");
      return null;
    }

    protected override bool MoveStateForwardAfterPointConfirmed()
    {
      if (SecondPointState == StateMachine.State)
      {
        var halfSizeAfterThirdPointConfirmation = EditedGeometry.HalfSize;
        // The step advances only if both half width and half depth exceed 1e-12; otherwise the
        // factory stays in the second-point step.
        return halfSizeAfterThirdPointConfirmation.Width > 1e-12 && halfSizeAfterThirdPointConfirmation.Depth > 1e-12;
      }
      return base.MoveStateForwardAfterPointConfirmed();
    }

    protected override bool UpdateManipulationNodes(ITransformation<Vector3, double> globalTransformation, Ellipsoid geometry,
      List<ISceneNode<Vector3>> manipulationNodes)
    {
      return Helper.UpdateManipulationNodes(globalTransformation, manipulationNodes, geometry.TransformedCorners);
    }

    private static ITransformation<Vector3, double> UpdatePositionAndSizeFromManipulationNodes(ITransformation<Vector3, double> transformation, Ellipsoid geometry, Vector3 first, Vector3 second)
    {
      Vector3 offset;
      // The full size is halved into HalfSize, so a size of (2,4,6) gives a half size of (1,2,3);
      // a zero size leaves the geometry unchanged.
      Vector3 newSize3D = Helper.GetSize(first, second, OriginLocation3D.Center, out offset);
      if (!newSize3D.IsZero)
        geometry.HalfSize = new Size3(newSize3D.X1 / 2d, newSize3D.X2 / 2d, newSize3D.X3 / 2d);
      // A negligible offset (squared norm below 1e-15) returns null, meaning no translation is
      // needed.
      if (offset.NormSquared < 1e-15)
        return null;
      // The offset is turned into the node's frame before it becomes a translation.
      if (transformation != null)
        transformation.TransformVector(ref offset);
      return MatrixD3.Translation(offset);
    }

    private void UpdatePositionAndSize()
    {
      if (HeightState == StateMachine.State)
      {
        double height = 0;
        if (EditorData.IsHeightFixed)
          height = EditorData.Height;
        else
        {
          // Height is the distance from the cursor to _second and is written back so the editor
          // shows it.
          height = (CursorPositionRelativeToCreatedNode() - _second).Norm;
          EditorData.SetHeight(height);
        }

        double oldHeight = EditedGeometry.HalfSize.Height * 2d;

        // The node is only touched when the height really changes, within 1e-12.
        if (!DoubleHelper.Equal(height, oldHeight, 1e-12))
        {
          // The centre moves by half the growth along local Y, so the side at negative Y stays
          // put. For example, going from an old height of 2 to a new height of 5 gives a delta of
          // 1.5 and a half height of 2.5.
          Vector3 delta = new Vector3(0, (height - oldHeight) / 2d, 0);
          var transformation = EditedNode.Transformation;
          transformation?.TransformVector(ref delta);
          EditedNode.Transform(MatrixD3.Translation(delta));
          EditedGeometry.HalfSize = new Size3(EditedGeometry.HalfSize.Width, height / 2d, EditedGeometry.HalfSize.Depth);
        }
      }
      else
      {
        // The orientation comes from the plane normal, and the centre is placed halfway along the
        // offset from _first.
        MatrixD3 transformation = Helper.CreateTransformationFromPlaneNormal(_plane.Normal);
        Vector3 offset;
        bool widthFirst;
        Vector2 widthDepth = Helper.GetSizeWidthDepth(this.EditorData, transformation, _first, _second, out offset,
          out widthFirst);
        transformation.Offset = _first + offset / 2d;
        // A zero rectangle keeps the previous transformation and size. Half height is 0 here, so
        // the shape stays flat until the height step.
        if (!widthDepth.IsZero)
        {
          EditedNode.Transformation = transformation;
          EditedGeometry.HalfSize = new Size3(widthDepth.X1 / 2d, 0, widthDepth.X2 / 2d);
        }

        // Values the user has fixed are not overwritten by the computed width or depth.
        if (!EditorData.IsWidthFixed)
          EditorData.SetWidth(widthDepth.X1);
        if (!EditorData.IsDepthFixed)
          EditorData.SetDepth(widthDepth.X2);
      }
    }
  }
}
