using System;
using LorsaRa.Common.Collections;
using LorsaRa.Common.Qualities;
using LorsaRa.Common.XML;
using LorsaRa.Math.LinearAlgebra;
using LorsaRa.Modelling.Scene.Nodes;
using LorsaRa.Data;
using LorsaRa.Common;
using LorsaRa.Math.LinearAlgebra.Geometry;

namespace LorsaRa.Modelling
{
  /// <summary>
  /// Appearance that owns one scene node; the node is never null after construction, and it is
  /// written to serialized data as content.
  /// </summary>
  public class SceneNodeAppearance<V> : LorsaRa.Data.Appearance where V : struct, IVector<V, double>
  {
    #region private members
    private ISceneNode<V> _sceneNode;
    #endregion

    #region constructors
    public SceneNodeAppearance( ISceneNode<V> sceneNode)
    {
      ValidationHelper.ValidateNonNullArgument( sceneNode, "SceneNode");

      _sceneNode = sceneNode;
    }

    public SceneNodeAppearance( ISceneNode<V> sceneNode, IMultiCulture<string> name, object tag) : base(name, tag)
    {
      ValidationHelper.ValidateNonNullArgument( sceneNode, "SceneNode");

      _sceneNode = sceneNode;
    }
    #endregion

    #region public properties
    public ISceneNode<V> SceneNode
    {
      get
      {
        return _sceneNode;
      }
    }
    #endregion

    #region public methods
    public override void Serialize( ISerializationData data)
    {
      base.Serialize(data);

      data.Add( _sceneNode, "SceneNode", SerializationType.Unknown);
    }
    #endregion

    #region nested classes
    public class Activator : Appearance.Activator
    {
      public override object CreateObject(IDeserializationData data)
      {
        // A missing "SceneNode" property yields null, which the constructor rejects with a
        // validation error.
        return new SceneNodeAppearance<V>( data.GetPropertyValue<ISceneNode<V>>( "SceneNode", null));
      }
    }
    #endregion

    #region protected properties
    protected virtual bool CloneSceneNode
    {
      //Set this to true, if SceneNode must be cloned. By default it returns true. This means, a clone operation does also clone the SceneNode object.
      //If the Clone method is overridden to do something else with the SceneNode property (e.g. not to set the SceneNode at all, or to assign the same SceneNode to the clone) it should return false
      get { return true; }
    }
    #endregion

    #region protected methods
    protected void Validate(ISceneNode<V> sceneNode)
    {
    }

    protected override object DoClone()
    {
      // base.DoClone must produce a SceneNodeAppearance<V> here, otherwise c is null and the
      // assignments below throw.
      SceneNodeAppearance<V> c = base.DoClone() as SceneNodeAppearance<V>;

      if(CloneSceneNode)
      {
        // Deep copy, so edits to the clone's node do not reach this appearance's node.
        c._sceneNode = SceneNode.Clone() as ISceneNode<V>;
      }
      else
      {
        // When CloneSceneNode is false the clone is left without a node; the override is then
        // responsible for assigning one.
        c._sceneNode = null;
      }

      return c;
    }
    #endregion
  }
}
