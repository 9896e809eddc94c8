/*
 * Fills text shapes that are not drawn as outlines, using a three-pass stencil method.
 * CreateTextFillGeometry turns the text into 2D triangles that are placed by anchor and alignment
 * and then scaled. GetGeometryData packs those triangles into vertex and index bytes. In pass 0,
 * triangles that survive clockwise culling increment the stencil without writing color or depth.
 * In pass 1, triangles that survive counterclockwise culling decrement it. In pass 2, color and
 * depth are written wherever the stencil is above zero. UnsetData restores the cull mode and depth
 * function saved during the passes.
 */
using LorsaRa.Common;
using LorsaRa.Common.Collections;
using LorsaRa.Math;
using LorsaRa.Math.Geometry;
using LorsaRa.Math.LinearAlgebra;
using LorsaRa.Math.LinearAlgebra.Geometry;
using LorsaRa.Modelling.Materials;
using LorsaRa.Modelling.Scene.Materials;
using LorsaRa.Modelling.Scene.Viewers;
using LorsaRa.Modelling.Sharpdx.Direct3D9.Views;
using LorsaRa.Modelling.Scene.Views;
using LorsaRa.Modelling.WPF;
using SharpDX;
using SharpDX.Direct3D9;
using SharpDX.Mathematics.Interop;
using System;
using System.Buffers;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Media;
using Vector2 = LorsaRa.Math.LinearAlgebra.Vector2;
using VertexDeclaration = LorsaRa.Modelling.Scene.Viewers.VertexDeclaration;

namespace LorsaRa.Modelling.Sharpdx.Direct3D9.Viewers
{
	public class TextMeshFilledGeometryViewer<V> : FilledGeometryViewer<V> where V : struct, IVector<V, double>
	{
		public TextMeshFilledGeometryViewer(string effectPath, int sortOrder, bool useWithTransparency)
			: this(
				  effectPath,
				  sortOrder,
				  useWithTransparency,
				  _vertexDeclaration)
		{
		}
		public TextMeshFilledGeometryViewer(
			string effectPath,
			int sortOrder,
			bool useWithTransparency,
			VertexDeclaration vertexDecalaration) : base(effectPath, sortOrder, useWithTransparency, vertexDecalaration)
		{
			// Three passes match the three cases handled in SetTextRenderingData.
			PassCount = 3;

			_pointsBuffer = new List<Vector2>();
			_indicesBuffer = new List<Indices>();
		}

		#region Methods

		#region Public Methods

		public override bool IsCompatible(ISceneNodeView<V> sceneNodeView)
		{
			// Text nodes that ask for an outline mesh are rejected, so this viewer only fills
			// text.
			return sceneNodeView is TextMeshNodeView<V> nodeView && !nodeView.CreateOutlineMesh;
		}

		public override void SetData(Device device, Effect effect, SceneViewer<V> sceneViewer, int pass)
		{
			// The stencil and cull states are set before the base SetData runs for the same pass.
			SetTextRenderingData(device, pass);
			base.SetData(device, effect, sceneViewer, pass);
		}

