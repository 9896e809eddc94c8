/*
 * Turns each batch's dimension data into 2D dimension annotations for a 3D scene and adds them to
 * the render window's 2D overlay scene. DoDeployDimensions drives the work. For each batch it
 * clears the shared position lists and builds candidates through CreateDimensions2 and
 * CreateDimensions1. It can drop candidates whose points are hidden behind scene geometry, then
 * orders the rest and passes them to the selection methods. CreateDimension projects each 3D
 * segment and outgoing direction to screen space and rejects degenerate projections.
 */
using System;
using System.Collections.Generic;
using LorsaRa.Common.Collections;
using LorsaRa.Math.LinearAlgebra;
using LorsaRa.Math.LinearAlgebra.Geometry;
using LorsaRa.Math.LinearAlgebra.Geometry.D3;
using LorsaRa.Modelling.Dimensions;
using LorsaRa.Modelling.Scene.Nodes;

namespace LorsaRa.Modelling.Scene.D3
{
	public class DimensionsHelper : DimensionsHelper<Vector3>
	{
		#region public DimensionsHelper(RenderWindow<Vector3> renderWindow, ISceneNode<Vector3>[] sceneNodes)

		public DimensionsHelper(RenderWindow<Vector3> renderWindow, ISceneNode<Vector3>[] sceneNodes)
			: base(renderWindow, sceneNodes)
		{
		}

		#endregion

		#region public DimensionsHelper(RenderWindow<Vector3> renderWindow)

		public DimensionsHelper(RenderWindow<Vector3> renderWindow)
			: base(renderWindow)
		{ }
		#endregion

		#region protected override void DoDeployDimensions()

		protected override void DoDeployDimensions()
		{
			// When a camera exists, its transformation turns the probe offsets so they follow the
			// camera's orientation; without one they stay axis aligned.
			ITransformation<Vector3, double> cameraRotation = RenderWindow.SceneViewer.Camera?.Transformation;

			// These are the eight corners of a cube centred on the origin. IsDimension2Visible
			// scales them by 0.005 to probe several points just around each dimension point
			// instead of casting a single ray from the point itself.
			Vector3[] offsetVectors = new Vector3[]{
				new Vector3( 1,-1, 1),
				new Vector3( 1,-1,-1),
				new Vector3( 1, 1, 1),
				new Vector3( 1, 1,-1),
				new Vector3(-1,-1, 1),
				new Vector3(-1,-1,-1),
				new Vector3(-1, 1, 1),
				new Vector3(-1, 1,-1),
			};

			if(cameraRotation != null)
				LorsaRa.Math.LinearAlgebra.Helper.TransformVectors(offsetVectors, cameraRotation);

			foreach(DimensionDataBatch<Vector3> batch in DimensionBatches)
			{
				// These lists are base class state shared by all batches. They are emptied here,
				// and the selection calls must consume them before the next batch starts.
				Dimension2Positions.Clear();
				Dimension1Positions.Clear();

				if(batch.DimensionsData != null)
				{
					foreach(IDimensionData<Vector3> data in batch.DimensionsData)
					{
						if(data is Dimension2Data<Vector3>)
						{
							List<Dimension2<Vector2>> d2List = CreateDimensions2((Dimension2Data<Vector3>)data, batch, offsetVectors);

							// Empty lists are not added, because the outer sort below reads the
							// first element of every inner list.
							if(!LorsaRa.Common.Collections.Helper.IsNullOrEmpty(d2List))
								Dimension2Positions.Add(d2List);
						}
						else if(data is Dimension1Data<Vector3>)
						{
							List<Dimension1<Vector2>> d2List = CreateDimensions1((Dimension1Data<Vector3>)data, batch, offsetVectors);

							if(!LorsaRa.Common.Collections.Helper.IsNullOrEmpty(d2List))
								Dimension1Positions.Add(d2List);
						}
					}

					Distinct(Dimension2Positions);
					Distinct(Dimension1Positions);

					for(int i = 0; i < Dimension2Positions.Count; i++)
						Dimension2Positions[i].Sort(CompareDimensions);

					// Groups are ordered shortest first by the squared screen length of their
					// first dimension, which is the top-ranked entry after the inner sort. For
					// example, first segments of length 3 and 5 give keys 9 and 25, so the
					// length-3 group comes first.
					Dimension2Positions.Sort((List<Dimension2<Vector2>> a, List<Dimension2<Vector2>> b) =>
					{
						Dimension2<Vector2> dimA1 = a[0];
						Dimension2<Vector2> dimB1 = b[0];

						double normA = (dimA1.PointA - dimA1.PointB).NormSquared;
						double normB = (dimB1.PointA - dimB1.PointB).NormSquared;

						return normA.CompareTo(normB);
					});

					SelectDimension2Positions(Dimension2Positions, batch);

					SelectDimension1Positions(Dimension1Positions, batch);
				}
			}

			// After all batches, each dimension in Dimensions2 and Dimensions1 becomes a child of
			// the 2D viewer's scene.
			foreach(Dimension2<Vector2> d2 in Dimensions2)
				RenderWindow.SceneViewer2D.SceneManager.Scene.Children.Add(d2);

			foreach(Dimension1<Vector2> d2 in Dimensions1)
				RenderWindow.SceneViewer2D.SceneManager.Scene.Children.Add(d2);
		}

