/*
 * Builds polygon scene nodes interactively through a state machine and lets existing polygons be
 * edited afterwards. The begin state places the node's origin at the first confirmed point. The
 * points state then collects vertices, always overwriting the trailing vertex that follows the
 * cursor. Mouse-up and enter duplicate that vertex so a fresh one trails the cursor, and
 * confirming the previous vertex again ends input. Vertices are stored in node-local space,
 * converted through the node's inverse transformation. After creation, manipulation nodes (one per
 * vertex, in vertex order) move, remove or add vertices.
 */
using LorsaRa.Common;
using LorsaRa.Common.Collections;
using LorsaRa.Common.PropertyDefinitions;
using LorsaRa.Math.LinearAlgebra;
using LorsaRa.Math.LinearAlgebra.Geometry;
using LorsaRa.Math.LinearAlgebra.Geometry.D2;
using LorsaRa.Modelling.Scene.Factories;
using LorsaRa.Modelling.Scene.Nodes;
using LorsaRa.Modelling.Scene.Nodes.D2;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

namespace LorsaRa.Modelling.Scene.D2.Factories
{
	public class PolygonNodeFactory : GeometryNodeFactory<Polygon>
	{
		public PolygonNodeFactory()
		{
		}
		public override string Name => ResourceValue<string>.GetValue( "Polygon" );
		public override IEnumerable<IProperty> AvailableProperties
		{
			get
			{
				// The offered editor properties depend on the current state; only the points state
				// also exposes a distance.
				if( StateMachine.State == BeginState )
				{
					yield return EditorDataProperty.SubProperty( EditorData<Vector2>.PositionProperty );
				}
				else if( StateMachine.State == PointsState )
				{
					yield return EditorDataProperty.SubProperty( EditorData<Vector2>.DistanceProperty );
					yield return EditorDataProperty.SubProperty( EditorData<Vector2>.PositionProperty );
				}
				else if( StateMachine.State == AddPointState )
				{
					yield return EditorDataProperty.SubProperty( EditorData<Vector2>.PositionProperty );
				}
			}
		}
		public override string Id => "Polygon";
		/// <summary>
		/// The handle's world position is found by transforming the origin through its global
		/// transformation, then mapped into the polygon's local space. It overwrites the vertex
		/// with the same index, so handle order must match vertex order.
		/// </summary>
		public override ITransformation<Vector2, double>? UpdateManipulatedNodeGeometry( ITransformation<Vector2, double> inverseGlobalTransformation, ITransformation<Vector2, double> transformation, Polygon geometry, List<ISceneNode<Vector2>> manipulationNodes, int changedNodeIndex )
		{
			Vector2 pointGlobal = Vector2.Zero;
			manipulationNodes[changedNodeIndex].GlobalTransformation?.TransformPoint( ref pointGlobal );
			inverseGlobalTransformation?.TransformPoint( ref pointGlobal );
			geometry.Points[changedNodeIndex] = pointGlobal;

			return null;
		}

		public override void OnEnter()
		{
			// The state is read before base.OnEnter because the base call may change it; the
			// duplicate must be made only when input was in the points state.
			string lastState = StateMachine.State;
			base.OnEnter();

			if( lastState == PointsState && IsEnabled )
			{
				Vector2 lastPoint = EditedGeometry.Points[PointIndexFromEnd( 0 )];
				EditedGeometry.Points.Add( lastPoint );
			}
		}
		public override void OnBack()
		{
			// Example: [A, B] becomes [A] and creation continues; [A] becomes [] and the base back
			// step also runs.
			int pointCount = EditedGeometry.Points.Count;
			if( pointCount > 0 )
			{
				EditedGeometry.Points.RemoveAt( PointIndexFromEnd( 0 ) );
			}
			if( pointCount == 1 )
				base.OnBack();
		}

