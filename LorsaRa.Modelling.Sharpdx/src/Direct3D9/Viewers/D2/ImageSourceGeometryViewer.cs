/*
 * Draws 2D filled geometry textured from an image-source brush. Each vertex holds a 2D position
 * and texture coordinates. Triangles are packed into a pooled buffer as in the color viewer,
 * except that a stored triangle mesh is cloned first. For each pass, SetData sets the depth-test
 * state and the combined view-projection matrix. For each mesh, UpdateParametersBlock binds the
 * brush's texture, the world transform and the opacity. A texture is built once per image and
 * device container by encoding the image as PNG and loading it with Direct3D, then reused from the
 * container's cache.
 */
using System.Buffers;
using System.Drawing;
using System.IO;
using LorsaRa.Common;
using LorsaRa.Math.LinearAlgebra;
using LorsaRa.Math.LinearAlgebra.Geometry;
using LorsaRa.Math.LinearAlgebra.Geometry.D2;
using LorsaRa.Modelling.Materials;
using LorsaRa.Modelling.Scene.Materials;
using LorsaRa.Modelling.Scene.Viewers;
using LorsaRa.Modelling.Scene.Views;
using LorsaRa.Modelling.Sharpdx.Direct3D9.Views;
using SharpDX;
using SharpDX.Direct3D9;
using Brush = LorsaRa.Modelling.Materials.Brush;
using BitmapDecoder = System.Windows.Media.Imaging.BitmapDecoder;
using BitmapFrame = System.Windows.Media.Imaging.BitmapFrame;
using BitmapSource = System.Windows.Media.Imaging.BitmapSource;
using BmpBitmapEncoder = System.Windows.Media.Imaging.BmpBitmapEncoder;
using MemoryStream = System.IO.MemoryStream;
using PixelFormat = System.Windows.Media.PixelFormat;
using VertexDeclaration = LorsaRa.Modelling.Scene.Viewers.VertexDeclaration;
using Vector2 = LorsaRa.Math.LinearAlgebra.Vector2;

namespace LorsaRa.Modelling.Sharpdx.Direct3D9.Viewers.D2
{
    public class ImageSourceGeometryViewer : FilledGeometryViewer<Vector2>
    {
        public ImageSourceGeometryViewer(string effectPath, int sortOrder, bool useWithTransparency) : 
            base(effectPath, sortOrder, useWithTransparency, _vertexDeclaration)
        {
        }

        public ImageSourceGeometryViewer(string effectPath, int sortOrder, bool useWithTransparency, VertexDeclaration vertexDeclaration) :
            base(effectPath, sortOrder, useWithTransparency, vertexDeclaration)
        {
        }

        public override void UpdateParametersBlock(Views.Mesh<Vector2> mesh, Effect effect)
        {
            // If the material's brush is not an ImageSourceBrush, no effect parameters are set for
            // this mesh.
            if (!(Scene.Materials.Helper.Brush(mesh.Material) is ImageSourceBrush imageSourceBrush))
                return;
            // The device container holds both the Direct3D device and the texture cache, so each
            // texture belongs to the control that renders this scene.
            var deviceContainer = (mesh.SceneNodeView.SceneViewer as SceneViewer<Vector2>)
                .SharpDXControl.DeviceContainer;
            var texture = GetTexture(imageSourceBrush, deviceContainer);
            effect.SetTexture(Helper.TextureHandle, texture);
            effect.SetValue(Helper.WorldHandle, GetTransformation(mesh));
            effect.SetValue(Helper.OpacityHandle, (float)imageSourceBrush.Opacity);
        }

