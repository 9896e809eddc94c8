/*
 * Builds a polyline interactively through a state machine, and lets existing polyline vertices be
 * moved, removed and added. In the begin state the first confirmed point becomes the node's
 * translation, and the geometry gets a fixed vertex at the local origin plus a trailing vertex. In
 * the points state cursor movement keeps overwriting that trailing vertex, and each confirmation
 * fixes it. Releasing the mouse or pressing Enter then appends a copy of the last vertex as the
 * next trailing one. Confirming the same spot as the previous vertex advances to the end state,
 * which drops the trailing vertex. For editing, manipulation nodes are created one per vertex, so
 * node index and vertex index match.
 */
using System.Collections.Generic;
using System.Linq;
using LorsaRa.Common;
using LorsaRa.Common.Collections;
using LorsaRa.Common.PropertyDefinitions;
using LorsaRa.Math.LinearAlgebra;
using LorsaRa.Math.LinearAlgebra.Geometry;
using LorsaRa.Math.LinearAlgebra.Geometry.D3;
using LorsaRa.Modelling.Scene.Factories;
using LorsaRa.Modelling.Scene.Nodes;

namespace LorsaRa.Modelling.Scene.D3.Factories
{
  /// <inheritdoc />
  public class PolylineNodeFactory : GeometryNodeFactory<Polyline>
  {
    /// <summary>Initializes a new instance of the <see cref="PolylineNodeFactory" /> class.</summary>
    public PolylineNodeFactory()
    {
    }

    /// <inheritdoc />
    public override string Name => ResourceValue<string>.GetValue("Polyline");

    /// <inheritdoc />
    public override IEnumerable<IProperty> AvailableProperties
    {
      get
      {
        // Offers position alone in the begin and add-point states, distance plus position while
        // points are being placed, and nothing in any other state.
        if (this.StateMachine.State == ObservableWithStateMachine<Vector3>.BeginState)
        {
          yield return EditorDataProperty.SubProperty(EditorData<Vector3>.PositionProperty);
        }
        else if (this.StateMachine.State == PolylineNodeFactory.PointsState)
        {
          yield return EditorDataProperty.SubProperty(EditorData<Vector3>.DistanceProperty);
          yield return EditorDataProperty.SubProperty(EditorData<Vector3>.PositionProperty);
        }
        else if (this.StateMachine.State == PolylineNodeFactory.AddPointState)
        {
          yield return EditorDataProperty.SubProperty(EditorData<Vector3>.PositionProperty);
        }
      }
    }

    /// <inheritdoc />
    public override string Id => "Polyline";

    /// <inheritdoc />
    public override ITransformation<Vector3, double> UpdateManipulatedNodeGeometry(
      ITransformation<Vector3, double> inverseGlobalTransformation, ITransformation<Vector3, double> transformation,
      Polyline geometry, List<ISceneNode<Vector3>> manipulationNodes, int changedNodeIndex)
    {
      // Takes the origin of the dragged node's global transformation as its world position, then
      // maps it into the polyline's local space. The result is stored at the same index, relying
      // on the one-node-per-vertex order from CreateManipulationNodes.
      Vector3 point = Vector3.Zero;
      manipulationNodes[changedNodeIndex].GlobalTransformation?.TransformPoint(ref point);
      inverseGlobalTransformation?.TransformPoint(ref point);
      geometry.Points[changedNodeIndex] = point;

      return null;
    }

    /// <inheritdoc />
    public override void OnEnter()
    {
      // The state is read before base.OnEnter runs, so the check tests the state in force when
      // Enter was pressed.
      string state = this.StateMachine.State;
      base.OnEnter();

      if (state == PolylineNodeFactory.PointsState && this.IsEnabled)
      {
        // The copied vertex becomes the new trailing vertex that PointMoved overwrites.
        this.EditedGeometry.Points.Add(this.EditedGeometry.Points.Last());
      }
    }

    /// <inheritdoc />
    public override void OnBack()
    {
      // Drops the trailing vertex, and returns to the base behaviour once only the starting
      // vertices are left. With 3 vertices, one is removed and placing continues with 2. With 2,
      // one is removed, the rest is cleared and base.OnBack runs.
      int numPoints = this.EditedGeometry.Points.Count;
      if (numPoints > 0)
      {
        this.EditedGeometry.Points.RemoveAt(numPoints - 1);
      }

      if (numPoints <= 2)
      {
        this.EditedGeometry.Points.Clear();
        base.OnBack();
      }
    }

