/*
 * Turns surface geometry into GPU triangle lists. DoCreate tessellates the geometry into a
 * TriangleMesh and applies its transformation. DoUpdate then passes that mesh to UpdateMesh, which
 * rebuilds the vertex and index buffers from the point and triangle counts. UpdateMesh fills
 * vertices through UpdatePoints and indices through Helper.FillIndices. ColoredGeometryViewer
 * keeps the same pipeline with a position-and-color layout and accepts only meshes that carry a
 * "Colors" children channel.
 */
using System;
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
using LorsaRa.Modelling.Svg;

namespace LorsaRa.Modelling.Sharpdx.Scene.D3.Viewers
{
	public class FilledGeometryViewer : Scene.Viewers.FilledGeometryViewer<LorsaRa.Math.LinearAlgebra.Vector3>
	{
		/// <summary>
		/// The default layout holds positions only.
		/// </summary>
		static readonly C.VertexDeclaration _vertexDeclaration = new C.VertexDeclaration(
			Helper.PositionsElement);

		public FilledGeometryViewer() : base(_vertexDeclaration) { }
		/// <summary>
		/// Lets subclasses pass a wider layout. UpdateMesh reads the stride from the mesh's own
		/// declaration, so the buffers follow whichever layout was chosen.
		/// </summary>
		public FilledGeometryViewer(C.VertexDeclaration vertexDeclaration) : base(vertexDeclaration) { }

		protected override bool DoUpdate(
			LorsaRa.Math.LinearAlgebra.Geometry.IMesh<LorsaRa.Math.LinearAlgebra.Vector3> mesh, 
			M sharpdxMesh
		)
		{
			// Expects the mesh built by DoCreate, which is a TriangleMesh.
			return this.UpdateMesh(mesh as LorsaRa.Math.LinearAlgebra.Geometry.D3.TriangleMesh, sharpdxMesh);
		}
		protected override LorsaRa.Math.LinearAlgebra.Geometry.IMesh<LorsaRa.Math.LinearAlgebra.Vector3> DoCreate(
			LorsaRa.Math.LinearAlgebra.Geometry.IGeometry<LorsaRa.Math.LinearAlgebra.Vector3> geometry, 
			LorsaRa.Math.LinearAlgebra.Geometry.IMeshParameters<LorsaRa.Math.LinearAlgebra.Vector3> meshParameters
		)
		{
			// Both the geometry and the parameters are cast to their surface-meshing forms before
			// tessellation.
			var meshable = geometry as LorsaRa.Math.LinearAlgebra.Geometry.IMeshable<
				LorsaRa.Math.LinearAlgebra.Geometry.ISurfaceMeshParameters<LorsaRa.Math.LinearAlgebra.Vector3>, 
				LorsaRa.Math.LinearAlgebra.Vector3>;

			var triangles = LorsaRa.Math.LinearAlgebra.Geometry.D3.Helper.ToTriangles(meshable,meshParameters as LorsaRa.Math.LinearAlgebra.Geometry.ISurfaceMeshParameters<LorsaRa.Math.LinearAlgebra.Vector3>);
			// Runs before the mesh is returned, so UpdateMesh later reads the points after this
			// step.
			triangles.ApplyTransformation();
			return triangles;
		}
		bool UpdateMesh(LorsaRa.Math.LinearAlgebra.Geometry.D3.TriangleMesh triangleMesh, M mesh)
		{
			// Each entry in ChildrenIndexes is one triangle. For example, 4 points and 2 triangles
			// give 6 indices and 2 primitives.
			int numberVertices = triangleMesh.Points.Count;
			int numberIndices = triangleMesh.ChildrenIndexes.Count * 3;

			// With no points or no triangles, the old buffers are released and false is returned,
			// so stale geometry is not drawn.
			if (numberVertices == 0 || numberIndices == 0)
			{
				mesh.ClearBuffers();
				return false;
			}

			int numberPrimitives =triangleMesh.ChildrenIndexes.Count;
			var primitiveType = PrimitiveType.TriangleList;


			//若新几何对象中的顶点声明与旧几何对象的对应缓存中的顶点声明一致
			//则此处的顶点声明可以省略
			var stride = mesh.VertexDeclaration.Stride;
			// Built from the mesh's declaration, so a ColoredGeometryViewer mesh gets its
			// position-and-color layout and stride.
			var vertexDeclaration = Helper.ToSharpDXVertexDeclaration(mesh.VertexDeclaration, mesh.SceneViewer.SharpDXControl.Device);

			//创建几何顶点缓存
			mesh.ClearBuffers();
			// The vertex buffer is sized from the vertex count and stride, and the index buffer
			// from the index count.
			var vertexBuffer = Helper.CreateVertexBuffer(mesh.SceneViewer.SharpDXControl,numberVertices, stride);
			var indexBuffer = Helper.CreateIndexBuffer(mesh.SceneViewer.SharpDXControl,numberIndices);

			// The storage records the counts and the TriangleList type used when the mesh is
			// drawn.
			mesh.VerticesStorage = new VerticesStorage(vertexBuffer, indexBuffer, stride, numberVertices, numberPrimitives, primitiveType, vertexDeclaration);


			// If filling the points fails, false is returned before any indices are written.
			if (UpdatePoints(triangleMesh, mesh) == false) return false;

			//fill indices
			Helper.FillIndices(triangleMesh.Indices, numberIndices, mesh.VerticesStorage.IndexBuffer);
			return true;
		}
	}

	public class ColoredGeometryViewer : FilledGeometryViewer
	{
		/// <summary>
		/// "new" hides the base field. This layout reaches the base only through the constructor's
		/// base(_vertexDeclaration) call.
		/// </summary>
		static new readonly C.VertexDeclaration _vertexDeclaration = new C.VertexDeclaration(
			Helper.PositionsElement,
			Helper.ColorsElement);

		public ColoredGeometryViewer()
			: base(_vertexDeclaration)
		{

		}

		/// <summary>
		/// Accepts only what the base accepts and is also an IMesh with a "Colors" children
		/// channel. Any other geometry returns false.
		/// </summary>
		protected override bool IsCompatible(LorsaRa.Math.LinearAlgebra.Geometry.IGeometry<LorsaRa.Math.LinearAlgebra.Vector3> geometry,
			A.IMaterial<LorsaRa.Math.LinearAlgebra.Vector3> material)
		{
			if (!base.IsCompatible(geometry, material)) return false;

			if (geometry is LorsaRa.Math.LinearAlgebra.Geometry.IMesh<LorsaRa.Math.LinearAlgebra.Vector3>)
			{
				var mesh = geometry as LorsaRa.Math.LinearAlgebra.Geometry.IMesh<LorsaRa.Math.LinearAlgebra.Vector3>;
				if (mesh.ChildrenChannel("Colors") != null) return true;
			}

			return false;
		}
	}
}