		public override void UnsetData(Device device, Effect effect, SceneViewer<V> sceneViewer)
		{
			// The saved _zFunc and _cull values come from passes 2 and 0, so this restore depends
			// on those passes having run. Depth writes and color writes were already turned back
			// on in pass 2.
			device.SetRenderState(RenderState.StencilEnable, false);
			device.SetRenderState(RenderState.ZFunc, _zFunc);
			device.SetRenderState(RenderState.CullMode, _cull);

			base.UnsetData(device, effect, sceneViewer);
		}
		public override void UpdateParametersBlock(Mesh<V> mesh, Effect effect)
		{
			// Non-text materials leave the parameter block unchanged, so no world transform or
			// color is set for them.
			if (mesh.Material is not TextMaterial<V> material)
			{
				return;
			}

			effect.SetValue(Helper.WorldHandle, GetTransformation(mesh));
			effect.SetValue(Helper.ColorHandle, material.Color.ToSharpDXColor());
		}
		public static void CreateTextFillGeometry
		(
			TextMeshData inputData,
			List<Vector2> pointsBuffer,
			List<Indices> indicesBuffer,
			out Vector2[]? points,
			out IndexTriangle[]? triangles
		)
		{
			// When the text cannot be turned into a geometry, both outputs are null and the
			// buffers stay as they were.
			var geometry = WPF.Helper.CreateText(inputData.FontFamily, inputData.Value, inputData.FontSize, inputData.FontWeight, inputData.FontStyle, inputData.TextAlignment, out var scaleFactor, inputData.BoxSize.Width, inputData.BoxSize.Height);
			if (geometry is null)
			{
				points = default;
				triangles = default;
				return;
			}

			// The outline is flattened into the caller's buffers within the interpolation
			// tolerance, so callers should clear the buffers first.
			geometry.ConvertGeometry(pointsBuffer, indicesBuffer, inputData.InterpolationTolerance);

			// The offset comes from half the content box size, chosen by anchor and alignment, and
			// then multiplied by the same scale factor as the text.
			var translationDirection = inputData.SizeWithContentBox / 2.0;

			var translation = LorsaRa.Modelling.Materials.Helper.GetTextGeometryOffset(inputData.Anchor, inputData.TextAlignment.Convert(), translationDirection);
			translation *= scaleFactor;

			pointsBuffer.CreateTriangleMesh(indicesBuffer, out points, out triangles);

			var transformation = MatrixD2.Translation(translation);
			// The transform translates and then scales about the translation point. When the
			// translation is zero and the scale factor is 1 it is the identity, so the points are
			// left unchanged.
			transformation.Scale(new(scaleFactor), translation);

			if (points != null && triangles != null)
			{
				if(!translation.IsZero || scaleFactor != 1)
					transformation.TransformPoints(points);
			}
		}
		#endregion

		#region Protected Methods

		protected void SetTextRenderingData(Device device, int pass)
		{
			switch (pass)
			{
				case 0:
					{
						// Saves the incoming cull mode for UnsetData before overriding it for the
						// counting passes.
						_cull = device.GetRenderState<Cull>(RenderState.CullMode);
						device.SetRenderState(RenderState.CullMode, Cull.Clockwise);

						device.SetRenderState(RenderState.ZWriteEnable, false);

						device.SetRenderState(RenderState.ColorWriteEnable, ColorWriteEnable.None);

						device.SetRenderState(RenderState.StencilEnable, true);
						device.SetRenderState(RenderState.StencilWriteMask, 0x000000FF);
						device.SetRenderState(RenderState.StencilFunc, Compare.Always);

						// Saturating increment and decrement keep the stencil value between 0 and
						// 255, so pass 1 cannot wrap a pixel below zero.
						device.SetRenderState(RenderState.StencilPass, StencilOperation.IncrementSaturate);
						device.SetRenderState(RenderState.StencilFail, StencilOperation.Keep);
						device.SetRenderState(RenderState.StencilZFail, StencilOperation.Keep);
						break;
					}
				case 1:
					{
						device.SetRenderState(RenderState.CullMode, Cull.Counterclockwise);

						device.SetRenderState(RenderState.StencilPass, StencilOperation.DecrementSaturate);
						break;
					}
				case 2:
					{
						device.SetRenderState(RenderState.CullMode, Cull.None);

						device.SetRenderState(RenderState.ZWriteEnable, true);

						// Saves the depth function for UnsetData. Compare.Always in this pass lets
						// the fill draw regardless of depth.
						_zFunc = device.GetRenderState<Compare>(RenderState.ZFunc);
						device.SetRenderState(RenderState.ZFunc, Compare.Always);

						device.SetRenderState(RenderState.ColorWriteEnable, ColorWriteEnable.All);

						device.SetRenderState(RenderState.StencilRef, 0);
						device.SetRenderState(RenderState.StencilMask, 0xFF);
						device.SetRenderState(RenderState.StencilWriteMask, 0);
						// With reference 0 and the Less comparison, a pixel is drawn only when 0
						// is less than its stencil value, that is, where the counts left it above
						// zero.
						device.SetRenderState(RenderState.StencilFunc, Compare.Less);
						break;
					}
			}
		}
		#endregion

