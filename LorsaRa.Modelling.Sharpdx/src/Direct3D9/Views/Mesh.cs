/*
 * Holds the GPU data of one geometry view for the Direct3D 9 viewer: a shared VerticesStorage and
 * an effect parameter block recorded by the viewer. Dispose detaches the mesh from the viewer's
 * pending updates and renderable list before releasing the storage reference and the block.
 */
using LorsaRa.Common.Collections;
using LorsaRa.Math;
using LorsaRa.Math.LinearAlgebra;
using LorsaRa.Modelling.Scene.Materials;
using LorsaRa.Modelling.Scene.Views;
using LorsaRa.Modelling.Scene.Viewers;
using SharpDX.Direct3D9;


using LorsaRa.Modelling.Sharpdx.Direct3D9.Viewers;

namespace LorsaRa.Modelling.Sharpdx.Direct3D9.Views
{
    public class Mesh<V> : GeometryView<Mesh<V>, V>
        where V : struct, IVector<V, double>
    {
        private VerticesStorage _verticesStorage;

        public Mesh(IMaterial<V> material, ISceneNodeView<V> sceneNodeView, GeometryViewer<V> viewer, Scene.Viewers.VertexDeclaration vertexDeclaration)
            : base(material, sceneNodeView, viewer, vertexDeclaration)
        {
        }

        public VerticesStorage VerticesStorage
        {
            get
            {
                return _verticesStorage;
            }
            set
            {
                // Assigning the same storage is a no-op, so it is not Unref'd, and possibly
                // disposed, before being Ref'd again. If storage A is held only here, assigning B
                // drops A's count to 0 and disposes it before B is Ref'd.
                if (_verticesStorage == value)
                {
                    return;
                }

                if (_verticesStorage != null)
                {
                    _verticesStorage.Unref();
                }

                _verticesStorage = value;
                if (_verticesStorage != null)
                {
                    _verticesStorage.Ref();
                }
            }
        }

        public EffectHandle ParametersBlock
        {
            get;
            set;
        }

        public override void Dispose()
        {
            var viewer = GeometryViewer as GeometryViewer<V>;
            viewer.DequeParametersBlockUpdate(this);
            System.Collections.Generic.List<Mesh<V>> meshes;
            // Renderable meshes are grouped per scene viewer. With a MeshComparer the list is kept
            // sorted by it, so removal uses binary search.
            if (viewer.RenderableItems.TryGetValue(SceneNodeView.SceneViewer, out meshes))
            {
                if (viewer.MeshComparer != null)
                {
                    LorsaRa.Common.Collections.Helper.RemoveItemUsingBinarySearch(meshes, this, viewer.MeshComparer);
                }
                else
                {
                    meshes.Remove(this);
                }
            }

            base.Dispose();
            // Goes through the setter, so the storage is Unref'd and disposed if this was its last
            // holder.
            VerticesStorage = null;
            if (ParametersBlock != null)
            {
                ParametersBlock.Dispose();
                ParametersBlock = null;
            }
        }

        public void ClearBuffers()
        {
            // Drops this mesh's reference through the setter, which may dispose the storage.
            VerticesStorage = null;
        }

        public void UpdateParametersBlock(Effect effect)
        {
            // The old block is deleted from the effect before its handle is disposed.
            if (ParametersBlock != null)
            {
                effect.DeleteParameterBlock(ParametersBlock);
                ParametersBlock.Dispose();
            }

            // Effect state set by the viewer between BeginParameterBlock and EndParameterBlock is
            // recorded into the new block.
            effect.BeginParameterBlock();
            (GeometryViewer as GeometryViewer<V>).UpdateParametersBlock(this, effect);
            ParametersBlock = effect.EndParameterBlock();
        }
    }
}
