/*
 * Aligns the selected scene nodes against a flat face of the geometry under the cursor when the
 * left mouse button is released. The click handler picks the target plane and position, builds a
 * transformation that relates the plane to the Z axis, measures the selection's half extent along
 * that axis, and then translates each node in its parent's frame by the offset from
 * CreateTransformation. Subclasses change only that offset rule. After one alignment the tool
 * disables itself, which also clears its message.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LorsaRa.Common;
using LorsaRa.Common.Collections;
using LorsaRa.Math.LinearAlgebra;
using LorsaRa.Math.LinearAlgebra.Geometry;
using LorsaRa.Math.LinearAlgebra.Geometry.D3;
using LorsaRa.Modelling.Scene.Materials;
using LorsaRa.Modelling.Scene.Nodes;

namespace LorsaRa.Modelling.Scene.D3
{
	public class AlignTranslator : ObserverBase<Vector3>
	{
		#region fields and properties

		/// <summary>
		/// Status text shown while enabled; subclasses replace it in their constructors.
		/// </summary>
		protected String DefaultMessage = ResourceValue<String>.GetValue("AlignTranslatorDefaultMessage");

		#endregion fields and properties

		public override String Name { get { return ResourceValue<String>.GetValue("AlignTranslator"); } }

		#region methods

		protected override void DoSubscribe(ISceneViewerHost<Vector3> observable)
		{
			observable.SceneViewerMouseLeftButtonUp += OnSceneEditorMouseLeftButtonUp;
		}

		protected override void DoUnsubscribe(ISceneViewerHost<Vector3> observable)
		{
			observable.SceneViewerMouseLeftButtonUp -= OnSceneEditorMouseLeftButtonUp;
		}

		protected void OnSceneEditorMouseLeftButtonUp(Object sender, EventArgs e)
		{
			// Helper fills the list with the nodes that will move; with none there is nothing to
			// align.
			var sceneNodesToTranslate = new List<ISceneNode<Vector3>>(Observable.SceneManager.SelectedNodes.Count);
			Helper.NodesToTranslate(Observable.SceneManager.SelectedNodes, sceneNodesToTranslate);
			if (sceneNodesToTranslate.Count == 0)
			{
				return;
			}
			IGeometryNode<Vector3> node = Observable.SceneManager.HighlightedNodes.OfType<IGeometryNode<Vector3>>().FirstOrDefault();
			if (node == null)
			{
				return;
			}
			// A target that is one of the moved nodes, or inside one, would move along with them,
			// so such a click is ignored.
			if (sceneNodesToTranslate.Any(n => n.ThisAndAllChildren().Contains(node)))
			{
				return;
			}
			IBoundingBox<Vector3> targetBoundingBox = node.Geometry.BoundingBox;
			if (targetBoundingBox == null)
			{
				return;
			}
			Vector3 targetPosition = targetBoundingBox.Position;
			IPlanarGeometry planarGeometry = node.Geometry as IPlanarGeometry;
			var transformation = (ITransformation<Vector3, Double>)null;
			var transformableSource = node.Geometry as IGeometryWithTransformation<Vector3>;
			Plane plane;
			// For non-planar geometry, the border face under the cursor is searched. The cursor is
			// first undone through the node's global transformation and then the geometry's own
			// transformation, and the surface test uses a tolerance of 1e-6.
			if (planarGeometry.IsNull())
			{
				var bordered = node.Geometry as IGeometryWithSurfaceBorder;
				if (bordered == null)
				{
					return;
				}
				Vector3 cursorPosition = Observable.CursorPositionInWorld;
				if (node.InverseGlobalTransformation != null)
				{
					node.InverseGlobalTransformation.TransformPoint(ref cursorPosition);
				}
				if (transformableSource != null && transformableSource.Transformation != null)
				{
					transformableSource.InverseTransformation.TransformPoint(ref cursorPosition);
				}
				foreach (var planar in bordered.Border.OfType<IPlanarGeometry>())
				{
					if (planar.CreateIntersectable(null).SurfaceContains(cursorPosition, 1e-6))
					{
						planarGeometry = planar;
						break;
					}
				}
				if (planarGeometry == null)
				{
					return;
				}
				IBoundingBox<Vector3> planarBoundingBox = planarGeometry.BoundingBox;
				if (planarBoundingBox == null)
				{
					return;
				}
				targetPosition = planarBoundingBox.Position;
				plane = new Plane(planarGeometry.PlaneNormal, planarGeometry.PlaneD);
				var transformablePlanar = planarGeometry as IGeometryWithTransformation<Vector3>;
				// A face without its own transformation gets a rotation between its normal and E3.
				// A normal already equal to E3 within 1e-6 needs none, so transformation stays
				// null.
				if (transformablePlanar != null)
				{
					transformation = transformablePlanar.Transformation;
				}
				else if (!plane.Normal.VectorEqual(Vector3.E3, 1e-6))
				{
					transformation = MatrixD3.Rotation(plane.Normal, Vector3.E3, Vector3.Zero);
				}
				// The source geometry's transformation is prepended, and the plane and target
				// position are carried through it so all three share one frame.
				if (transformableSource != null && transformableSource.Transformation != null)
				{
					if (transformation == null)
					{
						transformation = transformableSource.Transformation;
					}
					else
					{
						transformation = transformation.Prepend(transformableSource.Transformation);
					}
					plane.Transform(transformableSource.Transformation);
					transformableSource.Transformation.TransformPoint(ref targetPosition);
				}
			}
			else
			{
				plane = new Plane(planarGeometry.PlaneNormal, planarGeometry.PlaneD);
				if (transformableSource != null)
				{
					transformation = transformableSource.Transformation;
				}
				else if (!plane.Normal.VectorEqual(Vector3.E3, 1e-6))
				{
					transformation = MatrixD3.Rotation(plane.Normal, Vector3.E3, Vector3.Zero);
				}
			}
			// The node's global transformation is prepended last, which brings the plane, the
			// target position and the transformation into world coordinates.
			if (node.GlobalTransformation != null)
			{
				if (transformation == null)
				{
					transformation = node.GlobalTransformation;
				}
				else
				{
					transformation = transformation.Prepend(node.GlobalTransformation);
				}
				plane.Transform(node.GlobalTransformation);
				node.GlobalTransformation.TransformPoint(ref targetPosition);
			}
			IBoundingBox<Vector3> nodesBoundingBox = null;
			IBoundingBox<Vector3> selectionBoundingBox = null;
			// selectionBoundingBox gathers global boxes. nodesBoundingBox is measured while each
			// node is briefly moved by the inverse of transformation, so its X3 half size is the
			// extent along the plane axis. Each node is moved back right after.
			foreach (var sceneNode in sceneNodesToTranslate)
			{
				if (selectionBoundingBox == null)
				{
					selectionBoundingBox = sceneNode.GlobalBoundingBox;
				}
				else
				{
					selectionBoundingBox.Include(sceneNode.GlobalBoundingBox);
				}
				if (transformation != null)
				{
					sceneNode.Transform(transformation.Inverse);
				}
				if (nodesBoundingBox == null)
				{
					nodesBoundingBox = sceneNode.GlobalBoundingBox;
				}
				else
				{
					nodesBoundingBox.Include(sceneNode.GlobalBoundingBox);
				}
				if (transformation != null)
				{
					sceneNode.Transform(transformation);
				}
			}
			if (nodesBoundingBox == null || selectionBoundingBox == null)
			{
				return;
			}
			Vector3 selectionPosition = selectionBoundingBox.Position;
			Double selectionHalfSize = nodesBoundingBox.HalfSize.X3;
			// Each node moves in its parent's frame, so the selection centre, target and plane are
			// mapped into that frame first.
			foreach (var n in sceneNodesToTranslate)
			{
				Plane p = plane;
				Vector3 sPos = selectionPosition;
				Vector3 pPos = targetPosition;
				if (n.Parent != null && n.Parent.GlobalTransformation != null)
				{
					n.Parent.InverseGlobalTransformation.TransformPoint(ref sPos);
					n.Parent.InverseGlobalTransformation.TransformPoint(ref pPos);
					p.Transform(n.Parent.InverseGlobalTransformation);
				}
				ITransformation<Vector3, Double> nTransformation = CreateTransformation(sPos, selectionHalfSize, pPos, p);
				n.Transform(nTransformation);
			}
			IsEnabled = false;
		}

		/// <summary>
		/// Moves along the normal by the centre's plane distance minus the half size. For example,
		/// a distance of 5 and a half size of 2 move the selection 3 units against the normal, so
		/// its centre ends 2 units off the plane. planePosition is unused here.
		/// </summary>
		protected virtual ITransformation<Vector3, Double> CreateTransformation(Vector3 selectionPosition, Double selectionHalfSize, Vector3 planePosition, Plane plane)
		{
			Double distance = plane.PointDistance(selectionPosition);
			return MatrixD3.Translation(-plane.Normal * (distance - selectionHalfSize));
		}

		#endregion methods

		protected override void OnIsEnabledChanged()
		{
			base.OnIsEnabledChanged();
			if (IsEnabled)
			{
				Message = DefaultMessage;
			}
			else
			{
				Message = null;
			}
		}
	}
}
