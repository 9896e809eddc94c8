/*
 * Builds scene-node appearances: each CreateObject call asks the subclass's CreateNode for a node
 * and wraps it in a SceneNodeAppearance with a null name and the current AppearanceTag. The
 * explicit IFactory<IAppearance> member forwards to the same method, so callers that only know
 * IAppearance get identical objects.
 */
using LorsaRa.Common.Collections;
using LorsaRa.Common.Qualities;
using LorsaRa.Common.XML;
using LorsaRa.Math.LinearAlgebra;
using LorsaRa.Modelling.Scene.Nodes;
using LorsaRa.Data;
using LorsaRa.Common.Factories;
using LorsaRa.Common;

namespace LorsaRa.Modelling
{
  public abstract class SceneNodeAppearanceFactory<V> : Factory<SceneNodeAppearance<V>>, IFactory<IAppearance> where V : struct, IVector<V, double>
  {
    #region private members
    /// <summary>
    /// Read on every CreateObject call, so changing it only affects appearances created afterwards.
    /// </summary>
    private object _appearanceTag;
    #endregion

    #region constructors
    protected SceneNodeAppearanceFactory(string name) : base(name) { }
    #endregion

    #region public properties
    public object AppearanceTag
    {
      get { return _appearanceTag; }
      set { _appearanceTag = value; }
    }
    #endregion

    #region public methods
    public override SceneNodeAppearance<V> CreateObject()
    {
      return new SceneNodeAppearance<V>(CreateNode(), null, AppearanceTag);
    }
    #endregion

    #region protected methods
    protected abstract ISceneNode<V> CreateNode();
    #endregion

    #region IFactory<IAppearance> Members
    IAppearance IFactory<IAppearance>.CreateObject()
    {
      // Calls the public CreateObject, so both factory interfaces share one code path.
      return this.CreateObject();
    }
    #endregion
  }
}