    /// <inheritdoc />
    protected override void CreateManipulationNodes(ITransformation<Vector3, double> globalTransformation,
      Polyline geometry, List<ISceneNode<Vector3>> manipulationNodes)
    {
      // Without a template no nodes are made. Otherwise one clone is made per vertex, so node i
      // handles Points[i].
      if (this.ManipulationNodeTemplate == null)
      {
        return;
      }

      for (int i = 0; i < geometry.Points.Count; i++)
      {
        manipulationNodes.Add(this.ManipulationNodeTemplate.CloneOrDefault());
      }
    }

    /// <inheritdoc />
    protected override string[] CreateStates() =>
      new[]
      {
        ObservableWithStateMachine<Vector3>.BeginState,
        PolylineNodeFactory.PointsState,
        ObservableWithStateMachine<Vector3>.EndState
      };

    /// <inheritdoc />
    protected override Polyline CreateGeometry() => new();

    /// <inheritdoc />
    protected override void PointMoved()
    {
      if (this.StateMachine.State == ObservableWithStateMachine<Vector3>.BeginState)
      {
        if (!this.EditorData.IsPositionFixed)
        {
          Vector3 relativePosition = this.CursorPositionRelativeToCreatedNode();
          this.EditorData.SetPosition(relativePosition);
        }
      }
      else if (this.StateMachine.State == PolylineNodeFactory.PointsState)
      {
        Polyline geometry = this.EditedGeometry;
        // An empty list in the points state has no trailing vertex to move, so the state steps
        // back to begin.
        if (geometry.Points.Count == 0)
        {
          this.StateMachine.MoveStateBackward();
          return;
        }

        if (!this.EditorData.IsPositionFixed)
        {
          Vector3 relativePosition = this.CursorPositionRelativeToCreatedNode();
          this.EditorData.SetPosition(relativePosition);

          // The editor position is relative to the node. The inverse transformation turns it into
          // the polyline's local coordinates before it replaces the trailing vertex.
          Vector3 point = relativePosition;
          this.EditedNode.InverseTransformation?.TransformPoint(ref point);

          geometry.Points[geometry.Points.Count - 1] = point;
        }
      }
      else if (this.StateMachine.State == PolylineNodeFactory.AddPointState)
      {
        // In the add-point state the new-point node is set up against the vertex list on every
        // move, before the editor position is updated.
        this.SetupNewPointManipulationNode(this.EditedGeometry.Points, true);

        if (!this.EditorData.IsPositionFixed)
        {
          Vector3 relativePosition = this.CursorPositionRelativeToCreatedNode();
          this.EditorData.SetPosition(relativePosition);
        }
      }
    }

    /// <inheritdoc />
    protected override bool MoveStateForwardAfterPointConfirmed() =>
      this.StateMachine.State != PolylineNodeFactory.PointsState;

    /// <inheritdoc />
    protected override void PointConfirmed(Vector3 point)
    {
      // Base handling runs first, and the branches below then use the state as it stands after it.
      base.PointConfirmed(point);

      if (this.StateMachine.State == ObservableWithStateMachine<Vector3>.BeginState)
      {
        // The node is translated to the confirmed point, so the first vertex sits at the local
        // origin. Two zero vertices are added: the fixed first vertex and the trailing one that
        // PointMoved drags.
        this.EditedGeometry.Points.Clear();
        this.EditedNode.Transformation = MatrixD3.Translation(point);
        this.EditedGeometry.Points.Add(Vector3.Zero);
        this.EditedGeometry.Points.Add(Vector3.Zero);
      }
      else if (this.StateMachine.State == PolylineNodeFactory.PointsState)
      {
        Polyline geometry = this.EditedGeometry;
        if (geometry.Points.Count == 0)
        {
          this.StateMachine.MoveStateBackward();
          return;
        }

        // The confirmed point is compared in local space with the vertex before the trailing one.
        // For example, with Points [(0,0,0),(2,0,0),(2,0,0)], confirming local (2,0,0) matches
        // Points[1], so creation moves forward. Any other point becomes the fixed last vertex and
        // resets the editor data.
        this.EditedNode.InverseTransformation?.TransformPoint(ref point);
        if (geometry.Points[geometry.Points.Count - 2] != point)
        {
          geometry.Points[geometry.Points.Count - 1] = point;
          this.EditorData.Reset();
        }
        else
        {
          this.StateMachine.MoveStateForward();
        }
      }
      else if (this.StateMachine.State == PolylineNodeFactory.AddPointState)
      {
        this.AddNewPointToList(this.EditedGeometry.Points);
      }
    }