		protected override void CreateManipulationNodes( ITransformation<Vector2, double> globalTransformation, Polygon geometry, List<ISceneNode<Vector2>> manipulationNodes )
		{
			// With no template, no handles are created, so the handle list stays empty.
			if( ManipulationNodeTemplate is null )
				return;

			for( int i = 0 ; i < geometry.Points.Count ; i++ )
			{
				manipulationNodes.Add( ManipulationNodeTemplate.CloneOrDefault() );
			}
		}
		/// <summary>
		/// AddPointState is not listed; it is entered only through SetStateMachineToAddPoint in
		/// AddPoint.
		/// </summary>
		protected override string[]? CreateStates() => new[] { BeginState, PointsState, EndState };
		protected override Polygon? CreateGeometry() => new Polygon();
		protected override void PointMoved()
		{
			if( StateMachine.State == BeginState )
			{
				if( !EditorData.IsPositionFixed )
				{
					Vector2 point31 = CursorPositionRelativeToCreatedNode();
					EditorData.SetPosition( point31 );
				}
			}
			else if( StateMachine.State == PointsState )
			{
				Polygon geometry = EditedGeometry;
				// The list can be emptied by OnBack, so the machine returns to the begin state
				// instead of indexing an empty list.
				if( geometry.Points.Count == 0 )
				{
					StateMachine.MoveStateBackward();
					return;
				}
				if( !EditorData.IsPositionFixed )
				{
					Vector2 pointWorld = CursorPositionRelativeToCreatedNode();
					EditorData.SetPosition( pointWorld );
					// The editor keeps the untransformed position, while the stored vertex is
					// converted into node-local coordinates.
					EditedNode.InverseTransformation?.TransformPoint( ref pointWorld );
					geometry.Points[geometry.Points.Count - 1] = pointWorld;
				}
			}
			else if( StateMachine.State == AddPointState )
			{
				Polygon geometry = EditedGeometry;
				// In add-point mode the handle previewing the new vertex is repositioned on every
				// move.
				SetupNewPointManipulationNode( geometry.Points, true );
				if( !EditorData.IsPositionFixed )
				{
					Vector2 point31 = CursorPositionRelativeToCreatedNode();
					EditorData.SetPosition( point31 );
				}
			}
		}
		protected override void PointConfirmed( Vector2 point )
		{
			base.PointConfirmed( point );

			if( StateMachine.State == BeginState )
			{
				// Translating the node to the confirmed point makes the first vertex local zero.
				// The second zero vertex becomes the one that trails the cursor.
				EditedGeometry.Points.Clear();
				EditedNode.Transformation = MatrixD2.Translation( point );
				EditedGeometry.Points.Add( Vector2.Zero );
				EditedGeometry.Points.Add( Vector2.Zero );
			}
			else if( StateMachine.State == PointsState )
			{
				Polygon geometry = EditedGeometry;
				if( geometry.Points.Count == 0 )
				{
					StateMachine.MoveStateBackward();
					return;
				}

				ITransformation<Vector2, double>? manInverseGlobalTransformation = EditedNode.InverseTransformation;
				manInverseGlobalTransformation?.TransformPoint( ref point );
				// Example: with [A, P] where P is trailing, confirming Q≠A stores [A, Q]; after
				// the mouse-up duplicate, [A, Q, Q'] exists. Confirming Q again matches
				// Points[Count-2] and advances the state.
				if( geometry.Points.Count < 2 || geometry.Points[PointIndexFromEnd( 1 )] != point )
				{
					geometry.Points[PointIndexFromEnd( 0 )] = point;
					EditorData.Reset();
				}
				else
				{
					StateMachine.MoveStateForward();
				}
			}
			else if( StateMachine.State == AddPointState )
			{
				Polygon geometry = EditedGeometry;
				AddNewPointToList( geometry.Points );
			}
		}

