/*
 * Viewer for text nodes: IsCompatible accepts only nodes that are TextNode instances, and
 * DoCreateView wraps the node in a TextNodeView bound to this viewer and the scene viewer.
 */
using LorsaRa.Math.LinearAlgebra;
using LorsaRa.Modelling.Scene.Nodes;
using LorsaRa.Modelling.Scene.Viewers;
using LorsaRa.Modelling.Scene.Views;
using LorsaRa.Modelling.Sharpdx.Scene.Views;
using SharpDX.Direct3D9;
using SharpDX;

namespace LorsaRa.Modelling.Sharpdx.Scene.Viewers
{
    public class TextNodeViewer<V> : LorsaRa.Modelling.Scene.Viewers.SceneNodeViewer<V>
       where V : struct, IVector<V, double>
    {
        public override bool IsCompatible(ISceneNode<V> sceneNode)
        {
            return sceneNode is TextNode<V>;
        }
        protected override ISceneNodeView<V> DoCreateView(ISceneNode<V> node, ISceneViewer<V> sceneViewer)
        {
            return new TextNodeView<V>(node as TextNode<V>, this, sceneViewer);
        }
    }
}