    /// <inheritdoc />
    protected override void OnStateChanged(string oldState, string newState)
    {
      // Entering the points state with no vertices skips straight past it.
      if (newState == PolylineNodeFactory.PointsState)
      {
        if (this.EditedGeometry.Points.Count == 0)
        {
          this.StateMachine.MoveStateForward();
        }
      }
      else if (newState == ObservableWithStateMachine<Vector3>.EndState && this.NewPointNode == null)
      {
        // When creation ends without a new-point node, the last vertex (the trailing copy) is
        // removed. Nothing is removed if there is no geometry or the list is empty.
        INotifyChangedList<Vector3> list = this.EditedGeometry?.Points;
        if (!list.IsNullOrEmpty())
        {
          list.RemoveAt(list.Count - 1);
        }
      }

      // Base handling runs after the vertex list has been adjusted.
      base.OnStateChanged(oldState, newState);
    }

    /// <inheritdoc />
    protected override FactoryMode[] CreateFactoryModes() =>
      new[] { new FactoryMode("PolylineByPoints", this.Name) };

    /// <inheritdoc />
    protected override string GetMessage(string state)
    {
      // Prompts exist only for the begin and points states; any other state gets null.
      if (state == ObservableWithStateMachine<Vector3>.BeginState)
      {
        return ResourceValue<string>.GetValue("SceneNodeFactory_ConfirmFirstPoint");
      }

      if (state == PolylineNodeFactory.PointsState)
      {
        return ResourceValue<string>.GetValue("SceneNodeFactory_ConfirmNextPoint");
      }

      return null;
    }

    /// <inheritdoc />
    protected override void OnSceneEditorLeftMouseUp()
    {
      // As in OnEnter, the state is captured before the base call. A copy of the last vertex is
      // then appended as the next trailing vertex, but only if there is a vertex to copy.
      string state = this.StateMachine.State;
      base.OnSceneEditorLeftMouseUp();

      if (state == PolylineNodeFactory.PointsState && this.IsEnabled && this.EditedGeometry.Points.Count > 0)
      {
        this.EditedGeometry.Points.Add(this.EditedGeometry.Points.Last());
      }
    }

    /// <inheritdoc />
    protected override bool UpdateManipulationNodes(ITransformation<Vector3, double> globalTransformation,
      Polyline geometry,
      List<ISceneNode<Vector3>> manipulationNodes) =>
      Helper.UpdateManipulationNodes(globalTransformation, manipulationNodes, geometry.Points);

    /// <inheritdoc />
    protected override bool RemovePoint(SceneNodeData nodeData, ISceneNode<Vector3> manipulationNode)
    {
      // The manipulation node's world position is mapped into the polyline node's local space so
      // it can be compared with the stored vertices.
      Vector3 globalPoint = Vector3.Zero;
      manipulationNode.GlobalTransformation?.TransformPoint(ref globalPoint);

      Polyline geometry = nodeData.Geometry as Polyline;

      nodeData.SceneNode.InverseGlobalTransformation?.TransformPoint(ref globalPoint);

      // The search runs from the end, so when two vertices share coordinates the later one is
      // removed. Only one vertex is removed per call, and false means no vertex matched.
      for (int i = geometry.Points.Count - 1; i >= 0; i--)
      {
        if (geometry.Points[i].VectorEqual(globalPoint))
        {
          geometry.Points.RemoveAt(i);
          return true;
        }
      }

      return false;
    }

    /// <inheritdoc />
    protected override bool
      AddPoint(SceneNodeData nodeData, ISceneNode<Vector3> manipulationNode, object parameter)
    {
      // The chosen node becomes the edited node, and the state machine is switched to the
      // add-point state, which is not among the creation states. The call always reports success.
      this.EditedNode = nodeData.SceneNode;

      this.SetStateMachineToAddPoint(PolylineNodeFactory.AddPointState);
      this.IsEnabled = true;
      return true;
    }
  }
}
