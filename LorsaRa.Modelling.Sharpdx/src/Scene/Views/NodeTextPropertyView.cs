/*
 * Base for scene-node views that display text. Subclasses supply the string through TextValue, and
 * the view caches it in Text until InvalidateText clears it. The material exists in two forms:
 * Material as assigned, and ActualMaterial, which is resolved lazily through GetActualMaterial.
 * ActualMaterial is dropped when the material, highlight or selection changes. Every invalidation
 * also invalidates the geometry views and asks the scene viewer to redraw, so the next pass shows
 * the new text or appearance.
 */
using LorsaRa.Math.LinearAlgebra;
using System;
using LorsaRa.Common;
using LorsaRa.Math.LinearAlgebra.Geometry.Parameters;
using LorsaRa.Modelling.Scene.Materials;
using LorsaRa.Modelling.Scene.Nodes;
using LorsaRa.Modelling.Scene.Viewers;
using LorsaRa.Modelling.Scene.Views;
using ColorConverter = System.Windows.Media.ColorConverter;
using SharpDX.Direct3D9;

namespace LorsaRa.Modelling.Sharpdx.Scene.Views
{
  #region NodeTextPropertyView<V> class

  public abstract class NodeTextPropertyView<V> : SceneNodeViewBase<V>
    where V : struct, LorsaRa.Math.LinearAlgebra.IVector<V, double>
  {
    #region Fields

    /// <summary>
    /// Null means the text has not been read yet.
    /// </summary>
    private string _text = null;
    private Size2 _size;
    private TextMaterial<V> _material = null;
    private TextMaterial<V> _actualMaterial = null;

    #endregion // Fields

    #region Constructors

    public NodeTextPropertyView(ISceneNode<V> sceneNode,
      ISceneNodeViewer<V> sceneNodeViewer, ISceneViewer<V> sceneViewer,
      TextMaterial<V> material)
      : base(sceneNode, sceneNodeViewer, sceneViewer)
    {
      // Runs through the setter, so a non-null material calls OnMaterialChanged while still in the
      // constructor, before any subclass constructor body runs.
      this.Material = material;
    }

    #endregion // Constructors

    #region Properties

    #region TextValue

    protected abstract string TextValue
    {
      get;
    }

    #endregion // TextValue

    #region Text

    public string Text
    {
      get
      {
        // Only null triggers a re-read. An empty string stays cached, but a TextValue that returns
        // null is queried on every access.
        if (_text == null)
          _text = this.TextValue;
        return _text;
      }
    }

    #endregion // Text

    #region Size

    public Size2 Size
    {
      get
      {
        return _size;
      }
      private set
      {
        _size = value;
      }
    }

    #endregion // Size

    #region Material

    public TextMaterial<V> Material
    {
      get
      {
        return _material;
      }
      set
      {
        // Assigning the current material does nothing, so no invalidation or redraw happens.
        if (value == _material)
          return;

        var old = _material;
        _material = value;
        this.OnMaterialChanged(old, value);
      }
    }

    #endregion // Material

    #region ActualMaterial

    public TextMaterial<V> ActualMaterial
    {
      get
      {
        if (_actualMaterial == null)
        {
          // If resolution yields null, the next read resolves it again.
          this.ActualMaterial = this.GetActualMaterial<V>(this.Material);
          this.InvalidateGeometryViews(false);
        }
        return _actualMaterial;
      }
      private set
      {
        if (value == _actualMaterial)
          return;

        // Geometry views are invalidated before the new value is stored, and only when the value
        // actually changes.
        this.InvalidateGeometryViews(false);
        _actualMaterial = value;
      }
    }

    #endregion // ActualMaterial

    #endregion // Properties

    #region Methods

    #region Dispose

    public override void Dispose()
    {
      // Clearing the resolved material first also invalidates the geometry views, if one was set.
      this.ActualMaterial = null;
      base.Dispose();
    }

    #endregion // Dispose

    #region OnIsHighlightedChanged

    protected override void OnIsHighlightedChanged()
    {
      base.OnIsHighlightedChanged();
      this.InvalidateActualMaterial();
    }

    #endregion // OnIsHighlightedChanged

    #region OnIsSelectedChanged

    protected override void OnIsSelectedChanged()
    {
      base.OnIsSelectedChanged();
      this.InvalidateActualMaterial();
    }

    #endregion // OnIsSelectedChanged

    #region InvalidateActualMaterial

    protected void InvalidateActualMaterial()
    {
      this.ActualMaterial = null;
      // Null makes the next ActualMaterial read resolve the material again. The redraw makes the
      // change visible.
      this.SceneViewer.ForceRedraw();
    }

    #endregion // InvalidateActualMaterial

    #region OnMaterialChanged

    protected virtual void OnMaterialChanged(TextMaterial<V> oldValue,
      TextMaterial<V> newValue)
    {
      this.InvalidateActualMaterial();
    }

    #endregion // OnMaterialChanged

    #region InvalidateText

    protected void InvalidateText()
    {
      // The next Text read calls TextValue again.
      _text = null;
      this.InvalidateGeometryViews(false);
      this.SceneViewer.ForceRedraw();
    }

    #endregion // InvalidateText

    #endregion // Methods
  }

  #endregion // NodeTextPropertyView<V> class
}
