/*
 * Draws text labels as point sprites, with one point-list vertex per text item and no index
 * buffer. Subclasses supply the items through CreateTextItems. Create builds a TextsMesh and fills
 * a new vertex buffer, and Update refreshes the items and rebuilds the buffer. Each vertex stores
 * a position, a pixel size, a size ratio, an anchor, a texture offset and a texture part. The
 * pixel size is the item's PointSize times MeterToPixelRatio. Both methods throw when a size
 * exceeds the device's MaxPointSize.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows;
using SharpDX;
using SharpDX.Direct3D9;

using D3 = LorsaRa.Math.LinearAlgebra.Geometry.D3;
using C = LorsaRa.Modelling.Scene.Viewers;
using E = LorsaRa.Modelling.Sharpdx.Views.Effect<LorsaRa.Math.LinearAlgebra.Vector3>;
using A = LorsaRa.Modelling.Scene.Materials;
using S = LorsaRa.Modelling.Materials;
using B = LorsaRa.Modelling.Materials.Brush;
using G = LorsaRa.Modelling.Scene.Views.ISceneNodeView<LorsaRa.Math.LinearAlgebra.Vector3>;
using M = LorsaRa.Modelling.Sharpdx.Views.Mesh<LorsaRa.Math.LinearAlgebra.Vector3>;
using T = LorsaRa.Modelling.Sharpdx.Views.Texture<LorsaRa.Math.LinearAlgebra.Vector3>;
using SV = LorsaRa.Modelling.Sharpdx.Scene.Viewers.SceneViewer<LorsaRa.Math.LinearAlgebra.Vector3>;
using GS = LorsaRa.Modelling.Scene.GeometrySource<LorsaRa.Math.LinearAlgebra.Vector3>;
using ChannelBind = LorsaRa.Math.LinearAlgebra.Geometry.Channels.ChannelBind;
using System.Collections;
using LorsaRa.Modelling.Sharpdx.Views;

namespace LorsaRa.Modelling.Sharpdx.Scene.Viewers
{
	public abstract class TextSpriteViewerBase<V> : GeometryViewer<V>
		where V : struct, LorsaRa.Math.LinearAlgebra.IVector<V, double>
	{
		/// <summary>
		/// A null or empty list means nothing to draw: Create then returns null and Update returns
		/// false.
		/// </summary>
		protected abstract IList<TextsMesh<V>.TextItem> CreateTextItems(Modelling.Scene.Views.ISceneNodeView<V> view);

		/// <summary>
		/// The layout is a position, a float point size and four Vector2 texture coordinates.
		/// Create and Update write each vertex field by field in exactly this order and with these
		/// types, so both writers must change with this list.
		/// </summary>
		public TextSpriteViewerBase()
			: base(new C.VertexDeclaration(
			   Helper.PositionsElement,
			   new C.VertexElement<float, float>("PointSizes", C.ElementUsage.PointSize, ChannelBind.Vertices, Helper.GetBytes),
			   new C.VertexElement<LorsaRa.Math.LinearAlgebra.Vector2, SharpDX.Vector2>("SizeRatios", C.ElementUsage.TextureCoordinate, ChannelBind.Vertices, Helper.GetBytes),
			   new C.VertexElement<LorsaRa.Math.LinearAlgebra.Vector2, SharpDX.Vector2>("Anchors", C.ElementUsage.TextureCoordinate, ChannelBind.Vertices, Helper.GetBytes),
			   new C.VertexElement<LorsaRa.Math.LinearAlgebra.Vector2, SharpDX.Vector2>("Offsets", C.ElementUsage.TextureCoordinate, ChannelBind.Vertices, Helper.GetBytes),
			   new C.VertexElement<LorsaRa.Math.LinearAlgebra.Vector2, SharpDX.Vector2>("Sizes", C.ElementUsage.TextureCoordinate, ChannelBind.Vertices, Helper.GetBytes)
			   ))
		{

		}

		public override Mesh<V> Create(Modelling.Scene.Views.ISceneNodeView<V> view)
		{
			var textItems = CreateTextItems(view);
			// No items means no mesh and no GPU buffers.
			if (LorsaRa.Common.Collections.Helper.IsNullOrEmpty(textItems)) return null;

			var textsMesh = new TextsMesh<V>(textItems, view, this, view.SceneViewer, this.VertexDeclaration);

			var device = (textsMesh.SceneViewer.SceneViewerHost as SharpDXControl).Device;
			// A point list needs one vertex and one primitive per item. For example, 3 labels give
			// 3 vertices and 3 points.
			var numberVertices = textItems.Count;
			var numberPrimitives = textItems.Count;
			//
			//若新几何对象中的顶点声明与旧几何对象的对应缓存中的顶点声明一致
			//则此处的顶点声明可以省略
			//
			var stride = textsMesh.VertexDeclaration.Stride;
			var vertexDeclaration = Helper.ToSharpDXVertexDeclaration(textsMesh.VertexDeclaration, device);
			textsMesh.ClearBuffers();
			var vertexBuffer = Helper.CreateVertexBuffer(textsMesh.SceneViewer.SharpDXControl, numberVertices, stride);
			// The index buffer is null because points are drawn straight from the vertex buffer.
			textsMesh.VerticesStorage = new VerticesStorage(vertexBuffer, null, stride, numberVertices, numberPrimitives, PrimitiveType.PointList, vertexDeclaration);

			var maxSize = device.Capabilities.MaxPointSize;
			// In Direct3D 9, an offset and size of 0 lock the whole buffer, and each Write moves
			// the stream forward.
			var textVertices = textsMesh.VerticesStorage.VertexBuffer.Lock(0, 0, LockFlags.None);
			float size;
			foreach (var textItem in textItems)
			{
				// For example, PointSize 0.02 with MeterToPixelRatio 1000 gives 20 pixels. With a
				// MaxPointSize of 64, a PointSize of 0.1 gives 100 and throws.
				size = Convert.ToSingle(textItem.PointSize * textsMesh.SceneViewer.MeterToPixelRatio);
				if (size > maxSize) throw new System.Exception("Can't create large enough point sprite");


				//填入顶点数据
				textVertices.Write(Helper.ToSharpDXVector3(textItem.Position));
				// Field order matches the constructor's declaration.
				textVertices.Write(size);
				textVertices.Write(Helper.ToSharpDXVector(textItem.SizeRatio));
				textVertices.Write(Helper.ToSharpDXVector(textItem.Anchor));
				textVertices.Write(Helper.ToSharpDXVector(textItem.TextureOffset));
				textVertices.Write(Helper.ToSharpDXVector(textItem.TexturePart));
			}
			// The buffer is unlocked before it can be used for drawing.
			textsMesh.VerticesStorage.VertexBuffer.Unlock();

			return textsMesh;
		}

		public override bool Update(Mesh<V> mesh, Modelling.Scene.Views.ISceneNodeView<V> view)
		{
			// Only a TextsMesh can be refreshed; any other mesh is left untouched and false is
			// returned.
			var textsMesh = mesh as TextsMesh<V>;
			if (textsMesh == null) return false;

			var textItems = CreateTextItems(view);
			if (LorsaRa.Common.Collections.Helper.IsNullOrEmpty(textItems)) return false;
			var maxPointSize = (mesh.SceneViewer.SceneViewerHost as SharpDXControl).Device.Capabilities.MaxPointSize;
			// Every size is checked before the mesh is changed, so an oversized item throws while
			// the mesh still holds its old items and buffers.
			foreach (var textItem in textItems)
			{
				if (Convert.ToSingle(textItem.PointSize * mesh.SceneViewer.MeterToPixelRatio) > maxPointSize) throw new System.Exception("Can't create large enough point sprite");
			}
			// The old buffers are released and replaced in full, even when the item count has not
			// changed.
			textsMesh.UpdateTextItems(textItems);

			var numberVertices = textItems.Count;
			var numberPrimitives =  textItems.Count;
			//
			//若新几何对象中的顶点声明与旧几何对象的对应缓存中的顶点声明一致
			//则此处的顶点声明可以省略
			//
			var stride = mesh.VertexDeclaration.Stride;
			var vertexDeclaration = Helper.ToSharpDXVertexDeclaration(mesh.VertexDeclaration, mesh.SceneViewer.SharpDXControl.Device);
			mesh.ClearBuffers();
			var vertexBuffer = Helper.CreateVertexBuffer(mesh.SceneViewer.SharpDXControl, numberVertices, stride);
			mesh.VerticesStorage = new VerticesStorage(vertexBuffer, null, stride, numberVertices, numberPrimitives, PrimitiveType.PointList, vertexDeclaration);

			var textVertices = mesh.VerticesStorage.VertexBuffer.Lock(0, 0, LockFlags.None);
			float size;
			foreach (var textItem in textItems)
			{
				// The size check is not repeated here, because the loop above already checked
				// every item.
				size = Convert.ToSingle(textItem.PointSize * mesh.SceneViewer.MeterToPixelRatio);

				//填入顶点数据
				textVertices.Write(Helper.ToSharpDXVector3(textItem.Position));
				textVertices.Write(size);
				textVertices.Write(Helper.ToSharpDXVector(textItem.SizeRatio));
				textVertices.Write(Helper.ToSharpDXVector(textItem.Anchor));
				textVertices.Write(Helper.ToSharpDXVector(textItem.TextureOffset));
				textVertices.Write(Helper.ToSharpDXVector(textItem.TexturePart));
			}
			mesh.VerticesStorage.VertexBuffer.Unlock();
			return true;
		}
	}
}
