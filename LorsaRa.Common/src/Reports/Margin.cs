/*
 * An immutable page-margin value with member-wise equality and its own XML text form. XmlWriter
 * and XmlParser convert it to and from one semicolon-separated string, using the writer's or the
 * reader's culture.
 */
using System;
using System.Globalization;
using System.Linq;
using LorsaRa.Common.XML;

namespace LorsaRa.Common.Reports
{
	/// <summary>
	/// Page margins in 1/96 inch.
	/// </summary>
	[Serializable]
	public struct Margin : IEquatable<Margin>
	{
		/// <summary>1 cm on each side.</summary>
		public static readonly Margin Default = new Margin(96 / 2.54, 96 / 2.54, 96 / 2.54, 96 / 2.54);

		public Margin(double left, double top, double right, double bottom)
		{
			Left = left;
			Top = top;
			Right = right;
			Bottom = bottom;
		}

		public double Left { get; }
		public double Top { get; }
		public double Right { get; }
		public double Bottom { get; }

		public bool Equals(Margin other) => Left.Equals(other.Left) && Top.Equals(other.Top) && Right.Equals(other.Right) && Bottom.Equals(other.Bottom);
		public override bool Equals(object obj) => obj is Margin && Equals((Margin)obj);
		public override int GetHashCode() => Left.GetHashCode() ^ (Top.GetHashCode() * 397) ^ (Right.GetHashCode() * 31) ^ (Bottom.GetHashCode() * 17);
		/// <summary>
		/// Comma-separated in the current culture, unlike the XML form.
		/// </summary>
		public override string ToString() => $"{Left},{Top},{Right},{Bottom}";

		/// <summary>Writes "Left;Top;Right;Bottom" in the writer's culture.</summary>
		public class XmlWriter : IXmlWriter
		{
			public void WriteXML(object item, IWriter writer, System.Xml.XmlWriter xmlWriter)
			{
				var v = (Margin)item;
				// Semicolons keep the four numbers apart even in cultures whose decimal separator
				// is a comma; Default writes about 37.8 for each side.
				xmlWriter.WriteValue(string.Format(writer.Culture, "{0};{1};{2};{3}", v.Left, v.Top, v.Right, v.Bottom));
			}
		}

		public class XmlParser : IXmlParser
		{
			public object ParseXml(IReader reader, System.Xml.XmlReader xmlReader)
			{
				// Moves onto the element's text content before Value is read.
				xmlReader.Read();
				// Parts are read in the order left, top, right, bottom; extra parts are ignored,
				// fewer than four throw IndexOutOfRangeException, and a part that is not a number
				// throws FormatException.
				var d = xmlReader.Value.Split(';').Select(t => double.Parse(t, NumberStyles.Float, reader.Culture)).ToArray();
				return new Margin(d[0], d[1], d[2], d[3]);
			}
		}
	}
}
