/*
 * Sprite viewer for node text property views. Each view yields at most one text item: the view's
 * text at the zero vector, with its material and the host control's DPI. Empty text yields no
 * items, so the base viewer produces no geometry.
 */
using LorsaRa.Math.LinearAlgebra;
using LorsaRa.Math.LinearAlgebra.Geometry;
using LorsaRa.Modelling.Scene.Materials;
using LorsaRa.Modelling.Scene.Viewers;
using LorsaRa.Modelling.Sharpdx.Direct3D9.Views;
using System.Collections.Generic;
using LorsaRa.Common;
using SharpDX.Direct3D9;
using Device = SharpDX.Direct3D9.Device;
using LorsaRa.Modelling.Scene.Views;

namespace LorsaRa.Modelling.Sharpdx.Direct3D9.Viewers;

public class TextSpriteViewer<V> : TextSpriteViewerBase<V> where V : struct, IVector<V, double>
{
    public TextSpriteViewer(string effectPath, int sortOrder, bool useWithTransparency) : base(effectPath, sortOrder, useWithTransparency)
    {
        FontRatio = 1;
    }

    public override bool IsCompatible(ISceneNodeView<V> item)
    {
        if (item is NodeTextPropertyView<V> textPropertyView)
        {
            return true;
        }

        return false;
    }

    protected override IList<TextsMesh<V>.TextItem> CreateTextItems(ISceneNodeView<V> view)
    {
        var textView = view as NodeTextPropertyView<V>;
        // The base viewer treats a null item list as having no geometry and no material.
        if (string.IsNullOrEmpty(textView.Text))
        {
            return null;
        }
        var sharpDXControl = textView.SceneViewer.RenderWindowHost as SharpDXControl;

        // new V() is the zero vector, so the text sits at the mesh's origin. Its placement comes
        // from the world transform that UpdateParametersBlock binds.
        return new[]
        {
            new TextsMesh<V>.TextItem(textView.Text, new V(), textView.ActualMaterial, sharpDXControl.DPI)
        };
    }
}
