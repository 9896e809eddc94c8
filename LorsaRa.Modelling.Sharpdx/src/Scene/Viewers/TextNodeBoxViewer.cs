/*
 * An abstract viewer that draws the background box behind a text node. It accepts only text nodes
 * whose material has a box with a background. It then builds a GeometryNodeView from geometry
 * supplied by a dimension-specific subclass, using the box background as the material.
 */
using LorsaRa.Math.LinearAlgebra;
using LorsaRa.Math.LinearAlgebra.Geometry;
using LorsaRa.Modelling.Scene.Materials;
using LorsaRa.Modelling.Scene.Nodes;
using LorsaRa.Modelling.Scene.Viewers;
using LorsaRa.Modelling.Scene.Views;
using LorsaRa.Modelling.Sharpdx.Scene.Views;

namespace LorsaRa.Modelling.Sharpdx.Scene.Viewers
{
    public abstract class TextNodeBoxViewer<V> : GeometryNodeViewer<IGeometry<V>, V>
        where V : struct, IVector<V, double>
    {
        protected abstract IGeometry<V> CreateGeometry(TextNode<V> node);

        public override bool IsCompatible(ISceneNode<V> sceneNode)
        {
            TextNode<V> textNode = sceneNode as TextNode<V>;
            // Every link from node to background is checked here because CreateMaterial and the 2D
            // CreateGeometry read node.Material.Box and its members without checking for null.
            return (object)textNode != null && (object)textNode.Material != null && (object)textNode.Material.Box != null && (object)textNode.Material.Box.Background != null;
        }

        protected override ISceneNodeView<V> DoCreateView(ISceneNode<V> node, ISceneViewer<V> sceneViewer)
        {
            TextNode<V> textNode = node as TextNode<V>;
            // The geometry is built first, then the box background is reused directly as the
            // view's material.
            IGeometry<V> geometry = CreateGeometry(textNode);
            IMaterial<V> material = CreateMaterial(textNode);
            return new GeometryNodeView<V>(node, geometry, material, this, sceneViewer);
        }

        private IMaterial<V> CreateMaterial(TextNode<V> node)
        {
            return node.Material.Box.Background;
        }
    }
}
