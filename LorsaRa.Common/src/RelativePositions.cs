namespace LorsaRa.Common
{
	/// <summary>
	/// Anchor position relative to a box; the other names are aliases of the nine positions.
	/// </summary>
	public enum RelativePositions
	{
		TopLeft,
		TopCenter,
		TopRight,
		MiddleLeft,
		MiddleCenter,
		MiddleRight,
		BottomLeft,
		BottomCenter,
		BottomRight,
		Origin = MiddleCenter,
		LineDown = MiddleCenter,
		LineRight = MiddleCenter,

		Top = TopCenter,
		Left = MiddleLeft,
		Center = MiddleCenter,
		Right = MiddleRight,
		Bottom = BottomCenter,
		CenterTop = TopCenter,
		CenterCenter = MiddleCenter,
		CenterBottom = BottomCenter,
		LeftTop = TopLeft,
		LeftCenter = MiddleLeft,
		LeftBottom = BottomLeft,
		RightTop = TopRight,
		RightCenter = MiddleRight,
		RightBottom = BottomRight,
		NorthWest = TopLeft,
		North = TopCenter,
		NorthEast = TopRight,
		West = MiddleLeft,
		East = MiddleRight,
		SouthWest = BottomLeft,
		South = BottomCenter,
		SouthEast = BottomRight
	}
}
