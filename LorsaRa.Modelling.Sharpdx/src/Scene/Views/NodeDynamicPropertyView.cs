using LorsaRa.Math.LinearAlgebra;
using System;
using System.ComponentModel;
using LorsaRa.Common;
using LorsaRa.Modelling.Scene.Materials;
using LorsaRa.Modelling.Scene.Nodes;
using LorsaRa.Modelling.Scene.Viewers;
using LorsaRa.Modelling.Scene.Views;

namespace LorsaRa.Modelling.Sharpdx.Scene.Views
{
  /// <summary>
  /// Text view whose value comes from a supplied function of the node.
  /// </summary>
  public class NodeDynamicPropertyView<V> : NodeTextPropertyView<V>
    where V : struct, IVector<V, double>
  {
    #region Fields

    //// observed property name is here to optimize TextProperty's
    //// updates of the value. This is not totally safe hack. 
    //// For instance, nested properties of the observed
    //// property value won't be updated. However, this is rather performance
    //// optimization, than safety or logic check.
    private Func<ISceneNode<V>, string> _valueGetter = null;
    private string _observedPropertyName = null;

    #endregion // Fields

    #region Constructors

    public NodeDynamicPropertyView(ISceneNode<V> sceneNode,
      ISceneNodeViewer<V> sceneNodeViewer, ISceneViewer<V> sceneViewer,
      TextMaterial<V> material, Func<ISceneNode<V>, string> valueGetter,
      string observedPropertyName = null)
      : base(sceneNode, sceneNodeViewer, sceneViewer, material)
    {
      // The getter is required; TextValue calls it without a check.
      ValidationHelper.ValidateNonNullArgument(valueGetter, "valueGetter");
      _valueGetter = valueGetter;
      _observedPropertyName = observedPropertyName;
    }

    #endregion // Constructors

    #region Overrides

    protected override string TextValue
    {
      get { return _valueGetter(this.SceneNode); }
    }

    protected override void OnSceneNodePropertyChanged(object sender, PropertyChangedEventArgs e)
    {
      base.OnSceneNodePropertyChanged(sender, e);

      // Without an observed name, no property change refreshes the text; only material-prefixed
      // changes cause any refresh.
      if (_observedPropertyName != null && e.PropertyName == _observedPropertyName)
        this.InvalidateText();
      else if (e.PropertyName.StartsWith("Material"))
        this.InvalidateActualMaterial();
    }
    #endregion // Overrides
  }
}
