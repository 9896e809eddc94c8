using System;
using System.Collections.Generic;
using LorsaRa.Common.XML;
using LorsaRa.Math.LinearAlgebra;
using LorsaRa.Modelling.Scene.Nodes;
using static LorsaRa.Modelling.Scene.Nodes.GroupNode<LorsaRa.Math.LinearAlgebra.Vector2>;

namespace LorsaRa.Modelling.Scene.Nodes.D2
{
  /// <summary>
  /// Group node contatinig children nodes
  /// </summary>
  public class GroupNode : GroupNode<Vector2>
  {
    /// <summary>
    /// Restores an empty group; children are added later by base deserialization.
    /// </summary>
    public new class Activator : SceneNode<Vector2>.Activator
    {
      public override object CreateObject(IDeserializationData data)
      {
        return new GroupNode();
      }
    }

    /// <summary>
    /// Constructors
    /// </summary>
    public GroupNode() : base()
    {
    }

    /// <summary>
    /// Constructor
    /// </summary>
    /// <param name="children">params of children to add</param>
    public GroupNode(params ISceneNode<Vector2>[] children) : base(children)
    {
    }

    /// <summary>
    /// Constructor
    /// </summary>
    /// <param name="children">list of children to add</param>
    public GroupNode(List<ISceneNode<Vector2>> children) : base(children)
    {
    }
  }
}
