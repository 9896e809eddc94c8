/*
 * Draws nodes that use a point material as Direct3D 9 point sprites. IsCompatible accepts only
 * geometry node views of Mesh<V> whose actual material is a PointMaterial<V>. GetGeometryData
 * builds one vertex whose position stays zero and whose last two floats carry the material's size
 * and shape. UpdateParametersBlock puts the node's world transform and its color brush (with
 * opacity as alpha) into the effect, so the transform alone places the sprite. SetData adds the
 * scene viewer's combined view-projection matrix once per pass.
 */
using LorsaRa.Common;
using LorsaRa.Common.Collections;
using LorsaRa.Common.Events;
using LorsaRa.Math;
using LorsaRa.Math.LinearAlgebra;
using LorsaRa.Math.LinearAlgebra.Geometry;
using LorsaRa.Modelling.Materials;
using LorsaRa.Modelling.Scene.Materials;
using LorsaRa.Modelling.Scene.Viewers;
using LorsaRa.Modelling.Sharpdx.Direct3D9.Views;
using LorsaRa.Modelling.Scene.Views;
using SharpDX;
using SharpDX.Direct3D9;
using SharpDX.Mathematics.Interop;
using System;
using System.Buffers;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Media.Media3D;
using VertexDeclaration = LorsaRa.Modelling.Scene.Viewers.VertexDeclaration;
using Vector2 = LorsaRa.Math.LinearAlgebra.Vector2;
using PropertyChangedEventArgs = System.ComponentModel.PropertyChangedEventArgs;

namespace LorsaRa.Modelling.Sharpdx.Direct3D9.Viewers
{
	public class PointSpriteGeometryViewer<V> : GeometryViewer<V> where V : struct, IVector<V, double>
	{
		public PointSpriteGeometryViewer(string effectPath, int sortOrder, bool useWithTransparency) : base(_vertexDeclaration, effectPath, sortOrder, useWithTransparency) { }

		#region Methods

		#region Public Methods

		public override bool OnMaterialPropertyChanged(PropertyChangedEventArgs e)
		{
			// Size and Shape changes return true here without reaching the base class; every other
			// property is left to the base handler.
			switch (e.SinglePropertyName())
			{
				case nameof(PointMaterial<V>.Size):
				case nameof(PointMaterial<V>.Shape):
					return true;

				default:
					return base.OnMaterialPropertyChanged(e);
			}
		}
		public override bool IsCompatible(ISceneNodeView<V> sceneNodeView)
		{
			if (sceneNodeView is GeometryNodeView<Mesh<V>, V> view)
			{
				var geometry = view.Geometry;
				var material = view.ActualMaterial;

				return IsCompatible(geometry, material);
			}
			return false;
		}
		public override void UpdateParametersBlock(Mesh<V> mesh, Effect effect)
		{
			// Only a solid color brush can be turned into the effect color; any other brush leaves
			// the parameter block unchanged.
			if (LorsaRa.Modelling.Scene.Materials.Helper.Brush<V>(mesh.Material) is not ColorBrush colorBrush)
			{
				return;
			}

			var sharpdxColor = colorBrush.Color.ToSharpDXColor();
			// The brush opacity becomes the color's alpha channel.
			sharpdxColor.A = (float)Convert.ToDouble(colorBrush.Opacity);

			effect.SetValue(Helper.WorldHandle, GetTransformation(mesh));
			effect.SetValue(Helper.ColorHandle, sharpdxColor);
		}
		public override void SetData(Device device, Effect effect, SceneViewer<V> sceneViewer, int pass)
		{
			base.SetData(device, effect, sceneViewer, pass);

			effect.SetValue(Helper.ViewProjectionHandle, sceneViewer.SharpDXViewProjection);
		}
		#endregion

		#region Protected Methods

		protected override ICacheKey? CreateCacheKey(ISceneNodeView<V> view, IGeometry geometry, IMeshParameters<V>? meshParameters)
		{
			return default;
		}

		protected override string GetTechniqueName(SharpDXControl sharpDXControl)
		{
			// The technique is "Color", or "ColorDepth" when the control uses multiple render
			// targets.
			const string colorTechniqueName = "Color";
			const string depthTechniqueName = "Depth";

			var technique = colorTechniqueName;
			if (sharpDXControl.UseMultipleRenderTargets)
			{
				technique += depthTechniqueName;
			}

			return technique;
		}

