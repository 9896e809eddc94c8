/*
 * Turns a node's text property view into one text item for a text-sprite mesh; any other kind of
 * node view is rejected.
 */
using System.Collections.Generic;
using LorsaRa.Math.LinearAlgebra;
using LorsaRa.Modelling.Scene.Viewers;
using LorsaRa.Modelling.Scene.Views;
using LorsaRa.Modelling.Sharpdx.Scene.Views;
using LorsaRa.Modelling.Sharpdx.Views;

namespace LorsaRa.Modelling.Sharpdx.Scene.Viewers
{
    public class TextSpriteViewer<V> : TextSpriteViewerBase<V>
        where V : struct, IVector<V, double>
    {
        #region Overridden methods

        public override bool IsCompatible(ISceneNodeView<V> item)
        {
            if(item is NodeTextPropertyView<V>)
                return true;

            return false;
        }

        protected override IList<TextsMesh<V>.TextItem> CreateTextItems(ISceneNodeView<V> view)
        {
            // The cast relies on IsCompatible having accepted only NodeTextPropertyView items.
            var textView = view as NodeTextPropertyView<V>;

            if (string.IsNullOrEmpty(textView.Text) == false)
            {
                var sceneViewerHost = ((ISceneViewer) textView.SceneViewer).SceneViewerHost as SharpDXControl;
                // One item at the default vector, the local origin, using the host's DPI; null or
                // empty text yields null instead.
                return new[] {new TextsMesh<V>.TextItem(textView.Text, new V(), textView.ActualMaterial, sceneViewerHost.DPI)};
            }

            return null;
        }

        #endregion
    }
}
