/*
 * Gives each scene node a view showing a string computed from that node, drawn with a text
 * material. The constructor checks the getter through ValidationHelper and stores it with the
 * material and an optional observed property name. Each CreateView call passes all three, with the
 * node and scene viewer, into a new NodeDynamicPropertyView.
 */
using System;
using LorsaRa.Common;
using LorsaRa.Math;
using LorsaRa.Math.LinearAlgebra;
using LorsaRa.Modelling.Scene.Materials;
using LorsaRa.Modelling.Scene.Nodes;
using LorsaRa.Modelling.Scene.Viewers;
using LorsaRa.Modelling.Scene.Views;
using LorsaRa.Modelling.Sharpdx.Direct3D9.Views;

namespace LorsaRa.Modelling.Sharpdx.Direct3D9.Viewers.D3
{
    public class NodePropertyViewer : SceneNodeViewer<Vector3>
    {
        public NodePropertyViewer(TextMaterial<Vector3> material, Func<ISceneNode<Vector3>, string> valueGetter, string observedPropertyName = null)
        {
            ValidationHelper.ValidateNonNullArgument(valueGetter, nameof(valueGetter));

            ValueGetter = valueGetter;
            ObservedPropertyName = observedPropertyName;
            Material = material;
        }

        #region Overrides of SceneNodeViewer<Vector3>

        public override ISceneNodeView<Vector3> CreateView(ISceneNode<Vector3> node, ISceneViewer<Vector3> sceneViewer)
            => new NodeDynamicPropertyView<Vector3>(node, this, sceneViewer, Material, ValueGetter, ObservedPropertyName);

        public TextMaterial<Vector3> Material { get; }

        #endregion

        public Func<ISceneNode<Vector3>, string> ValueGetter { get; }

        public string ObservedPropertyName { get; }
    }
}
