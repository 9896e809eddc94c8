/*
 * Represents a box size as three mutable doubles, with derived measures, scaling operators, exact
 * and tolerance-based equality, a binary form and an XML round-trip. The nested writer and parser
 * both go through DoublesXml, so the parser depends on the numbers arriving in Width, Height,
 * Depth order.
 */
using System;
using System.Collections.Generic;

namespace LorsaRa.Math.LinearAlgebra
{
	/// <summary>
	/// A 3D size: width along X1, height along X2, depth along X3.
	/// </summary>
	[Serializable]
	public struct Size3 : IEquatable<Size3>
	{
		public Size3(double width, double height, double depth)
		{
			Width = width;
			Height = height;
			Depth = depth;
		}

		public Size3(double size) : this(size, size, size)
		{ }

		public double Width { get; set; }
		public double Height { get; set; }
		public double Depth { get; set; }

		/// <summary>
		/// True when at least two dimensions are positive.
		/// </summary>
		public bool HasArea { get { return (Width > 0 ? 1 : 0) + (Height > 0 ? 1 : 0) + (Depth > 0 ? 1 : 0) >= 2; } }
		/// <summary>
		/// All three edges must be strictly positive, so 2 x 3 x 0 has area but no volume.
		/// </summary>
		public bool HasVolume { get { return Width > 0 && Height > 0 && Depth > 0; } }

		/// <summary>
		/// The surface area of a box of this size.
		/// </summary>
		public double Area { get { return 2 * (Width * Height + Height * Depth + Width * Depth); } }
		/// <summary>
		/// The product keeps signs, so -1 x 2 x 3 gives -6.
		/// </summary>
		public double Volume { get { return Width * Height * Depth; } }
		public bool IsUniform { get { return Width == Height && Height == Depth; } }

		/// <summary>
		/// The default struct value, with every edge 0.
		/// </summary>
		public static readonly Size3 Zero = new Size3();

		/// <summary>
		/// The size whose edges are the edges of <paramref name="size"/> transformed as vectors.
		/// </summary>
		public static Size3 CreateTransformed(Size3 size, ITransformation<Vector3, double> transformation)
		{
			// A null transformation leaves the size unchanged.
			if (transformation == null)
				return size;

			// Each edge is scaled along its own axis, transformed, and replaced by its length.
			// Results are therefore non-negative and stay on their axis: a 90 degree turn about X3
			// keeps 2 x 3 x 1 as 2 x 3 x 1 rather than swapping edges.
			return new Size3(transformation.TransformVector(Vector3.E1 * size.Width).Norm,
				transformation.TransformVector(Vector3.E2 * size.Height).Norm,
				transformation.TransformVector(Vector3.E3 * size.Depth).Norm);
		}

		public static Size3 operator *(Size3 s, double value) { return new Size3(s.Width * value, s.Height * value, s.Depth * value); }
		public static Size3 operator *(double value, Size3 s) { return s * value; }
		/// <summary>
		/// Dividing by zero follows IEEE rules and gives infinities or NaN, not an exception.
		/// </summary>
		public static Size3 operator /(Size3 s, double value) { return new Size3(s.Width / value, s.Height / value, s.Depth / value); }
		public static bool operator ==(Size3 s1, Size3 s2) { return s1.Equals(s2); }
		public static bool operator !=(Size3 s1, Size3 s2) { return !s1.Equals(s2); }

		public bool IsNaN() { return double.IsNaN(Width) || double.IsNaN(Height) || double.IsNaN(Depth); }

		public byte[] GetBytes()
		{
			// 24 bytes is three 8-byte doubles.
			var buffer = new List<byte>(24);
			AddBytes(buffer);
			return buffer.ToArray();
		}

		public void AddBytes(List<byte> buffer)
		{
			// Bytes use BitConverter's platform byte order.
			buffer.AddRange(BitConverter.GetBytes(Width));
			buffer.AddRange(BitConverter.GetBytes(Height));
			buffer.AddRange(BitConverter.GetBytes(Depth));
		}

		/// <summary>
		/// The tolerance is inclusive, and a NaN component never matches.
		/// </summary>
		public bool Equals(Size3 s, double tolerance)
		{
			return System.Math.Abs(Width - s.Width) <= tolerance && System.Math.Abs(Height - s.Height) <= tolerance && System.Math.Abs(Depth - s.Depth) <= tolerance;
		}

		/// <summary>
		/// double.Equals counts NaN as equal to NaN, so == on two NaN sizes is true.
		/// </summary>
		public bool Equals(Size3 s) { return Width.Equals(s.Width) && Height.Equals(s.Height) && Depth.Equals(s.Depth); }

		public override bool Equals(object o) { return o is Size3 && Equals((Size3)o); }

		/// <summary>
		/// Distinct multipliers make permuted sizes such as 1 x 2 x 3 and 2 x 1 x 3 usually hash
		/// differently.
		/// </summary>
		public override int GetHashCode() { return Width.GetHashCode() ^ (Height.GetHashCode() * 397) ^ (Depth.GetHashCode() * 7919); }

		public override string ToString() { return string.Format("{0} x {1} x {2}", Width, Height, Depth); }

		/// <summary>
		/// Writes the value for the XML writer (LorsaRa.Math.Helper.AddXMLSerializators registers it).
		/// </summary>
		[LorsaRa.Common.XML.AutoRegisteredXmlWriter]
		public class XmlWriter : LorsaRa.Common.XML.IXmlWriter
		{
			public void WriteXML(object item, LorsaRa.Common.XML.IWriter writer, System.Xml.XmlWriter xmlWriter)
			{
				// An item that is not a Size3 throws InvalidCastException here.
				var v = (Size3)item;
				DoublesXml.Write(writer, xmlWriter, v.Width, v.Height, v.Depth);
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
				// Fewer than three numbers throws IndexOutOfRangeException, and any extra numbers
				// are ignored.
				return new Size3(d[0], d[1], d[2]);
			}
		}
	}
}
