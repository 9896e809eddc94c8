using System.Collections.Generic;
using LorsaRa.Math.LinearAlgebra;

namespace LorsaRa.Modelling.Scene.Nodes {
   /// <summary>
   /// A node that groups other nodes. It serves as base class for the implementation of nodes.
   /// </summary>
   /// <typeparam name="V">The type of the value used to represent position and the like.</typeparam>
   /// <cs-formula name="V">struct, IVector&lt;V, double&gt;</cs-formula>
   public abstract class GroupNode<V> : SceneNode<V> where V : struct, IVector<V, double> {
      /// <summary>
      /// Creates a new group node that does not have any children.
      /// </summary>
      public GroupNode() { }
      /// <summary>
      /// Creates a new group node with the given children.
      /// </summary>
      /// <param name="children">The children of this node.</param>
      public GroupNode(params ISceneNode<V>[] children) : base(children) { }
      /// <summary>
      /// Creates a new group node with the given children
      /// </summary>
      /// <param name="children">The children that are added to this node.</param>
      public GroupNode(List<ISceneNode<V>> children) : base(children) { }
   }
}