		#endregion

		#region protected override CompoundBoundingRegion<Vector3> CreateSceneBoundingRegion()

		protected override CompoundBoundingRegion<Vector3> CreateSceneBoundingRegion()
		{
			return new LorsaRa.Math.LinearAlgebra.Geometry.D3.CompoundBoundingRegion();
		}

		#endregion

		#region private bool IsDimension2Visible(Vector3 pointA, Vector3 pointB, bool visibleIfOnePointIsVisible, Vector3[] offsetVectors)

		/// <summary>
		/// A point counts as visible once any probe ray cast along the view axis from it, shifted
		/// by 0.005 times an offset vector, hits no geometry. pointB is probed only when pointA's
		/// result differs from visibleIfOnePointIsVisible. With false, a hidden pointA returns
		/// false at once, so both points must be visible. With true, either point is enough.
		/// </summary>
		private bool IsDimension2Visible(Vector3 pointA, Vector3 pointB, bool visibleIfOnePointIsVisible, Vector3[] offsetVectors)
		{
			double a = 0.005;

			bool visible = false;

			Vector3 direction = Vector3.E3;

			// E3 mapped through the inverse view gives the view axis in world space. With no view
			// it stays E3.
			RenderWindow.SceneViewer.View?.Inverse.TransformVector(ref direction);

			if(!direction.IsZero)
				direction.Normalize();

			for(int i = 0; i < offsetVectors.Length; i++)
			{
				Vector3 offsetPoint = pointA + offsetVectors[i] * a;

				visible = !IntersectsAnyNode(offsetPoint, direction);

				if(visible)
					break;
			}

			if(visible != visibleIfOnePointIsVisible)
			{
				for(int i = 0; i < offsetVectors.Length; i++)
				{
					Vector3 offsetPoint = pointB + offsetVectors[i] * a;

					visible = !IntersectsAnyNode(offsetPoint, direction);

					if(visible)
						break;
				}
			}

			return visible;
		}
		#endregion

		#region private bool IntersectsAnyNode(Vector3 lineStart, Vector3 direction)

		private bool IntersectsAnyNode(Vector3 lineStart, Vector3 direction)
		{
			// Only geometry nodes with a non-null Intersectable can block a ray, and the first hit
			// ends the search.
			foreach(ISceneNode<Vector3> node in SceneNodes)
			{
				IIntersectable<Vector3> intersectableObject = (node as IGeometryNode<Vector3>)?.Intersectable;

				if(intersectableObject != null && intersectableObject.Intersects(lineStart, direction, LineTypes.Ray, 1e-12))
					return true;


			}

			return false;
		}
		#endregion

