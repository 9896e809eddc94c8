using LorsaRa.Math.LinearAlgebra;
using LorsaRa.Math.LinearAlgebra.Geometry.D2;
using LorsaRa.Modelling.Dimensions;
using LorsaRa.Modelling.Scene.Materials;

namespace LorsaRa.Modelling.Scene.Nodes.D2
{

	/// <summary>
	/// A class that contains helper methods for 2D nodes.
	/// </summary>
	public static class Helper
	{

		/// <summary>
		/// Create a thin dimension end.
		/// </summary>
		/// <param name="size">The size.</param>
		public static Polyline CreateThinDimensionEnd(double size) {
			// The tip sits at the origin and the two wings lie back along negative x, so the end
			// points along +E1 before rotation; for size 8 the wings are at (-8, 2) and (-8, -2).
			return new Polyline(new Vector2(-size, size / 4), Vector2.Zero, new Vector2(-size, -size / 4));
		}

		/// <summary>
		/// Create a wide dimension end.
		/// </summary>
		/// <param name="size">The size.</param>
		public static Polyline CreateWideDimensionEnd(double size) {
			// Same layout as the thin end but the wings spread as wide as the length, e.g. size 8
			// gives (-8, 8) and (-8, -8).
			return new Polyline(new Vector2(-size, size), Vector2.Zero, new Vector2(-size, -size));
		}

		/// <summary>
		/// Create a closed border dimension end.
		/// </summary>
		/// <param name="size">The size.</param>
		public static Polyline CreateClosedBorderDimensionEnd(double size) {
			// Repeating the first point closes the outline, so this draws the thin triangle's
			// border without filling it.
			return new Polyline(new Vector2(-size, size / 4), Vector2.Zero, new Vector2(-size, -size / 4), new Vector2(-size, size / 4));
		}

		/// <summary>
		/// Create a closed filled dimension end.
		/// </summary>
		/// <param name="size">The size.</param>
		public static Polygon CreateClosedFilledDimensionEnd(double size) {
			// Only three points are given; the polygon itself closes the shape, unlike the
			// polyline outline above.
			return new Polygon(new Vector2(-size, -size / 4), Vector2.Zero, new Vector2(-size, size / 4));
		}

		/// <summary>
		/// Create a one line dimension end.
		/// </summary>
		/// <param name="size">The size.</param>
		public static Line CreateOneLineDimensionEnd(double size) {
			// A slash through the origin, symmetric at 45 degrees, so direction only rotates it
			// and does not move the tip.
			return new Line(new Vector2(-size / 2, -size / 2), new Vector2(size / 2, size / 2));
		}

		/// <summary>
		/// Create a 2D node of a dimension end.
		/// </summary>
		/// <param name="dimensionEnd">The dimension end.</param>
		/// <param name="size">The size.</param>
		/// <param name="material">The material.</param>
		public static ISceneNode<Vector2> CreateDimensionEndNode(DimensionEnd dimensionEnd, double size, SurfaceMaterial<Vector2> material) {
			// Stays null for any enum value without a case, so callers must handle a null node.
			ISceneNode<Vector2> node = null;
			switch (dimensionEnd) {
				case DimensionEnd.Thin:
					node = CreateThinDimensionEnd(size).Node2D(material);
					break;
				case DimensionEnd.Wide:
					node = CreateWideDimensionEnd(size).Node2D(material);
					break;
				case DimensionEnd.ClosedBorder:
					node = CreateClosedBorderDimensionEnd(size).Node2D(material);
					break;
				case DimensionEnd.ClosedFilled:
					node = CreateClosedFilledDimensionEnd(size).Node2D(material);
					break;
				case DimensionEnd.OneLine:
					node = CreateOneLineDimensionEnd(size).Node2D(material);
					break;
			}
			return node;
		}

		/// <summary>
		/// Set the transformation of a dimension end.
		/// </summary>
		/// <param name="node">The dimension end node.</param>
		/// <param name="direction">The direction to rotate to.</param>
		/// <param name="position">The position of the end.</param>
		public static void SetDimensionEndNodeTransformation(ISceneNode<Vector2> node, Vector2 direction, Vector2 position) {
			// The shapes are built pointing along E1, so rotating E1 onto direction aims the tip;
			// the offset is set after the rotation so position is not itself rotated.
			MatrixD2 transformation = MatrixD2.Rotation(Vector2.E1, direction, Vector2.Zero);
			transformation.Offset = position;
			node.Transformation = transformation;
		}

	}

}
