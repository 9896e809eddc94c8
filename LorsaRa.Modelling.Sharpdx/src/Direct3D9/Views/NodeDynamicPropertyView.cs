/*
 * Shows text produced by a caller-supplied delegate for a scene node. It refreshes the text when
 * one named property changes, and the material when a property whose name starts with Material
 * changes.
 */
using System;
using System.ComponentModel;
using LorsaRa.Common;
using LorsaRa.Math;
using LorsaRa.Math.LinearAlgebra;
using LorsaRa.Modelling.Scene.Materials;
using LorsaRa.Modelling.Scene.Nodes;
using LorsaRa.Modelling.Scene.Viewers;

namespace LorsaRa.Modelling.Sharpdx.Direct3D9.Views
{
    public class NodeDynamicPropertyView<V> : NodeTextPropertyView<V>
        where V : struct, IVector<V, double>
    {
        private Func<ISceneNode<V>, string> _valueGetter;
        private string _observedPropertyName;

        public NodeDynamicPropertyView(ISceneNode<V> sceneNode, ISceneNodeViewer<V> sceneNodeViewer, ISceneViewer<V> sceneViewer, TextMaterial<V> material, Func<ISceneNode<V>, string> valueGetter, string observedPropertyName = null)
            : base(sceneNode, sceneNodeViewer, sceneViewer, material)
        {
            ValidationHelper.ValidateNonNullArgument(valueGetter, nameof(valueGetter));
            _valueGetter = valueGetter;
            // A null observed name means no property change invalidates the text through this
            // class.
            _observedPropertyName = observedPropertyName;
        }
        
        protected override string TextValue
        {
            get
            {
                // Called on each read, but the base Text property caches the result until
                // InvalidateText.
                return _valueGetter(SceneNode);
            }
        }

        protected override bool DoOnSceneNodePropertyChanged(object sender, PropertyChangedEventArgs e, string singlePropertyName)
        {
            if (base.DoOnSceneNodePropertyChanged(sender, e, singlePropertyName))
            {
                return true;
            }

            if(_observedPropertyName != null && singlePropertyName == _observedPropertyName)
            {
                InvalidateText();
                return true;
            }

            // Matches on the full PropertyName rather than the single property name, so a name
            // like MaterialColor also triggers material re-resolution.
            if (e.PropertyName.StartsWith("Material"))
            {
                InvalidateActualMaterial();
                return true;
            }

            return false;
        }
    }
}