		#region private List<Dimension1<Vector2>> CreateDimensions1(Dimension1Data<Vector3> dimension1Data, DimensionDataBatch<Vector3> batch, Vector3[] offsetVectors)

		private List<Dimension1<Vector2>> CreateDimensions1(Dimension1Data<Vector3> dimension1Data, DimensionDataBatch<Vector3> batch, Vector3[] offsetVectors)
		{
			List<Dimension1<Vector2>> result = new List<Dimension1<Vector2>>();

			foreach(Dimension1Position<Vector3> item in dimension1Data.Positions)
			{
				// The target point is passed as both ends, so with false it is probed twice and
				// must be visible.
				if(!batch.TestVisibility || (IsDimension2Visible(item.TargetPoint, item.TargetPoint, false, offsetVectors)))
				{
					ConstructDimensions1(item, dimension1Data.Value, dimension1Data.Tag, batch, dimension1Data, result);
				}
			}

			// Results are sorted largest first by the second component of the screen outgoing
			// direction. For example, X2 values 3, -1 and 5 sort to 5, 3, -1.
			result.Sort((Dimension1<Vector2> a, Dimension1<Vector2> b) =>
			{
				Vector2 a2 = a.OutgoingDirection;
				double lengthA = a2.X2;

				Vector2 b2 = b.OutgoingDirection;
				double lengthB = b2.X2;
				return lengthB.CompareTo(lengthA);
			});

			return result;
		}

		#endregion

		#region private void ConstructDimensions2(IDimensionData<Vector3> dimensionData, Dimension2Position<Vector3> dimension2Position, string value, object tag, DimensionDataBatch<Vector3> batch, IList<Dimension2<Vector2>> result)

		private void ConstructDimensions2(IDimensionData<Vector3> dimensionData, Dimension2Position<Vector3> dimension2Position, string value, object tag, DimensionDataBatch<Vector3> batch, IList<Dimension2<Vector2>> result)
		{
			// If either endpoint fails to project, the position adds nothing. Otherwise each
			// outgoing direction gives its own candidate, so one position can add several
			// dimensions.
			if(!RenderWindow.TryTransformPointTo2d(dimension2Position.PointA, out Vector2 d2DimensionPointA) ||
				 !RenderWindow.TryTransformPointTo2d(dimension2Position.PointB, out Vector2 d2DimensionPointB))
				return;

			for(int j = 0; j < dimension2Position.OutgoingDirections.Count; j++)
			{
				Dimension2<Vector2> dimension = CreateDimension(RenderWindow, batch, dimensionData, value, CornerOffset, DimensionEndSize,
					dimension2Position.PointA, dimension2Position.PointB, dimension2Position.OutgoingDirections[j],
					d2DimensionPointA, d2DimensionPointB, tag);

				if(dimension != null)
					result.Add(dimension);
			}
		}

		#endregion

		#region private List<Dimension2<Vector2>> CreateDimensions2(Dimension2Data<Vector3> dimension2Data, DimensionDataBatch<Vector3> batch, Vector3[] offsetVectors)

		private List<Dimension2<Vector2>> CreateDimensions2(Dimension2Data<Vector3> dimension2Data, DimensionDataBatch<Vector3> batch, Vector3[] offsetVectors)
		{
			List<Dimension2<Vector2>> result = new List<Dimension2<Vector2>>();

			foreach(Dimension2Position<Vector3> item in dimension2Data.Positions)
			{
				if(!batch.TestVisibility || IsDimension2Visible(item.PointA, item.PointB, false, offsetVectors))
				{
					ConstructDimensions2(dimension2Data, item, dimension2Data.Value, dimension2Data.Tag, batch, result);
				}
			}

			return result;
		}

		#endregion

		#region private static Dimension2<Vector2> CreateDimension(RenderWindow<Vector3> renderWindow, DimensionDataBatch<Vector3> batch, IDimensionData<Vector3> dimensionData, string value, double cornerOffset, double dimensionEndSize, Vector3 pointA, Vector3 pointB, Vector3 outgoingDirection, Vector2 pointA2D, Vector2 pointB2D, object tag)