        private Texture GetTexture(ImageSourceBrush brush, DeviceContainer deviceContainer)
        {
            // A missing brush or image yields no texture, and nothing is added to the cache.
            if(brush?.ImageSource is null)
                return null;
            
            var imageData = brush.ImageSource;

            // The cache key is the ImageSource object itself. An image shared by several meshes is
            // therefore converted only once per device container.
            if (!deviceContainer.TextureCache.TryGetValue(imageData, 
                    out Texture texture))
            {
                byte[] bytes = null;
                // The image becomes a WPF image source and is encoded as PNG in memory, because
                // Texture.FromMemory loads encoded image-file bytes.
                var encoder = new System.Windows.Media.Imaging.PngBitmapEncoder();
                encoder.Frames.Add(BitmapFrame.Create(
                    LorsaRa.Common.WPF.Helper
                    .ToImageSource(imageData)));
                using (var ms = new System.IO.MemoryStream())
                {
                    encoder.Save(ms);
                    bytes = ms.ToArray();
                    
                }
                texture = Texture.FromMemory(
                    deviceContainer.Device,
                    bytes);
                // The texture is stored under the same key checked above, so later calls for this
                // image find it in the cache.
                deviceContainer.TextureCache[imageData] = texture;
            }
            return texture;
        }

        protected override bool IsCompatible(IGeometry<Vector2> geometry, IMaterial<Vector2> material)
        {
            // This is the same filter as the color viewer, but it accepts only ImageSourceBrush
            // fills.
            if (!((material as SurfaceMaterial<Vector2>)?.Fill is ImageSourceBrush))
                return false;
            return base.IsCompatible(geometry, material);
        }

        protected override string GetTechniqueName(SharpDXControl sharpDXControl)
        {
            return null;
        }

        public override void SetData(Device device, Effect effect, SceneViewer<Vector2> sceneViewer, int pass)
        {
            // Depth testing follows EnableDepthTest. View and projection are set as one combined
            // matrix, whereas the 3D wire viewer sets them separately.
            device.SetRenderState(RenderState.ZEnable, EnableDepthTest);
            effect.SetValue(Helper.ViewProjectionHandle,
                sceneViewer.SharpDXViewProjection);
        }

        /// <summary>
        /// Each vertex holds a 2D position followed by the texture coordinates used to sample the
        /// image.
        /// </summary>
        static readonly VertexDeclaration _vertexDeclaration = new VertexDeclaration([
            LorsaRa.Modelling.Sharpdx.Helper.PositionsElement2D,
            LorsaRa.Modelling.Sharpdx.Helper.TextureCoordinatesElement
        ]);

        protected override void GetGeometryData(IGeometry geometry, IMaterial<Vector2> material, IMeshParameters<Vector2> meshParameters, 
        Scene.Viewers.ISceneViewer<Vector2> sceneViewer,
            out byte[] vertices, out int usedVerticesLength, out byte[] indices, out int usedIndicesLength, out int singleIndexSize, out PrimitiveType primitiveType)
        {
            var triangles = ToTriangles(geometry, meshParameters);
            // As in the color viewer, only points times stride bytes of the rented array hold
            // vertex data.
            usedVerticesLength = triangles.Points.Count * VertexDeclaration.Stride;
            vertices = System.Buffers.ArrayPool<byte>.Shared.Rent(usedVerticesLength);

            LorsaRa.Modelling.Sharpdx.Helper.UpdatePointsMethod(triangles, VertexDeclaration, vertices);

            LorsaRa.Modelling.Sharpdx.Helper.FillIndices(triangles.ChildrenIndexes, out indices, out usedIndicesLength, out singleIndexSize);
            primitiveType = PrimitiveType.TriangleList;

        }

        protected static TriangleMesh ToTriangles(IGeometry geometry, IMeshParameters<Vector2> meshParameters)
        {
            TriangleMesh triangles;
            if (geometry is TriangleMesh)
            {
                // Unlike the color viewer, a stored mesh is cloned and the clone is what gets
                // packed.
                triangles = (geometry as TriangleMesh).Clone() as TriangleMesh;
            }
            else if (geometry is IMeshable<ISurfaceMeshParameters<Vector2>, Vector2>)
            {
                triangles = (geometry as IMeshable<ISurfaceMeshParameters<Vector2>, Vector2>)
                    .ToTriangles(meshParameters as ISurfaceMeshParameters<Vector2>);
            }
            else
            {
                return null;
            }

            return triangles;
        }
    }
}