		protected override void GetGeometryAndMaterial(ISceneNodeView<V> view, out IGeometry? geometry, out IMaterial<V>? material, out IMeshParameters<V>? meshParameters)
		{
			// The cast assumes IsCompatible already accepted the view as a TextMeshNodeView<V>.
			var textMeshView = (TextMeshNodeView<V>)view;

			material = textMeshView.ActualMaterial;
			meshParameters = default;

			var data = textMeshView.CreateTextMeshData();
			// The geometry is null when the node produces no text mesh data; otherwise the data is
			// wrapped so it can pass through the base class.
			geometry = data == null ? default : new Geometry(data);
		}
		protected override void GetGeometryData
		(
			IGeometry? geometry,
			IMaterial<V>? material,
			IMeshParameters<V> meshParameters,
			ISceneViewer<V> sceneViewer,
			out byte[]? vertices,
			out int usedVerticesLength,
			out byte[]? indices,
			out int usedIndicesLength,
			out int singleIndexSize,
			out PrimitiveType primitiveType
		)
		{
			// Expects the geometry made by GetGeometryAndMaterial. A null Data, or text that
			// produces no triangles, falls through to the empty outputs below.
			var textMeshData = (geometry as Geometry)!.Data;

			if (textMeshData != null)
			{
				// The shared buffers are cleared before each call because CreateTextFillGeometry
				// adds to them.
				_pointsBuffer.Clear();
				_indicesBuffer.Clear();

				CreateTextFillGeometry(textMeshData, _pointsBuffer, _indicesBuffer, out var points, out var triangles);
				if(points != null && triangles != null)
				{
					usedVerticesLength = points.Length * VertexDeclaration.Stride;

					// The rented array may be longer than usedVerticesLength, which is the count
					// that should be used.
					vertices = ArrayPool<byte>.Shared.Rent(usedVerticesLength);

					var currentPosition = 0;
					for (int i = 0; i < points.Length; i++)
					{
						ref var point = ref points[i];

						// Each point takes 12 bytes: X and Y as floats, then four zero bytes. For
						// example, a point (2, 3) gives floats 2 and 3 followed by the zeros.
						FastBitConverter.GetBytes((float)point.X1, vertices, currentPosition);
						FastBitConverter.GetBytes((float)point.X2, vertices, currentPosition + 4);

						for (int j = 0; j < 4; j++)
						{
							vertices[currentPosition + 8 + j] = 0;
						}

						currentPosition += 12;
					}

					// The helper fills the index bytes and returns the size of one index.
					Sharpdx.Helper.FillIndices(triangles, out indices, out usedIndicesLength, out singleIndexSize);
					primitiveType = PrimitiveType.TriangleList;
					return;
				}
			}

			vertices = null;
			usedVerticesLength = 0;
			indices = null;
			usedIndicesLength = 0;
			singleIndexSize = 0;
			primitiveType = PrimitiveType.TriangleList;
		}
		#endregion

		#region Constants and Fields

		static readonly VertexDeclaration _vertexDeclaration = new VertexDeclaration
		(
			Sharpdx.Helper.PositionsElement2D
		);

		private Compare _zFunc;
		private Cull _cull;
		private List<Vector2> _pointsBuffer;
		private List<Indices> _indicesBuffer;
		#endregion

		#region Nested types

		/// <summary>
		/// Wraps text mesh data so it can act as an IGeometry. Equality uses Data and the hash uses
		/// the text value; every other member throws NotSupportedException.
		/// </summary>
		internal class Geometry : IGeometry
		{
			public Geometry(TextMeshData data)
			{
				Data = data;
			}

			public TextMeshData Data { get; }

			public int Dimension => throw new NotSupportedException();

			public string Name => throw new NotSupportedException();

			public override bool Equals(object? obj) => obj is Geometry other && Data.Equals(other.Data);
			public override int GetHashCode() => Data.Value.GetHashCode();
			public bool Equals(IGeometry? other, Tolerances tolerances) => throw new NotSupportedException();
			public bool Equals(IGeometry? other) => other is Geometry geometry && Data.Equals(geometry.Data);
			public void FillGeometryHashCode(GeometryValueHash hash) => throw new NotSupportedException();
			public void InvalidateCachedValues() => throw new NotSupportedException();
			public object Clone() => throw new NotSupportedException();
		}

		#endregion
	}
}
