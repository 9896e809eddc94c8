/*
 * Holds a two-number extent with derived measures, scaling, exact and tolerant equality, raw byte
 * output and a nested XML writer and parser. Scaling and adding a Vector2 build new values instead
 * of changing the operand. The XML pair stores both numbers through DoublesXml as one
 * ';'-separated text, width first, so the parser's d[0] and d[1] map back in the same order.
 */
using System;
using System.Collections.Generic;

namespace LorsaRa.Math.LinearAlgebra
{
	/// <summary>
	/// A 2D size: width along X1, height along X2.
	/// </summary>
	[Serializable]
	public struct Size2 : IEquatable<Size2>
	{
		public Size2(double width, double height)
		{
			Width = width;
			Height = height;
		}

		public Size2(double size) : this(size, size)
		{ }

		public Size2(Vector2 vector) : this(vector.X1, vector.X2)
		{ }

		public double Width { get; set; }
		public double Height { get; set; }

		/// <summary>
		/// HasArea needs both sides positive, while HasCircumference needs only one: a 3 x 0 size
		/// has circumference 6 but no area, and negative sides count as empty.
		/// </summary>
		public bool HasArea { get { return Width > 0 && Height > 0; } }
		public bool HasCircumference { get { return Width > 0 || Height > 0; } }
		public double Area { get { return Width * Height; } }
		public double Circumference { get { return 2 * (Width + Height); } }
		public bool IsUniform { get { return Width == Height; } }

		public static readonly Size2 Zero = new Size2();
		public static readonly Size2 NaN = new Size2(double.NaN);

		public static Size2 operator *(Size2 s, double value) { return new Size2(s.Width * value, s.Height * value); }
		public static Size2 operator *(double value, Size2 s) { return s * value; }
		public static Size2 operator /(Size2 s, double value) { return new Size2(s.Width / value, s.Height / value); }
		public static Size2 operator +(Size2 s, Vector2 v) { return new Size2(s.Width + v.X1, s.Height + v.X2); }
		public static Size2 operator +(Vector2 v, Size2 s) { return s + v; }
		public static bool operator ==(Size2 s1, Size2 s2) { return s1.Equals(s2); }
		public static bool operator !=(Size2 s1, Size2 s2) { return !s1.Equals(s2); }

		public bool IsNaN() { return double.IsNaN(Width) || double.IsNaN(Height); }

		public void AddBytes(List<byte> buffer)
		{
			buffer.AddRange(BitConverter.GetBytes(Width));
			buffer.AddRange(BitConverter.GetBytes(Height));
		}

		/// <summary>
		/// The tolerance is inclusive and checked per side: 1 x 2 against 1.5 x 2 is equal at
		/// tolerance 0.5 and unequal at 0.4.
		/// </summary>
		public bool Equals(Size2 s, double tolerance)
		{
			return System.Math.Abs(Width - s.Width) <= tolerance && System.Math.Abs(Height - s.Height) <= tolerance;
		}

		/// <summary>
		/// Uses double.Equals, so two NaN sizes compare equal here and through ==, unlike a direct
		/// comparison of the doubles.
		/// </summary>
		public bool Equals(Size2 s) { return Width.Equals(s.Width) && Height.Equals(s.Height); }

		public override bool Equals(object o) { return o is Size2 && Equals((Size2)o); }

		public override int GetHashCode() { return Width.GetHashCode() ^ (Height.GetHashCode() * 397); }

		public override string ToString() { return string.Format("{0} x {1}", Width, Height); }

		/// <summary>
		/// Writes the value for the XML writer (LorsaRa.Math.Helper.AddXMLSerializators registers it).
		/// </summary>
		[LorsaRa.Common.XML.AutoRegisteredXmlWriter]
		public class XmlWriter : LorsaRa.Common.XML.IXmlWriter
		{
			public void WriteXML(object item, LorsaRa.Common.XML.IWriter writer, System.Xml.XmlWriter xmlWriter)
			{
				var v = (Size2)item;
				DoublesXml.Write(writer, xmlWriter, v.Width, v.Height);
			}
		}

		/// <summary>
		/// Reads the value written by <see cref="XmlWriter"/> (LorsaRa.Math.Helper.AddXMLActivators registers it).
		/// </summary>
		[LorsaRa.Common.XML.AutoRegisteredXmlParser]
		public class XmlParser : LorsaRa.Common.XML.IXmlParser
		{
			public object ParseXml(LorsaRa.Common.XML.IReader reader, System.Xml.XmlReader xmlReader)
			{
				var d = DoublesXml.Read(reader, xmlReader);
				// A stored text with fewer than two numbers makes the index throw, and extra
				// numbers are ignored.
				return new Size2(d[0], d[1]);
			}
		}
	}
}
