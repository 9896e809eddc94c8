/*
 * Shared set of predefined dash patterns. Only Solid is built in the static constructor. The other
 * five stay null until Init runs, and each later Init call replaces them with patterns built from
 * the new lengths.
 */
using System;

namespace LorsaRa.Modelling.Materials
{
	public static class CurveDashStyles
	{
		private static CurveDashStyle _solid;
		private static CurveDashStyle _dash;
		private static CurveDashStyle _dashLongSpace;
		private static CurveDashStyle _dashDot;
		private static CurveDashStyle _dashDotDot;
		private static CurveDashStyle _dot;

		static CurveDashStyles()
		{
			_solid = new CurveDashStyle(
				0.0,
				Array.Empty<double>());
		}

		public static void Init(double dashLength, double dotLenght)
		{
			// Dashed patterns start half a dash in: dashLength 4 gives offset 2 and Dash pattern
			// 4,4.
			var offset = dashLength / 2.0;

			_dash = new CurveDashStyle(
				offset,
				dashLength, dashLength);

			// The gap is twice the dash, so dashLength 4 gives 4,8.
			_dashLongSpace = new CurveDashStyle(
				offset,
				dashLength, dashLength * 2);

			// Dash, gap, dot, gap, with every gap equal to dashLength.
			_dashDot = new CurveDashStyle(
				offset,
				dashLength, dashLength, dotLenght, dashLength);

			_dashDotDot = new CurveDashStyle(
				offset,
				dashLength, dashLength, dotLenght, dashLength, dotLenght, dashLength);

			// Dot uses offset 0: a dot, then a gap of dashLength.
			_dot = new CurveDashStyle(
				0,
				dotLenght, dashLength);

 		}

		public static CurveDashStyle Solid { get => _solid; }
		public static CurveDashStyle Dash { get => _dash; }
		public static CurveDashStyle DashLongSpace { get => _dashLongSpace; }
		public static CurveDashStyle DashDot { get => _dashDot; }
		public static CurveDashStyle DashDotDot { get => _dashDotDot; }
		public static CurveDashStyle Dot { get => _dot; }
	}
}
