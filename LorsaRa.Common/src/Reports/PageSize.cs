/*
 * Stores a page's width and height with value equality, and turns it into a semicolon-separated
 * text pair for XML and back, using the culture of the writer or reader.
 */
using System;
using System.Globalization;
using System.Linq;
using LorsaRa.Common.XML;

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

		/// <summary>
		/// double.Equals treats NaN as equal to NaN, so two open lengths compare equal here, unlike
		/// with ==.
		/// </summary>
		public bool Equals(PageSize other) => Width.Equals(other.Width) && Height.Equals(other.Height);
		public override bool Equals(object obj) => obj is PageSize && Equals((PageSize)obj);
		/// <summary>
		/// Scaling the height hash by 397 keeps swapped width and height from always hashing alike.
		/// </summary>
		public override int GetHashCode() => Width.GetHashCode() ^ (Height.GetHashCode() * 397);
		public override string ToString() => $"{Width} x {Height}";

		/// <summary>Writes "Width;Height" in the writer's culture.</summary>
		public class XmlWriter : IXmlWriter
		{
			public void WriteXML(object item, IWriter writer, System.Xml.XmlWriter xmlWriter)
			{
				var v = (PageSize)item;
				// The semicolon keeps the two numbers apart even in cultures that use a decimal
				// comma, such as "793,7;1122,5".
				xmlWriter.WriteValue(string.Format(writer.Culture, "{0};{1}", v.Width, v.Height));
			}
		}

		public class XmlParser : IXmlParser
		{
			public object ParseXml(IReader reader, System.Xml.XmlReader xmlReader)
			{
				xmlReader.Read();
				// Parsing must use the same culture as writing, and text without a semicolon
				// leaves d with one element, so d[1] throws.
				var d = xmlReader.Value.Split(';').Select(t => double.Parse(t, NumberStyles.Float, reader.Culture)).ToArray();
				return new PageSize(d[0], d[1]);
			}
		}
	}
}
