using System;

namespace LorsaRa.Common.Reports
{
	/// <summary>
	/// Page width and height in 1/96 inch; NaN stands for an open length.
	/// </summary>
	[Serializable]
	public struct PageSize : IEquatable<PageSize>
	{
		public static readonly PageSize Default = PageSizeWithName.GetSize(PageMediaSizeName.ISOA4);

		public PageSize(double width, double height)
		{
			Width = width;
			Height = height;
		}

		public double Width { get; }
		public double Height { get; }

		public bool Equals(PageSize other) => Width.Equals(other.Width) && Height.Equals(other.Height);
		public override bool Equals(object obj) => obj is PageSize && Equals((PageSize)obj);
		public override int GetHashCode() => Width.GetHashCode() ^ (Height.GetHashCode() * 397);
		public override string ToString() => $"{Width} x {Height}";
	}
}
