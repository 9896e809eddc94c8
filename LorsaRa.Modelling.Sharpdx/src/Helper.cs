/*
 * Converts math, color and mesh data from the LorsaRa types into SharpDX raw structs and packed
 * byte buffers for GPU vertex and index streams, and sizes and fills the textures used for dashed
 * lines. The wire writers and the index fillers work as pairs, so changing one side of a pair
 * breaks the other. Each thick wire segment becomes four vertices, ordered start +1, start -1, end
 * -1, end +1, and the wire index fillers join them as two triangles. The count helpers give how
 * many vertices each writer emits, so callers can size buffers before filling them. An attached
 * WPF property lets a control copy its next non-empty rendering into its image.
 */
using LorsaRa.Common;
using LorsaRa.Common.Collections;
using LorsaRa.Common.Colors;
using LorsaRa.Math.LinearAlgebra;
using LorsaRa.Math.LinearAlgebra.Geometry;
using LorsaRa.Math.LinearAlgebra.Geometry.Channels;
using D2 = LorsaRa.Math.LinearAlgebra.Geometry.D2;
using LorsaRa.Math.LinearAlgebra.Geometry.D3;
using Vector2 = LorsaRa.Math.LinearAlgebra.Vector2;
using Vector3 = LorsaRa.Math.LinearAlgebra.Vector3;
using LorsaRa.Modelling.Materials;
using LorsaRa.Modelling.Scene;
using LorsaRa.Modelling.Scene.Materials;
using LorsaRa.Modelling.Scene.Viewers;
using LorsaRa.Modelling.Scene.Views;
using SharpDX;
using SharpDX.Mathematics.Interop;
using System;
using System.Buffers;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace LorsaRa.Modelling.Sharpdx
{
	/// <summary>
	/// A static class holding shared identity matrices and vertex element descriptors, plus
	/// extension and fill methods. The static constructor must run before any field is used, which
	/// the runtime guarantees on first access.
	/// </summary>
	public static class Helper
	{
		#region Fields

		/// <summary>
		/// A 4x4 identity with ones on the diagonal. ToSharpDXMatrix returns it for a null
		/// transformation, and Scale starts from it.
		/// </summary>
		public static readonly RawMatrix RawMatrixIdentity;
		public static readonly RawMatrix3x2 RawMatrix3x2Identity;
		/// <summary>
		/// Vertex elements bound to the mesh points channels named "Positions", "Normals",
		/// "TextureCoordinates" and "Colors". Each one turns a channel value into bytes at its own
		/// stride.
		/// </summary>
		public static readonly IVertexElement PositionsElement2D;
		public static readonly IVertexElement PositionsElement;
		public static readonly IVertexElement NormalsElement;
		public static readonly IVertexElement TextureCoordinatesElement;
		public static readonly IVertexElement ColorsElement;

		/// <summary>
		/// Registered with SharpDXControlBase as owner and a default of false. Its change callback
		/// hooks report image capture.
		/// </summary>
		public static readonly DependencyProperty IsUsedInReportProperty;

		/// <summary>
		/// Byte size of one thin 3D wire vertex: position at 0 (12 bytes), running length at 12
		/// (4), normal at 16 (12) and a second vector at 28 (12), which makes 40.
		/// </summary>
		public const int SimpleWireVertex3DStride = 40;
		/// <summary>
		/// Byte size of one thick 3D wire vertex: own position at 0, other endpoint at 12, end flag
		/// at 24 (0 start, 1 end), side sign at 28, running length at 32, normal at 36 and a second
		/// vector at 48, which makes 60.
		/// </summary>
		public const int WireVertex3DStride = 60;

		/// <summary>
		/// Dash texel colors, taken alternately by dash index: index 0 is opaque white and index 1
		/// is all zeros. Even dashes are therefore drawn and odd dashes are gaps.
		/// </summary>
		private static RawColorBGRA[] _dashColors;
		#endregion

		#region Ctors
		static Helper()
		{
			RawMatrixIdentity = new RawMatrix() { M11 = 1, M22 = 1, M33 = 1, M44 = 1 };
			RawMatrix3x2Identity = new RawMatrix3x2(1, 0, 0, 1, 0, 0);
			// The change callback runs on every value change, so setting true, or setting false
			// after true, subscribes the control's RenderingDone handler.
			IsUsedInReportProperty = DependencyProperty.RegisterAttached("IsUsedInReport", typeof(bool), typeof(SharpDXControlBase), new PropertyMetadata(false, OnIsUsedInReportProperty));
			_dashColors = new RawColorBGRA[]
			{
				new RawColorBGRA(255, 255, 255, 255),
				new RawColorBGRA(0,0,0,0)
			};

			PositionsElement2D = new Vector2VertexElement3D("Positions", ElementUsage.Position, ChannelBind.Points);
			PositionsElement = new Vector3VertexElement("Positions", ElementUsage.Position, ChannelBind.Points);
			NormalsElement = new Vector3VertexElement("Normals", ElementUsage.Normal, ChannelBind.Points);
			TextureCoordinatesElement = new Vector2VertexElement("TextureCoordinates", ElementUsage.TextureCoordinate, ChannelBind.Points);
			// Colors are written through GetBytes(ColorScRGB, byte[]), so each color takes 12
			// bytes, three floats R, G, B, with no alpha.
			ColorsElement = new VertexElement<ColorScRGB, RawVector3>("Colors", ElementUsage.Color, ChannelBind.Points, GetBytes);
		}
		#endregion

		#region Methods

		#region Vectors and Matrices

		/// <summary>
		/// Euclidean norm worked out in double and then cast to float. For example, (3,4,0) gives
		/// 5.
		/// </summary>
		public static float Length(this RawVector3 a)
		{
			return (float)System.Math.Sqrt(a.X * a.X + a.Y * a.Y + a.Z * a.Z);
		}

		public static RawVector3 Minus(this RawVector3 a, RawVector3 b)
		{
			return new RawVector3()
			{
				X = a.X - b.X,
				Y = a.Y - b.Y,
				Z = a.Z - b.Z
			};
		}

		public static RawVector3 Plus(this RawVector3 a, RawVector3 b)
		{
			return new RawVector3()
			{
				X = a.X + b.X,
				Y = a.Y + b.Y,
				Z = a.Z + b.Z
			};
		}

		/// <summary>
		/// Each double component is cast to float, so precision beyond float is lost.
		/// </summary>
		public static RawVector3 ToSharpDXVector(this Vector3 vector)
		{
			return new RawVector3()
			{
				X = (float)vector.X1,
				Y = (float)vector.X2,
				Z = (float)vector.X3
			};
		}

		/// <summary>
		/// Lifts a 2D point onto the z = 0 plane.
		/// </summary>
		public static RawVector3 ToSharpDXVector3(this Vector2 vector)
		{
			return new RawVector3()
			{
				X = (float)vector.X1,
				Y = (float)vector.X2,
				Z = 0
			};
		}

		public static Vector3 ToBradazaVector(this RawVector3 vector)
		{
			return new Vector3(vector.X, vector.Y, vector.Z);
		}

		public static RawVector2 ToSharpDXVector(this Vector2 vector)
		{
			return new RawVector2()
			{
				X = (float)vector.X1,
				Y = (float)vector.X2
			};
		}

		public static Vector2 ToBradazaVector(this RawVector2 vector)
		{
			return new Vector2(vector.X, vector.Y);
		}

		/// <summary>
		/// Writes 4 bytes at index 0. The buffer must hold at least 4 bytes.
		/// </summary>
		public static void GetBytes(float value, byte[] buffer)
		{
			FastBitConverter.GetBytes(value, buffer, 0);
		}

		/// <summary>
		/// Writes R, G, B as floats at 0, 4 and 8, which needs a 12-byte buffer. Alpha is not
		/// written.
		/// </summary>
		public static void GetBytes(ColorScRGB value, byte[] buffer)
		{
			FastBitConverter.GetBytes(value.R, buffer, 0);
			FastBitConverter.GetBytes(value.G, buffer, 4);
			FastBitConverter.GetBytes(value.B, buffer, 8);
		}

		/// <summary>
		/// Packs three floats, 12 bytes, starting at startIndex. The ref overload writes the same
		/// bytes but takes the source by reference, which lets callers pass array elements in
		/// place.
		/// </summary>
		public static void GetBytesAsFloats(Vector3 value, byte[] buffer, int startIndex)
		{
			FastBitConverter.GetBytes((float)value.X1, buffer, startIndex);
			FastBitConverter.GetBytes((float)value.X2, buffer, startIndex + 4);
			FastBitConverter.GetBytes((float)value.X3, buffer, startIndex + 8);
		}

		public static void GetBytesAsFloats(ref Vector3 value, byte[] buffer, int startIndex)
		{
			FastBitConverter.GetBytes((float)value.X1, buffer, startIndex);
			FastBitConverter.GetBytes((float)value.X2, buffer, startIndex + 4);
			FastBitConverter.GetBytes((float)value.X3, buffer, startIndex + 8);
		}

		public static void GetBytesAsFloats(Vector2 value, byte[] buffer, int startIndex)
		{
			FastBitConverter.GetBytes((float)value.X1, buffer, startIndex);
			FastBitConverter.GetBytes((float)value.X2, buffer, startIndex + 4);
		}

		/// <summary>
		/// Writes X and Y as floats, then four zero bytes, which equal 0.0f, so a 2D point fills a
		/// 12-byte float3 slot with z = 0.
		/// </summary>
		public static void GetBytesAsFloatsWithZeroX3(Vector2 value, byte[] buffer, int startIndex)
		{
			FastBitConverter.GetBytes((float)value.X1, buffer, startIndex);
			FastBitConverter.GetBytes((float)value.X2, buffer, startIndex + 4);
			for (int i = startIndex + 8; i < startIndex + 12; i++)
			{
				buffer[i] = 0;
			}
		}

		public static void GetBytesAsFloatsWithZeroX3(ref Vector2 value, byte[] buffer, int startIndex)
		{
			FastBitConverter.GetBytes((float)value.X1, buffer, startIndex);
			FastBitConverter.GetBytes((float)value.X2, buffer, startIndex + 4);
			for (int i = startIndex + 8; i < startIndex + 12; i++)
			{
				buffer[i] = 0;
			}
		}

		public static void GetBytesAsFloats(Vector3 value, byte[] buffer)
		{
			FastBitConverter.GetBytes((float)value.X1, buffer, 0);
			FastBitConverter.GetBytes((float)value.X2, buffer, 4);
			FastBitConverter.GetBytes((float)value.X3, buffer, 8);
		}

		public static void GetBytesAsFloats(Vector2 value, byte[] buffer)
		{
			FastBitConverter.GetBytes((float)value.X1, buffer, 0);
			FastBitConverter.GetBytes((float)value.X2, buffer, 4);
		}

		/// <summary>
		/// Swaps rows and columns into a temporary first, so the result is still correct when the
		/// caller passes the same variable as value and result.
		/// </summary>
		public static void Transpose(this RawMatrix value, out RawMatrix result)
		{
			RawMatrix temp = new RawMatrix()
			{
				M11 = value.M11,
				M12 = value.M21,
				M13 = value.M31,
				M14 = value.M41,
				M21 = value.M12,
				M22 = value.M22,
				M23 = value.M32,
				M24 = value.M42,
				M31 = value.M13,
				M32 = value.M23,
				M33 = value.M33,
				M34 = value.M43,
				M41 = value.M14,
				M42 = value.M24,
				M43 = value.M34,
				M44 = value.M44
			};
			result = temp;
		}

		/// <summary>
		/// Returns the row-by-column product left × right, built in a temporary so result may alias
		/// an input. Append(A, identity) gives A.
		/// </summary>
		public static void Append(this RawMatrix left, RawMatrix right, out RawMatrix result)
		{
			RawMatrix temp = new RawMatrix()
			{
				M11 = left.M11 * right.M11 + left.M12 * right.M21 + left.M13 * right.M31 + left.M14 * right.M41,
				M12 = left.M11 * right.M12 + left.M12 * right.M22 + left.M13 * right.M32 + left.M14 * right.M42,
				M13 = left.M11 * right.M13 + left.M12 * right.M23 + left.M13 * right.M33 + left.M14 * right.M43,
				M14 = left.M11 * right.M14 + left.M12 * right.M24 + left.M13 * right.M34 + left.M14 * right.M44,
				M21 = left.M21 * right.M11 + left.M22 * right.M21 + left.M23 * right.M31 + left.M24 * right.M41,
				M22 = left.M21 * right.M12 + left.M22 * right.M22 + left.M23 * right.M32 + left.M24 * right.M42,
				M23 = left.M21 * right.M13 + left.M22 * right.M23 + left.M23 * right.M33 + left.M24 * right.M43,
				M24 = left.M21 * right.M14 + left.M22 * right.M24 + left.M23 * right.M34 + left.M24 * right.M44,
				M31 = left.M31 * right.M11 + left.M32 * right.M21 + left.M33 * right.M31 + left.M34 * right.M41,
				M32 = left.M31 * right.M12 + left.M32 * right.M22 + left.M33 * right.M32 + left.M34 * right.M42,
				M33 = left.M31 * right.M13 + left.M32 * right.M23 + left.M33 * right.M33 + left.M34 * right.M43,
				M34 = left.M31 * right.M14 + left.M32 * right.M24 + left.M33 * right.M34 + left.M34 * right.M44,
				M41 = left.M41 * right.M11 + left.M42 * right.M21 + left.M43 * right.M31 + left.M44 * right.M41,
				M42 = left.M41 * right.M12 + left.M42 * right.M22 + left.M43 * right.M32 + left.M44 * right.M42,
				M43 = left.M41 * right.M13 + left.M42 * right.M23 + left.M43 * right.M33 + left.M44 * right.M43,
				M44 = left.M41 * right.M14 + left.M42 * right.M24 + left.M43 * right.M34 + left.M44 * right.M44
			};

			result = temp;
		}

		/// <summary>
		/// Writes a uniform scale on the first three diagonal entries. M44 stays 1, so Scale(2)
		/// doubles x, y and z and leaves w unchanged.
		/// </summary>
		public static RawMatrix Scale(double scale)
		{
			var m = RawMatrixIdentity;
			m.M11 = m.M22 = m.M33 = (float)scale;
			return m;
		}

		/// <summary>
		/// Accepts a MatrixD3, or a TransformationD3 through its Matrix. Null gives
		/// RawMatrixIdentity, and any other type throws NotSupportedException. The double entries
		/// are cast to float one by one.
		/// </summary>
		public static RawMatrix ToSharpDXMatrix(this ITransformation<Vector3, double> transformation)
		{
			MatrixD3 matrix;
			if (transformation is MatrixD3)
			{
				matrix = (MatrixD3)transformation;
			}
			else if (transformation is TransformationD3)
			{
				var temp = (TransformationD3)transformation;
				matrix = temp.Matrix;
			}
			else if (transformation == null)
			{
				return RawMatrixIdentity;
			}
			else
			{
				throw new NotSupportedException("Only MatrixD3 and CompoundTransformationD3 are supported.");
			}

			var result = new RawMatrix
			{
				M11 = (float)matrix.M11,
				M12 = (float)matrix.M12,
				M13 = (float)matrix.M13,
				M14 = (float)matrix.M14,
				M21 = (float)matrix.M21,
				M22 = (float)matrix.M22,
				M23 = (float)matrix.M23,
				M24 = (float)matrix.M24,
				M31 = (float)matrix.M31,
				M32 = (float)matrix.M32,
				M33 = (float)matrix.M33,
				M34 = (float)matrix.M34,
				M41 = (float)matrix.M41,
				M42 = (float)matrix.M42,
				M43 = (float)matrix.M43,
				M44 = (float)matrix.M44
			};

			return result;
		}

		public static RawMatrix ToSharpDXMatrix(this MatrixD3 matrix)
		{
			var result = new RawMatrix
			{
				M11 = (float)matrix.M11,
				M12 = (float)matrix.M12,
				M13 = (float)matrix.M13,
				M14 = (float)matrix.M14,
				M21 = (float)matrix.M21,
				M22 = (float)matrix.M22,
				M23 = (float)matrix.M23,
				M24 = (float)matrix.M24,
				M31 = (float)matrix.M31,
				M32 = (float)matrix.M32,
				M33 = (float)matrix.M33,
				M34 = (float)matrix.M34,
				M41 = (float)matrix.M41,
				M42 = (float)matrix.M42,
				M43 = (float)matrix.M43,
				M44 = (float)matrix.M44
			};

			return result;
		}

		/// <summary>
		/// Embeds a 3x3 2D homogeneous matrix in a 4x4. Rows 1 and 2 keep their entries with 0 in
		/// column 4, row 3 passes z through unchanged, and the 2D third row moves to row 4. For
		/// example, a translation (5,7) stored in M31,M32 lands in M41,M42.
		/// </summary>
		public static RawMatrix ToSharpDXMatrix(this ITransformation<Vector2, double> transformation)
		{
			if (transformation is MatrixD2)
			{
				var input = (MatrixD2)transformation;
				var result = new RawMatrix
				{
					M11 = (float)input.M11,
					M12 = (float)input.M12,
					M13 = (float)input.M13,
					M14 = 0,
					M21 = (float)input.M21,
					M22 = (float)input.M22,
					M23 = (float)input.M23,
					M24 = 0,
					M31 = 0,
					M32 = 0,
					M33 = 1,
					M34 = 0,
					M41 = (float)input.M31,
					M42 = (float)input.M32,
					M43 = 0,
					M44 = (float)input.M33
				};
				return result;
			}
			else
				throw new NotSupportedException("Only MatrixD3 is supported.");
		}

		/// <summary>
		/// Only the 2x2 linear part is copied. M31 and M32 are set to 0, so any translation in the
		/// input does not reach the result.
		/// </summary>
		public static RawMatrix3x2 ToSharpDXMatrix3x2(this ITransformation<Vector2, double> transformation)
		{
			if (transformation is MatrixD2)
			{
				var input = (MatrixD2)transformation;
				var result = new RawMatrix3x2
				{
					M11 = (float)input.M11,
					M12 = (float)input.M12,

					M21 = (float)input.M21,
					M22 = (float)input.M22,

					M31 = 0,
					M32 = 0,
				};
				return result;
			}
			else
				throw new NotSupportedException("Only MatrixD3 is supported.");
		}

		public static MatrixD3 ToBradazaMatrix(this RawMatrix matrix)
		{
			return new MatrixD3(
				matrix.M11,
				matrix.M12,
				matrix.M13,
				matrix.M14,
				matrix.M21,
				matrix.M22,
				matrix.M23,
				matrix.M24,
				matrix.M31,
				matrix.M32,
				matrix.M33,
				matrix.M34,
				matrix.M41,
				matrix.M42,
				matrix.M43,
				matrix.M44);
		}

		/// <summary>
		/// The transformation is converted to MatrixD3 and translated by renderingOffset while
		/// still in double precision. Only then are the entries cast to float.
		/// </summary>
		public static RawMatrix GetTransformation(ITransformation<Vector3, double> transformation, Vector3 renderingOffset)
		{
			var matrix = Math.LinearAlgebra.Helper.ToMatrixD3(transformation);
			matrix.Translate(renderingOffset);
			return matrix.ToSharpDXMatrix();
		}

		public static RawMatrix GetTransformation(ITransformation<Vector2, double> transformation, Vector2 renderingOffset)
		{
			var matrix = Math.LinearAlgebra.Helper.ToMatrixD2(transformation);
			matrix.Translate(renderingOffset);
			return matrix.ToSharpDXMatrix();
		}

		/// <summary>
		/// Exact float comparison of all four channels. The struct's own Equals takes precedence
		/// over an extension method, so the call a.Equals(b) does not reach this method;
		/// Helper.Equals(a, b) does.
		/// </summary>
		public static bool Equals(this RawColor4 a, RawColor4 b)
		{
			return
				a.R == b.R &&
				a.G == b.G &&
				a.B == b.B &&
				a.A == b.A;
		}

		public static RawColor4 ToSharpDXColor(this Vector3 color)
		{
			return new RawColor4(
				Convert.ToSingle(color.X1),
				Convert.ToSingle(color.X2),
				Convert.ToSingle(color.X3),
				1);
		}

		/// <summary>
		/// Goes through 8-bit sRGB, so each channel becomes a multiple of 1/255, while alpha keeps
		/// its double value cast to float.
		/// </summary>
		public static RawColor4 ToSharpDXColor(this IColor color)
		{
			ColorHelper.ToASRGB(color, out double a, out ColorSRGB srgb);

			return new RawColor4(
				srgb.R / 255.0f,
				srgb.G / 255.0f,
				srgb.B / 255.0f,
				(float)a);
		}

		/// <summary>
		/// A null color gives all-zero bytes, which is transparent black. The alpha byte is a * 255
		/// truncated, so a = 0.5 gives 127.
		/// </summary>
		public static RawColorBGRA ToSharpDXColorBGRA(this IColor color)
		{
			if (color == null)
			{
				return new RawColorBGRA(0, 0, 0, 0);
			}

			ColorHelper.ToASRGB(color, out double a, out ColorSRGB srgb);

			return new RawColorBGRA(
				srgb.B,
				srgb.G,
				srgb.R,
				(byte)(a * 255));
		}

		/// <summary>
		/// Goes through the ColorSRGB bytes, so each component is quantized to steps of 1/255
		/// before being scaled back to [0,1].
		/// </summary>
		public static RawVector3 ColorToVector(this ColorScRGB color)
		{
			var srgb = color.ColorSRGB;
			return new RawVector3()
			{
				X = srgb.R / 255.0f,
				Y = srgb.G / 255.0f,
				Z = srgb.B / 255.0f
			};
		}

		/// <summary>
		/// Convert.ToByte rounds to the nearest value, with ties going to the even value, and
		/// throws OverflowException when a product falls outside 0..255. For example, a component
		/// of 1.01 gives 257.55 and throws.
		/// </summary>
		public static ColorSRGB ToColor(this Vector3 vector)
		{
			return new ColorSRGB(
				Convert.ToByte(vector.X1 * 255),
				Convert.ToByte(vector.X2 * 255),
				Convert.ToByte(vector.X3 * 255));
		}
		#endregion  // Vectors  and Matrices

		#region Indices

		/// <summary>
		/// Writes 12 bytes per triangle, the three indices as 4-byte ints in order. The buffer must
		/// hold triangles.Count * 12 bytes.
		/// </summary>
		public static void FillIndicesAsInts(IList<IndexTriangle> triangles, byte[] buffer)
		{
			int j = 0;
			for (int i = 0; i < triangles.Count; i++)
			{
				var triangle = triangles[i];
				FastBitConverter.GetBytes(triangle.Index1, buffer, j);
				j += 4;

				FastBitConverter.GetBytes(triangle.Index2, buffer, j);
				j += 4;

				FastBitConverter.GetBytes(triangle.Index3, buffer, j);
				j += 4;
			}
		}

		/// <summary>
		/// Each index is cast to short, 2 bytes each and 6 per triangle. Values above
		/// short.MaxValue wrap.
		/// </summary>
		public static void FillIndicesAsShorts(IList<IndexTriangle> triangles, byte[] buffer)
		{
			int j = 0;
			for (int i = 0; i < triangles.Count; i++)
			{
				var triangle = triangles[i];
				FastBitConverter.GetBytes((short)triangle.Index1, buffer, j);
				j += 2;

				FastBitConverter.GetBytes((short)triangle.Index2, buffer, j);
				j += 2;

				FastBitConverter.GetBytes((short)triangle.Index3, buffer, j);
				j += 2;
			}
		}

		/// <summary>
		/// Emits one group of six indices for each four vertices: (o, o+1, o+3) and (o, o+3, o+2),
		/// then o grows by 4. The loop runs while fewer than indexCount indices are written, in
		/// whole groups of six (24 bytes here). For example, indexCount 12 with vertexOffset 0
		/// gives 0,1,3,0,3,2,4,5,7,4,7,6.
		/// </summary>
		public static void FillWireTriangleIndicesAsInts(int indexCount, int vertexOffset, byte[] buffer)
		{
			int i = 0;
			int cpt = 0;
			int offset = vertexOffset;
			while (cpt < indexCount)
			{
				FastBitConverter.GetBytes(offset, buffer, i);
				i += 4;
				FastBitConverter.GetBytes(offset + 1, buffer, i);
				i += 4;
				FastBitConverter.GetBytes(offset + 3, buffer, i);
				i += 4;

				FastBitConverter.GetBytes(offset, buffer, i);
				i += 4;
				FastBitConverter.GetBytes(offset + 3, buffer, i);
				i += 4;
				FastBitConverter.GetBytes(offset + 2, buffer, i);
				i += 4;
				cpt += 6;
				offset += 4;
			}
		}

		/// <summary>
		/// Same quad pattern as the int version, written as 2-byte shorts, so each group of six
		/// takes 12 bytes.
		/// </summary>
		public static void FillWireTriangleIndicesAsShorts(int indexCount, int vertexOffset, byte[] buffer)
		{
			int i = 0;
			int cpt = 0;
			int offset = vertexOffset;
			while (cpt < indexCount)
			{
				FastBitConverter.GetBytes((short)offset, buffer, i);
				i += 2;
				FastBitConverter.GetBytes((short)(offset + 1), buffer, i);
				i += 2;
				FastBitConverter.GetBytes((short)(offset + 3), buffer, i);
				i += 2;

				FastBitConverter.GetBytes((short)offset, buffer, i);
				i += 2;
				FastBitConverter.GetBytes((short)(offset + 3), buffer, i);
				i += 2;
				FastBitConverter.GetBytes((short)(offset + 2), buffer, i);
				i += 2;
				cpt += 6;
				offset += 4;
			}
		}

		/// <summary>
		/// The index size is chosen from the index count, not from the index values. For example,
		/// 100 triangles give 300 indices, which is below 65535, so shorts are used and 600 bytes
		/// are filled. The array is rented from the shared ArrayPool and may be longer than
		/// usedIndicesLenght; it passes to the caller, and only the first usedIndicesLenght bytes
		/// are meaningful.
		/// </summary>
		public static void FillIndices(IList<IndexTriangle> triangles, out byte[] indices, out int usedIndicesLenght, out int singleIndexSize)
		{
			if (triangles.Count * 3 < ushort.MaxValue)
			{
				singleIndexSize = 2;
				usedIndicesLenght = triangles.Count * 3 * 2;
				indices = ArrayPool<byte>.Shared.Rent(usedIndicesLenght);

				Helper.FillIndicesAsShorts(triangles, indices);
			}
			else
			{
				singleIndexSize = 4;
				usedIndicesLenght = triangles.Count * 3 * 4;
				indices = ArrayPool<byte>.Shared.Rent(usedIndicesLenght);
				Helper.FillIndicesAsInts(triangles, indices);
			}
		}

		#endregion

		#region Geometry points
		/// <summary>
		/// For each segment, writes two 16-byte vertices, each a position with z = 0 and a running
		/// length. Segments do not share vertices. For points (0,0),(3,0),(3,4), the running length
		/// goes 0→3, then 3→7. The running length restarts at 0 for each polyline, and null
		/// polylines are skipped.
		/// </summary>
		public static void UpdateThinWireWithDashGeometryPoints2D(D2.PolylineMesh polylineMesh, byte[] buffer)
		{
			var points = polylineMesh.Points;
			int offset = 0;
			for (int i = 0; i < polylineMesh.ChildrenIndexes.Count; i++)
			{
				var polyline = polylineMesh.ChildrenIndexes[i].Data;
				if (polyline != null)
				{
					float startRatio = 0;
					for (int j = 0, jEnd = polyline.Count - 1; j < jEnd; j++)
					{
						var p1 = points[polyline[j]];
						var p2 = points[polyline[j + 1]];

						GetBytesAsFloatsWithZeroX3(p1, buffer, offset);
						offset += 12;
						FastBitConverter.GetBytes(startRatio, buffer, offset);
						offset += 4;

						GetBytesAsFloatsWithZeroX3(p2, buffer, offset);
						offset += 12;
						startRatio += (float)p2.Distance(p1);
						FastBitConverter.GetBytes(startRatio, buffer, offset);
						offset += 4;
					}
				}
			}
		}

		/// <summary>
		/// Writes 24 bytes per segment, the two endpoints as float3 with z = 0, without a length
		/// field. The buffer needs 24 bytes for each segment counted by GetSegmentVerticesCount.
		/// </summary>
		public static void UpdateThinWireWithoutDashGeometryPoints2D2(D2.PolylineMesh polylineMesh, byte[] buffer)
		{
			var points = polylineMesh.Points;
			int offset = 0;
			for (int i = 0; i < polylineMesh.ChildrenIndexes.Count; i++)
			{
				var polyline = polylineMesh.ChildrenIndexes[i].Data;
				if (polyline != null)
				{
					for (int j = 0, jEnd = polyline.Count - 1; j < jEnd; j++)
					{
						var p1 = points[polyline[j]];
						var p2 = points[polyline[j + 1]];

						GetBytesAsFloatsWithZeroX3(p1, buffer, offset);
						offset += 12;

						GetBytesAsFloatsWithZeroX3(p2, buffer, offset);
						offset += 12;
					}
				}
			}
		}

		/// <summary>
		/// Writes four 32-byte vertices per segment: two at the start (side +1 and -1) and two at
		/// the end after swapping positions (side -1 and +1). Offset 24 holds the side sign and
		/// offset 28 the running length. Null polylines are skipped.
		/// </summary>
		public static void UpdateThickWireWithDashGeometryPoints2D(D2.PolylineMesh polymesh, byte[] buffer)
		{
			// One 32-byte scratch vertex is reused and overwritten for every segment. Only the
			// fields changed between copies differ among the four vertices.
			byte[] stripeVertexData = new byte[32];
			var points = polymesh.Points;
			int offset = 0;
			for (int i = 0; i < polymesh.ChildrenIndexes.Count; i++)
			{
				var polyline = polymesh.ChildrenIndexes[i].Data;
				if (polyline == null)
					continue;
				float p2;
				float p1 = 0;
				for (int j = 0, jEnd = polyline.Count - 1; j < jEnd; j++)
				{
					var prevPoint = points[polyline[j]];
					var point = points[polyline[j + 1]];
					p2 = p1;
					// The running value here adds plain lengths, like the 3D writers. For example,
					// segments of length 3 and 4 give 3 and then 7.
					p1 += (float)point.Distance(prevPoint);

					GetBytesAsFloatsWithZeroX3(prevPoint, stripeVertexData, 0);
					GetBytesAsFloatsWithZeroX3(point, stripeVertexData, 12);
					FastBitConverter.GetBytes(1f, stripeVertexData, 24);
					FastBitConverter.GetBytes(p2, stripeVertexData, 28);

					Buffer.BlockCopy(stripeVertexData, 0, buffer, offset, stripeVertexData.Length);
					offset += stripeVertexData.Length;

					FastBitConverter.GetBytes(-1f, stripeVertexData, 24);
					Buffer.BlockCopy(stripeVertexData, 0, buffer, offset, stripeVertexData.Length);
					offset += stripeVertexData.Length;

					FastBitConverter.GetBytes(p1, stripeVertexData, 28);
					SwapStartEnd(stripeVertexData);
					Buffer.BlockCopy(stripeVertexData, 0, buffer, offset, stripeVertexData.Length);
					offset += stripeVertexData.Length;

					FastBitConverter.GetBytes(1f, stripeVertexData, 24);
					Buffer.BlockCopy(stripeVertexData, 0, buffer, offset, stripeVertexData.Length);
					offset += stripeVertexData.Length;
				}
			}
		}

		/// <summary>
		/// Writes two SimpleWireVertex3DStride vertices per segment, start and end, each with the
		/// running length at offset 12. The normal and second vector at 16 and 28 are written once
		/// per polyline, and only when a tuple exists for that child.
		/// </summary>
		public static void UpdateThinWireWithDashGeometryPoints3D(PolylineMesh polymesh, byte[] buffer)
		{
			var normals = polymesh.ChildrenChannelData<Tuple<Vector3, Vector3>>("PolygonNormals");
			var stripeVertexData = new byte[Helper.SimpleWireVertex3DStride];
			int cpt = 0;
			for (int i = 0; i < polymesh.ChildrenIndexes.Count; i++)
			{
				var polyline = polymesh.ChildrenIndexes[i];
				Tuple<Vector3, Vector3> tuple = null;
				if (normals != null)
				{
					tuple = normals[i];
					if (tuple != null)
					{
						Helper.GetBytesAsFloats(tuple.Item1, stripeVertexData, 16); // normal
						Helper.GetBytesAsFloats(tuple.Item2, stripeVertexData, 28);
					}
				}

				float p1 = 0;
				float p2;

				for (int j = 0, jEnd = polyline.Count - 1; j < jEnd; j++)
				{
					var start = polymesh.Points[polyline[j]];
					var end = polymesh.Points[polyline[j + 1]];
					p2 = p1;
					p1 += Convert.ToSingle((start - end).Norm);

					Helper.GetBytesAsFloats(start, stripeVertexData, 00);
					FastBitConverter.GetBytes(p2, stripeVertexData, 12);
					Buffer.BlockCopy(stripeVertexData, 0, buffer, cpt, stripeVertexData.Length);
					cpt += stripeVertexData.Length;

					Helper.GetBytesAsFloats(end, stripeVertexData, 00);
					FastBitConverter.GetBytes(p1, stripeVertexData, 12);
					Buffer.BlockCopy(stripeVertexData, 0, buffer, cpt, stripeVertexData.Length);
					cpt += stripeVertexData.Length;
				}
			}
		}

		/// <summary>
		/// Writes one 40-byte vertex per point, with no duplication, so the vertex count matches
		/// GetStripeVerticesCount. The running length at offset 12 is the distance along the
		/// polyline up to this point, so the first point gets 0.
		/// </summary>
		public static void UpdateSimpleWireGeometryPoints3DStripe(PolylineMesh polymesh, byte[] buffer)
		{
			var stripeVertexData = new byte[Helper.SimpleWireVertex3DStride];
			var normals = polymesh.ChildrenChannelData<Tuple<Vector3, Vector3>>("PolygonNormals");

			int cpt = 0;
			for (int i = 0; i < polymesh.ChildrenIndexes.Count; i++)
			{
				var polyline = polymesh.ChildrenIndexes[i];
				Tuple<Vector3, Vector3> tuple = null;
				if (normals != null)
				{
					tuple = normals[i];
					if (tuple != null)
					{
						Helper.GetBytesAsFloats(tuple.Item1, stripeVertexData, 16); // normal
						Helper.GetBytesAsFloats(tuple.Item2, stripeVertexData, 28);
					}
				}

				float p1 = 0;

				for (int j = 0; j < polyline.Count; j++)
				{
					var point = polymesh.Points[polyline[j]];
					Helper.GetBytesAsFloats(point, stripeVertexData, 0);
					FastBitConverter.GetBytes(p1, stripeVertexData, 12);
					Buffer.BlockCopy(stripeVertexData, 0, buffer, cpt, stripeVertexData.Length);
					cpt += stripeVertexData.Length;

					// The last point has no successor, so the length is only advanced for earlier
					// points.
					if (j < polyline.Count - 1)
						p1 += Convert.ToSingle((point - polymesh.Points[polyline[j + 1]]).Norm);
				}
			}
		}

		/// <summary>
		/// Writes four 60-byte vertices per segment, matching the index pattern of
		/// FillWireTriangleIndicesAsInts/Shorts. When a normals channel exists but this child's
		/// tuple is null, bytes 36..59 are zeroed. When there is no channel, they keep whatever the
		/// scratch already holds, which is zeros from allocation.
		/// </summary>
		public static void UpdateWireGeometryPoints3D(PolylineMesh polymesh, byte[] buffer)
		{
			var normals = polymesh.ChildrenChannelData<Tuple<Vector3, Vector3>>("PolygonNormals");
			var stripeVertexData = new byte[Helper.WireVertex3DStride];

			int cpt = 0;
			for (int i = 0; i < polymesh.ChildrenIndexes.Count; i++)
			{
				var polyline = polymesh.ChildrenIndexes[i];
				float startRatio;
				float endRatio = 0;

				if (normals != null)
				{
					var tuple = normals[i];
					if (tuple != null)
					{
						Helper.GetBytesAsFloats(tuple.Item1, stripeVertexData, 36); // normal [3]
						Helper.GetBytesAsFloats(tuple.Item2, stripeVertexData, 48);
					}
					else
					{
						for (int j = 36; j < Helper.WireVertex3DStride; j++)
						{
							stripeVertexData[j] = 0;
						}
					}
				}

				foreach (var line in polyline.Segments)
				{
					var start = polymesh.Points[line.Index1];
					var end = polymesh.Points[line.Index2];

					startRatio = endRatio;
					endRatio += (float)(end - start).Norm;

					// start
					Helper.GetBytesAsFloats(start, stripeVertexData, 00);
					Helper.GetBytesAsFloats(end, stripeVertexData, 12);
					FastBitConverter.GetBytes(0f, stripeVertexData, 24);
					FastBitConverter.GetBytes(1f, stripeVertexData, 28);
					FastBitConverter.GetBytes(startRatio, stripeVertexData, 32);
					Buffer.BlockCopy(stripeVertexData, 0, buffer, cpt, stripeVertexData.Length);
					cpt += stripeVertexData.Length;

					// Second start vertex: same data, side sign flipped to -1.
					FastBitConverter.GetBytes(-1f, stripeVertexData, 28);
					Buffer.BlockCopy(stripeVertexData, 0, buffer, cpt, stripeVertexData.Length);
					cpt += stripeVertexData.Length;

					// end
					Helper.SwapStartEnd(stripeVertexData);
					FastBitConverter.GetBytes(1f, stripeVertexData, 24);
					FastBitConverter.GetBytes(endRatio, stripeVertexData, 32);
					Buffer.BlockCopy(stripeVertexData, 0, buffer, cpt, stripeVertexData.Length);
					cpt += stripeVertexData.Length;

					FastBitConverter.GetBytes(1f, stripeVertexData, 28);
					Buffer.BlockCopy(stripeVertexData, 0, buffer, cpt, stripeVertexData.Length);
					cpt += stripeVertexData.Length;
				}
			}
		}

		/// <summary>
		/// Writes vertices straight to a DataStream. When some element is bound per child, vertices
		/// are emitted for each index of each child, so a point shared by two children is written
		/// twice. Children-bound elements read the child index i, and point-bound elements read the
		/// point index.
		/// </summary>
		public static void UpdatePointsMethod<V>(IMesh<V> source, VertexDeclaration vertexDeclaration, DataStream stream) where V : struct, IVector<V, double>
		{
			if (vertexDeclaration.HasPerChildrenElements())
			{
				var bytes = new byte[vertexDeclaration.MaxElementStride()];
				int childrenCount = source.ChildrenCount;
				for (int i = 0; i < childrenCount; i++)
				{
					foreach (var index in source.GetChildrenIndexesAt(i))
					{
						foreach (IVertexElement element in vertexDeclaration)
						{
							string bindingChannelName = element.ChannelName;
							IChannel<string> pointsChannel;
							int pointIndex;
							if (element.ChannelBind == ChannelBind.Children)
							{
								pointsChannel = source.ChildrenChannel(bindingChannelName);
								pointIndex = i;
							}
							else
							{
								pointsChannel = source.PointsChannel(bindingChannelName);
								pointIndex = index;
							}

							element.GetBytes(pointsChannel, pointIndex, bytes);
							stream.Write(bytes, 0, element.Stride);
						}
					}
				}
			}
			else
			{
				// Interleaved layout: element k goes at startIndex_k + i * stride. For example,
				// with a 12-byte position and a 12-byte normal (stride 24), positions land at 0,
				// 24, 48… and normals at 12, 36, 60…
				int stride = vertexDeclaration.Stride;
				int startIndex = 0;
				int pointsCount = source.Points.Count;
				var bytes = new byte[pointsCount * stride];
				foreach (IVertexElement element in vertexDeclaration)
				{
					var elementBytes = new byte[element.Stride];
					var points = source.PointsChannel(element.ChannelName);
					for (int i = 0; i < source.Points.Count; i++)
					{
						element.GetBytes(points, i, elementBytes);
						Buffer.BlockCopy(elementBytes, 0, bytes, startIndex + i * stride, elementBytes.Length);
					}

					startIndex += element.Stride;
				}
				stream.Write(bytes, 0, bytes.Length);
			}
		}

		/// <summary>
		/// When the mesh has a transformation, it is applied to the value returned by
		/// CloneOrDefault, which replaces the local source, so the packed points are already
		/// transformed.
		/// </summary>
		public static void UpdatePointsMethod<V>(IMesh<V> source, VertexDeclaration vertexDeclaration, byte[] buffer) where V : struct, IVector<V, double>
		{
			if (source.HasTransformation)
			{
				source = Common.Helper.CloneOrDefault(source);
				source.ApplyTransformation(false);
			}

			if (vertexDeclaration.HasPerChildrenElements())
			{
				var bytes = new byte[vertexDeclaration.MaxElementStride()];
				int offset = 0;
				int childrenCount = source.ChildrenCount;
				for (int i = 0; i < childrenCount; i++)
				{
					foreach (var index in source.GetChildrenIndexesAt(i))
					{
						foreach (IVertexElement element in vertexDeclaration)
						{
							string bindingChannelName = element.ChannelName;
							IChannel<string> pointsChannel;
							int pointIndex;
							if (element.ChannelBind == ChannelBind.Children)
							{
								pointsChannel = source.ChildrenChannel(bindingChannelName);
								pointIndex = i;
							}
							else
							{
								pointsChannel = source.PointsChannel(bindingChannelName);
								pointIndex = index;
							}

							element.GetBytes(pointsChannel, pointIndex, bytes);
							// This copies only element.Stride bytes of the scratch buffer, so each
							// element advances by its own stride.
							Buffer.BlockCopy(bytes, 0, buffer, offset, element.Stride);
							offset += element.Stride;
						}
					}
				}
			}
			else
			{
				int stride = vertexDeclaration.Stride;
				int startIndex = 0;
				foreach (IVertexElement element in vertexDeclaration)
				{
					var points = source.PointsChannel(element.ChannelName);
					// A missing channel leaves that element's slots unwritten, but startIndex
					// still advances, so later elements keep their offsets.
					if (points != null)
					{
						element.GetBytes(points, buffer, startIndex, stride);
					}
					startIndex += element.Stride;
				}
			}
		}

		/// <summary>
		/// Array and List inputs get their own loops; array elements are passed by ref. Each point
		/// takes 12 bytes with z = 0, so the buffer needs points.Count * 12 bytes.
		/// </summary>
		public static void UpdatePointsMethod(IList<Vector2> points, byte[] buffer)
		{
			int startIndex = 0;
			if (points is Vector2[])
			{
				var tem = points as Vector2[];
				for (int i = 0; i < tem.Length; i++)
				{
					GetBytesAsFloatsWithZeroX3(ref tem[i], buffer, startIndex);
					startIndex += 12;
				}
			}
			else if (points is List<Vector2>)
			{
				var tem = points as List<Vector2>;
				for (int i = 0; i < tem.Count; i++)
				{
					GetBytesAsFloatsWithZeroX3(tem[i], buffer, startIndex);
					startIndex += 12;
				}
			}
			else
			{
				for (int i = 0; i < points.Count; i++)
				{
					GetBytesAsFloatsWithZeroX3(points[i], buffer, startIndex);
					startIndex += 12;
				}
			}
		}

		/// <summary>
		/// Same layout as the Vector2 overload, with the real z written: 12 bytes per point.
		/// </summary>
		public static void UpdatePointsMethod(IList<Vector3> points, byte[] buffer)
		{
			int startIndex = 0;
			if (points is Vector3[])
			{
				var tem = points as Vector3[];
				for (int i = 0; i < tem.Length; i++)
				{
					GetBytesAsFloats(ref tem[i], buffer, startIndex);
					startIndex += 12;
				}
			}
			else if (points is List<Vector3>)
			{
				var tem = points as List<Vector3>;
				for (int i = 0; i < tem.Count; i++)
				{
					GetBytesAsFloats(tem[i], buffer, startIndex);
					startIndex += 12;
				}
			}
			else
			{
				for (int i = 0; i < points.Count; i++)
				{
					GetBytesAsFloats(points[i], buffer, startIndex);
					startIndex += 12;
				}
			}
		}
		#endregion

		/// <summary>
		/// Swaps bytes 0..11 with bytes 12..23, the two float3 positions of a wire vertex. Bytes
		/// from 24 on are left unchanged.
		/// </summary>
		private static void SwapStartEnd(byte[] buffer)
		{
			for (int i = 0; i < 12; i++)
			{
				var tem = buffer[i];
				buffer[i] = buffer[12 + i];
				buffer[12 + i] = tem;
			}
		}

		/// <summary>
		/// The curve material comes from the surface material's Wire, or from a direct curve
		/// material, or else from the scene viewer's default for its view mode. With none, there is
		/// no dash and the wire is not thick. A thickness equal to thicknessLevel counts as thin,
		/// because the test is strictly greater.
		/// </summary>
		public static bool IsThickWire<V>(ISceneNodeView<V> view, IMaterial<V> material, out bool containsDash, double thicknessLevel) where V : struct, IVector<V, double>
		{
			CurveMaterial<V> curveMaterial;
			if (material is SurfaceMaterial<V>)
			{
				curveMaterial = (material as SurfaceMaterial<V>).Wire;
			}
			else
			{
				curveMaterial = material as CurveMaterial<V>;
			}

			if (curveMaterial == null)
			{
				curveMaterial = Scene.Helper.DefaultCurveMaterial<V>(view.SceneViewer.SceneViewMode);
			}

			if (curveMaterial == null)
			{
				containsDash = false;
				return false;
			}
			else
			{
				containsDash = curveMaterial.Style != null && !curveMaterial.Style.IsSolid();
				return curveMaterial.Thickness > thicknessLevel;
			}
		}

		#region Controls

		private static void OnIsUsedInReportProperty(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			var control = d as SharpDXControlBase;
			if (control != null)
			{
				control.RenderingDone += OnRenderingDone;
			}
		}

		/// <summary>
		/// Saves the control's rendered image to a fresh random temp file. If the stream stays
		/// empty, the handler remains subscribed, so the next RenderingDone tries again. On success
		/// it unsubscribes, so the image is captured once, and the file is loaded as a bitmap into
		/// control.Image.
		/// </summary>
		private static void OnRenderingDone(object sender, EventArgs e)
		{
			var control = sender as Direct3D9.SharpDXControl;
			var tempPath = Path.GetTempPath();
			var filePath = Path.Combine(tempPath, Path.GetRandomFileName());
			while (File.Exists(filePath))
			{
				filePath = Path.Combine(tempPath, Path.GetRandomFileName());
			}

			using (FileStream fs = new FileStream(filePath, FileMode.Create))
			{
				control.GetImage(fs);

				if (fs.Length > 0)
				{
					control.RenderingDone -= OnRenderingDone;
				}
				else
				{
					return;
				}
			}

			var image = new BitmapImage();
			image.BeginInit();
			image.CacheOption = BitmapCacheOption.None;
			image.UriSource = new Uri(filePath);
			image.EndInit();
			image.Freeze(); // Needed for WPF UI thread
			control.Image.Source = image;
			control.Image.Stretch = Stretch.Uniform;
			control.Image.StretchDirection = StretchDirection.Both;
			RenderOptions.SetBitmapScalingMode(control, BitmapScalingMode.HighQuality);
		}

		public static void SetIsUsedInReport(this DependencyObject d, bool value)
		{
			d.SetValue(IsUsedInReportProperty, value);
		}

		public static bool GetIsUsedInReport(this DependencyObject d)
		{
			return (bool)d.GetValue(IsUsedInReportProperty);
		}

		private static bool?_isDirect3D11Supported;

		public static bool IsDirect3D11Supported()
		{
			if (_isDirect3D11Supported == null)
			{
				try
				{
					_isDirect3D11Supported = false;
				}
				catch
				{
					_isDirect3D11Supported = false;
				}
			}
			return _isDirect3D11Supported.Value;
		}

		private static bool? _isDirect3D9Supported;

		/// <summary>
		/// The result is cached after the first call, and any exception from the device check is
		/// stored as unsupported.
		/// </summary>
		public static bool IsDirect3D9Supported()
		{
			if (_isDirect3D9Supported == null)
			{
				try
				{
					_isDirect3D9Supported = Direct3D9.DeviceContainer.IsSupported();
				}
				catch
				{
					_isDirect3D9Supported = false;
				}
			}
			return _isDirect3D9Supported.Value;
		}
		#endregion

		#region Dash

		/// <summary>
		/// The textureWidth and ratio should come from GetTextureWidth. Each dash fills round(dash
		/// * ratio) texels of four bytes, in the order A, R, G, B, alternating between the drawn
		/// and gap colors. For example, dashes {2, 4} with ratio 5 give 10 white texels, then 20
		/// zero texels, in a 120-byte buffer.
		/// </summary>
		public static byte[] CreateDashBuffer(CurveDashStyle curveStyle, int textureWidth, double ratio)
		{
			byte[] buffer = new byte[textureWidth * 4];
			int offset = 0;
			for (int i = 0; i < curveStyle.Dashes.Length; i++)
			{
				int dashLength = Convert.ToInt32(curveStyle.Dashes[i] * ratio);
				var color = _dashColors[i % 2];
				for (int j = 0; j < dashLength; j++)
				{
					buffer[offset++] = color.A;
					buffer[offset++] = color.R;
					buffer[offset++] = color.G;
					buffer[offset++] = color.B;
				}
			}

			return buffer;
		}

		/// <summary>
		/// The ratio is 10 divided by the smallest non-zero absolute dash length, so the shortest
		/// dash covers 10 texels. For example, dashes {2, 4} give ratio 5 and width 10 + 20 = 30. A
		/// null style, no dashes, all-zero dashes, or a scaled dash above int.MaxValue give 0.
		/// Negative dashes count by their absolute value.
		/// </summary>
		public static int GetTextureWidth(CurveDashStyle curveStyle, out double ratio)
		{
			ratio = 0;
			if (curveStyle == null || curveStyle.Dashes.IsNullOrEmpty())
			{
				return 0;
			}

			int textureWidth = 0;
			const double weberRatio = 10;

			double minValue = 0;
			foreach (var dashLength in curveStyle.Dashes)
			{
				var value = System.Math.Abs(dashLength);
				if (value != 0)
				{
					if (value < minValue || minValue == 0)
					{
						minValue = value;
					}
				}
			}

			if (minValue == 0)
			{
				return 0;
			}

			ratio = weberRatio / minValue;
			foreach (var dashLength in curveStyle.Dashes)
			{
				var temp = dashLength * ratio;
				if (temp > int.MaxValue)
				{
					return 0;
				}

				if (temp > 0)
					textureWidth += Convert.ToInt32(temp);
				else if (temp < 0)
					textureWidth += Convert.ToInt32(-temp);
			}

			return textureWidth;
		}

		/// <summary>
		/// Takes the X component of the view-transformed unit x vector, then divides it by the
		/// camera width per host width in meters. For example, a view that scales x by 2 with a
		/// camera ratio of 0.5 gives 4.
		/// </summary>
		public static float CommputeDashLengthRatio(ITransformation<Vector2, double> view, double cameraWidth, double hostWidth)
		{
			var e1 = view.TransformVector(Vector2.E1);
			var cameraRatio = cameraWidth / (hostWidth * Common.Helper.WPFPointToMeter);

			return (float)(e1.X1 / cameraRatio);
		}
		#endregion

		#region Tesselation
		/// <summary>
		/// Counts every segment of every polyline in a dictionary, then replaces all children with
		/// one two-point polyline per distinct segment. Segments equal under IndexLine equality
		/// collapse into one, and the counts are not kept.
		/// </summary>
		public static void MergeLines(PolylineMesh input)
		{
			Dictionary<IndexLine, int> dictionary = new Dictionary<IndexLine, int>();
			foreach (var polyline in input.ChildrenIndexes)
			{
				foreach (var line in polyline.Segments)
				{
					if (dictionary.ContainsKey(line))
					{
						dictionary[line]++;
					}
					else
					{
						dictionary[line] = 1;
					}
				}
			}

			input.ChildrenIndexes.Clear();

			foreach (var kvp in dictionary)
			{
				var polyline = new IndexPolyline(kvp.Key.Index1, kvp.Key.Index2);
				input.ChildrenIndexes.Add(polyline);
			}
		}

		/// <summary>
		/// Sum of point counts over all polylines, which is the number of vertices
		/// UpdateSimpleWireGeometryPoints3DStripe writes.
		/// </summary>
		public static int GetStripeVerticesCount(PolylineMesh polymesh)
		{
			int count = 0;
			for (int i = 0; i < polymesh.ChildrenIndexes.Count; i++)
			{
				count += polymesh.ChildrenIndexes[i].Count;
			}
			return count;
		}

		/// <summary>
		/// Sum of (points - 1) over the polylines, which is the number of segments. The thin 3D
		/// dash writer emits two vertices per segment, and the thick writers four.
		/// </summary>
		public static int GetSegmentVerticesCount(PolylineMesh polymesh)
		{
			int count = 0;
			for (int i = 0; i < polymesh.ChildrenIndexes.Count; i++)
			{
				count += polymesh.ChildrenIndexes[i].Count - 1;
			}
			return count;
		}

		public static int GetSegmentVerticesCount(D2.PolylineMesh polymesh)
		{
			int count = 0;
			for (int i = 0; i < polymesh.ChildrenIndexes.Count; i++)
			{
				count += polymesh.ChildrenIndexes[i].Count - 1;
			}
			return count;
		}
		#endregion
		#endregion
	}
}