		protected override void OnStateChanged( string? oldState, string? newState )
		{
			if( newState == PointsState )
			{
				// Entering the points state with no vertices skips straight past it.
				if( EditedGeometry.Points.Count == 0 )
				{
					StateMachine.MoveStateForward();
				}
			}
			else if( newState == EndState && NewPointNode is null )
			{
				// Entering the end state drops the trailing cursor vertex, so a repeated
				// confirmation leaves no duplicate vertex. This is skipped while a new-point node
				// exists.
				IList<Vector2>? points = EditedGeometry?.Points;
				if( !points.IsNullOrEmpty() )
				{
					points.RemoveAt( PointIndexFromEnd( 0 ) );
				}
			}
			base.OnStateChanged( oldState, newState );
		}
		protected override FactoryMode[] CreateFactoryModes() => new[] { new FactoryMode( "PolygonByPoints", Name ) };

		protected override string? GetMessage( string? state )
		{
			if( state == BeginState )
				return ResourceValue<string>.GetValue( "SceneNodeFactory_ConfirmFirstPoint" );
			if( state == PointsState )
				return ResourceValue<string>.GetValue( "SceneNodeFactory_ConfirmNextPoint" );
			return null;
		}
		/// <summary>
		/// In the points state the factory advances only on a repeated point, so the base must not
		/// advance after every confirmation.
		/// </summary>
		protected override bool MoveStateForwardAfterPointConfirmed() => StateMachine.State != PointsState;

		protected override bool IsNodeValid( ISceneNode<Vector2>? sceneNode )
		{
			if( !base.IsNodeValid( sceneNode ) )
				return false;

			// A polygon whose vertex segments intersect is rejected.
			return !( sceneNode as GeometryNode<Polygon> )!.Geometry.Points.SegmentsIntersects( true );
		}

		protected override bool UpdateManipulationNodes( ITransformation<Vector2, double> globalTransformation, Polygon geometry, List<ISceneNode<Vector2>> manipulationNodes )
			=> Helper.UpdateManipulationNodes( globalTransformation, manipulationNodes, geometry.Points );

		protected override void OnSceneEditorLeftMouseUp()
		{
			string lastState = StateMachine.State;
			base.OnSceneEditorLeftMouseUp();
			// The count check matters because OnBack may have emptied the list before this runs.
			if( lastState == PointsState && IsEnabled && EditedGeometry.Points.Count > 0 )
			{
				Vector2 lastPoint = EditedGeometry.Points[PointIndexFromEnd( 0 )];
				EditedGeometry.Points.Add( lastPoint );
			}
		}
		protected override bool RemovePoint( SceneNodeData nodeData, ISceneNode<Vector2> manipulationNode )
		{
			Vector2 pos = Vector2.Zero;
			// The handle's world position is brought into node-local space and searched from the
			// end. The last matching vertex is removed, and false is returned when none matches.
			manipulationNode.GlobalTransformation?.TransformPoint( ref pos );
			Polygon geometry = nodeData.Geometry as Polygon;
			nodeData.SceneNode.InverseGlobalTransformation?.TransformPoint( ref pos );
			for( int i = geometry.Points.Count - 1 ; i >= 0 ; i-- )
			{
				if( geometry.Points[i].VectorEqual( pos ) )
				{
					geometry.Points.RemoveAt( i );
					return true;
				}
			}

			return false;
		}
		protected override bool AddPoint( SceneNodeData nodeData, ISceneNode<Vector2> manipulationNode, object? parameter )
		{
			// Makes the existing node the edited one and switches to add-point mode, so the next
			// confirmations go through AddNewPointToList.
			EditedNode = nodeData.SceneNode;
			SetStateMachineToAddPoint( AddPointState! );
			IsEnabled = true;
			return true;
		}

		/// <summary>
		/// An offset of 0 is the last vertex and 1 the one before it; on an empty list the result
		/// is -1.
		/// </summary>
		private int PointIndexFromEnd( int offset ) => EditedGeometry.Points.Count - offset - 1;
	}
}