		private static Dimension2<Vector2> CreateDimension(RenderWindow<Vector3> renderWindow, DimensionDataBatch<Vector3> batch,
			IDimensionData<Vector3> dimensionData, string value, double cornerOffset, double dimensionEndSize,
			Vector3 pointA, Vector3 pointB, Vector3 outgoingDirection, Vector2 pointA2D, Vector2 pointB2D, object tag)
		{
			bool invertEnds;
			bool invertDirection = false;

			ITransformation<Vector3, double> viewTransform = renderWindow.SceneViewer.Camera?.View;

			if(viewTransform != null)
			{
				// An outgoing direction whose largest view-space component is the third runs
				// mostly along the view depth and is rejected.
				int maxDirectionComponent = viewTransform.TransformVector(outgoingDirection).AbsMaxComponentIndex;

				if(maxDirectionComponent == 2)
					return null;
			}

			// The screen outgoing vector is the projection of pointA moved by outgoingDirection,
			// minus pointA's projection.
			if(!renderWindow.TryTransformPointTo2d(pointA + outgoingDirection, out Vector2 dimensionOutgoingVector))
				return null;

			dimensionOutgoingVector -= pointA2D;

			if(dimensionOutgoingVector.NormSquared < MinimalDimensionOutgoingVectorLengthSquared)
				return null;

			// An outgoing vector parallel or antiparallel to the projected segment (absolute
			// cosine 1 within 1e-9) is rejected.
			if(LorsaRa.Common.DoubleHelper.Equal(System.Math.Abs((pointB2D - pointA2D).Normalized.DotProduct(dimensionOutgoingVector.Normalized)), 1, 1e-9))
				return null;

			// For example, outgoing (0.5, -3) takes this branch. With A=(10,0) and B=(2,5), B-A
			// has X1 -8, so the points swap to A=(2,5) and B=(10,0). invertEnds is then true
			// because -3 < 0. In the other branch the points are ordered by X2 instead.
			if(dimensionOutgoingVector.AbsMaxComponentIndex == 1)
			{
				if((pointB2D - pointA2D).X1 < 0)
				{
					LorsaRa.Common.Helper.Swap(ref pointB2D, ref pointA2D);
					invertDirection = !invertDirection;
				}

				if((pointB2D - pointA2D).X1 < 0)
					return null;

				invertEnds = dimensionOutgoingVector.X2 < 0;
			}
			else
			{
				if((pointB2D - pointA2D).X2 < 0)
				{
					LorsaRa.Common.Helper.Swap(ref pointB2D, ref pointA2D);
					invertDirection = !invertDirection;
				}

				if((pointB2D - pointA2D).X2 < 0)
					return null;

				invertEnds = dimensionOutgoingVector.X1 > 0;
			}

			// Endpoints closer than MinimalDimension2Length on screen give no dimension.
			if(LorsaRa.Math.LinearAlgebra.Helper.VectorEqual(pointA2D, pointB2D, MinimalDimension2Length))
				return null;

			// The batch's allocator creates the instance, and the assignments run inside a
			// SuppressUpdate scope. EnsureInvertEnds runs after that scope closes.
			Dimension2<Vector2> dimension = batch.DimensionAllocator(batch.TextMaterial, dimensionData) as Dimension2<Vector2>;

			using(dimension.SuppressUpdate())
			{
				dimension.PointA = pointA2D;
				dimension.PointB = pointB2D;
				dimension.OutgoingDirection = dimensionOutgoingVector;
				dimension.Material = batch.Material;
				dimension.InvertText = invertEnds;
				dimension.TextInside = invertEnds;
				dimension.SkipedLenght = 0.001;
				dimension.CornersOffset = cornerOffset;
				dimension.DimensionEndSize = dimensionEndSize;
				dimension.Value = value;
				dimension.DimensionEnd = batch.DimensionEnd;
				dimension.Layer = batch.Layer;
				dimension.Tag = tag;
			}

			dimension.EnsureInvertEnds();

			return dimension;
		}

		#endregion
	}
}