		protected override bool IsCompatible(IGeometry<V> geometry, IMaterial<V> material)
		{
			return material is PointMaterial<V>;
		}
		protected override void GetGeometryAndMaterial(ISceneNodeView<V> view, out IGeometry? geometry, out IMaterial<V>? material, out IMeshParameters<V>? meshParameters)
		{
			if (view is GeometryNodeView<V> geometryView)
			{
				geometry = geometryView.Geometry;
				material = geometryView.ActualMaterial;
			}
			else
			{
				geometry = default;
				material = default;
			}

			meshParameters = default;
		}
		protected override void GetGeometryData
		(
			IGeometry? geometry,
			IMaterial<V> material,
			IMeshParameters<V> meshParameters,
			ISceneViewer<V> sceneViewer,
			out byte[]? vertices,
			out int usedVerticesLength,
			out byte[]? indices,
			out int usedIndicesLength,
			out int singleIndexSize,
			out SharpDX.Direct3D9.PrimitiveType primitiveType
		)
		{
			if (material is PointMaterial<V> pointMaterial)
			{
				// Five floats of four bytes each: offsets 0, 4 and 8 hold the zero position,
				// offset 12 holds the size and offset 16 holds the shape.
				usedVerticesLength = 4 * 5;

				// A rented array may be longer than requested and may hold old data, so the used
				// bytes are zeroed before size and shape are written.
				vertices = ArrayPool<byte>.Shared.Rent(usedVerticesLength);
				for (int i = 0; i < usedVerticesLength; i++)
				{
					vertices[i] = 0;
				}

				FastBitConverter.GetBytes(Convert.ToSingle(pointMaterial.Size), vertices, 3 * 4);
				FastBitConverter.GetBytes(Convert.ToSingle(pointMaterial.Shape), vertices, 4 * 4);
			}
			else
			{
				usedVerticesLength = 0;
				vertices = null;
			}

			// The sprite has no index buffer and is drawn as a single-vertex point list.
			singleIndexSize = 0;
			usedIndicesLength = 0;
			indices = null;

			primitiveType = SharpDX.Direct3D9.PrimitiveType.PointList;
		}
		#endregion
		#endregion

		#region Constants and Fields

		/// <summary>
		/// A position element followed by a two-float texture coordinate 0 named SizeAndShape; its
		/// writer lambda does nothing because GetGeometryData writes those bytes itself.
		/// </summary>
		static VertexDeclaration _vertexDeclaration = new VertexDeclaration
		(
			Sharpdx.Helper.PositionsElement,
			new VertexElement<Vector2, RawVector2>("SizeAndShape", ElementUsage.TextureCoordinate, 0, (value, buffer) => { })
		);
		#endregion

		#region Nested types

		/// <summary>
		/// Compares keys by their packed bytes: position X, Y and Z and the size as floats, then
		/// the shape as one byte, which makes 17 bytes.
		/// </summary>
		private class CacheKey : ICacheKey, IEquatable<ICacheKey>
		{
			private byte[] _bytes;

			public CacheKey(RawVector3 position, PointMaterial<V> material)
			{
				_bytes = new byte[4 * 4 + 1];

				FastBitConverter.GetBytes(position.X, _bytes, 0);
				FastBitConverter.GetBytes(position.Y, _bytes, 4);
				FastBitConverter.GetBytes(position.Z, _bytes, 8);
				FastBitConverter.GetBytes((float)material.Size, _bytes, 12);
				_bytes[16] = (byte)material.Shape;
			}
			public bool Equals(ICacheKey? other)
			{
				if (other is not CacheKey key)
				{
					return false;
				}
				// Both keys hold 17 bytes, so comparing them index by index covers the whole key.
				for (int i = 0; i < _bytes.Length; i++)
				{
					if (key._bytes[i] != _bytes[i])
					{
						return false;
					}
				}
				return true;
			}
			/// <summary>
			/// The hash adds five bytes taken from the position and size fields, so keys that
			/// differ only in other bytes share a hash and are told apart by Equals.
			/// </summary>
			public override int GetHashCode() => _bytes[14] + _bytes[13] + _bytes[0] + _bytes[4] + _bytes[8];
		}
		#endregion
	}
}
