/*
 * Extension and utility methods for materials. They classify SurfaceModes as filled or wire, wrap
 * a colour in a ColorBrush, build a default 2D curve material, and read a text material's
 * background colour. GetTextGeometryOffset picks an offset from the anchor, then adds a horizontal
 * shift for alignment from the private GetOffset.
 */
using LorsaRa.Common;
using LorsaRa.Common.Colors;
using LorsaRa.Common.Collections;
using LorsaRa.Math.LinearAlgebra;
using LorsaRa.Math.LinearAlgebra.Geometry;
using LorsaRa.Math.LinearAlgebra.Geometry.D2;
using LorsaRa.Modelling.Materials;
using LorsaRa.Modelling.Scene.Materials;
using System.Drawing;

namespace LorsaRa.Modelling.Materials
{
	public static class Helper
	{
		/// <summary>
		/// Both counts as filled and as wire, while WireNoDepth counts only as wire.
		/// </summary>
		public static bool IsFilled(this SurfaceModes mode)
		{
			return mode == SurfaceModes.Filled || mode == SurfaceModes.Both;
		}

		public static bool IsWire(this SurfaceModes mode)
		{
			return mode == SurfaceModes.Wire || mode == SurfaceModes.Both || mode == SurfaceModes.WireNoDepth;
		}

		/// <summary>
		/// An opacity outside 0..1 throws from the Brush constructor.
		/// </summary>
		public static ColorBrush Brush(this IColor color, double opacity)
		{
			return new ColorBrush(color, opacity);
		}

		public static CurveMaterial<Vector2> CreateCurveMaterial2D()
		{
			// Each call builds a new material with a black ColorBrush.
			return new CurveMaterial<Vector2>(1, new ColorBrush(Colors.Black), null, new CurveMeshParameters<Vector2>(new UniformParametricCurveMesher(1), 100));
		}

		public static IColor GetBackgroundColor<V>(this TextMaterial<V> material)
			where V : struct, IVector<V, double>
		{
			// Returns null if any link in the chain is null or the fill is not a ColorBrush, such
			// as an ImageSourceBrush.
			return (material?.Box?.Background?.Fill as ColorBrush)?.Color;
		}

		public static Vector2 GetTextGeometryOffset(RelativePositions anchor, Alignment originalGeometryAlignment, Size2 halfSize)
		{
			Vector2 offset;
			// Left anchors add no X shift, right anchors shift by the full width, top anchors
			// shift Y by the full height, and bottom anchors shift by none. With halfSize 10×5,
			// TopRight gives (-20, 10), and the default case gives (-10, 5).
			switch(anchor) {
				case RelativePositions.TopLeft: offset = new Vector2(0, halfSize.Height * 2); break;
				case RelativePositions.Top: offset = new Vector2(-halfSize.Width, halfSize.Height * 2); break;
				case RelativePositions.TopRight: offset = new Vector2(-halfSize.Width * 2, halfSize.Height * 2); break;
				case RelativePositions.Left: offset = new Vector2(0, halfSize.Height); break;
				case RelativePositions.Right: offset = new Vector2(-halfSize.Width * 2, halfSize.Height); break;
				case RelativePositions.BottomLeft: offset = new Vector2(0, 0); break;
				case RelativePositions.Bottom: offset = new Vector2(-halfSize.Width, 0); break;
				case RelativePositions.BottomRight: offset = new Vector2(-halfSize.Width * 2, 0); break;
				default: offset = new Vector2(-halfSize.Width, halfSize.Height); break;
			}
			// The alignment shift is added to X only: TopRight with Far gives -20 + 20 = 0.
			offset.X1 += GetOffset(originalGeometryAlignment, halfSize.Width);

			return offset;
		}

		/// <summary>
		/// Near adds 0, Far adds the full width, and any other value adds half the width.
		/// </summary>
		private static double GetOffset(Alignment textAlignment, double halfWidth)
		{
			switch(textAlignment) {
				case Alignment.Near: return 0;
				case Alignment.Far: return halfWidth * 2;
				default: return halfWidth;
			}
		}
	}
}
