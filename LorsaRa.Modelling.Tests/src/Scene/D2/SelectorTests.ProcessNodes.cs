/*
 * Unit tests for how Selector<Vector2>.ProcessNodes rewrites the node passed by ref, given a
 * selection list, three predicates and a two-argument callback that returns true in every test.
 * Each test builds a small node tree, seeds the selection, calls ProcessNodes and asserts which
 * node the ref argument holds afterwards. A class initializer registers the resource set once
 * before the tests run.
 */
using LorsaRa.Common.Collections;
using LorsaRa.Common.MVVM;
using LorsaRa.Common.Properties;
using LorsaRa.Math.LinearAlgebra;
using LorsaRa.Modelling.Scene;
using LorsaRa.Modelling.Scene.Nodes;
using LorsaRa.Modelling.Scene.Nodes.D2;
using LorsaRa.Modelling.Tests;
using Microsoft.VisualStudio.TestTools.UnitTesting;

namespace LorsaRa.Modelling.Tests.Scene.D2
{
  public partial class SelectorTests : TestBase
  {
    #region ProcessNodes Tests

    [TestMethod]
    public void ProcessNodes_ParentIsAlreadySelected_ChildWillBeSelected()
    {
      //Arrange
      var rootNode = new GroupNode();
      rootNode.Children.Add(new GroupNode());
      rootNode.Children[0].Children.Add(new SceneNode<Vector2>());
      ISceneNode<Vector2> selected = rootNode.Children[0].Children[0];

      var selection = new NotifyChangeList<ISceneNode<Vector2>>();
      selection.Add(rootNode);

      // All three predicates are null here. With the root already selected and a grandchild passed
      // in, this first call moves the ref up to the middle group node.
      Selector<Vector2>.ProcessNodes(ref selected, selection, null, null, null, (ch, p) => true);
      // This assertion fixes the starting state, so the second call below begins from the middle
      // node and must leave it there.
      Assert.AreEqual(rootNode.Children[0], selected);

      //Act
      Selector<Vector2>.ProcessNodes(ref selected, selection, null, null, null, (ch, p) => true);

      //Assert
      Assert.AreEqual(rootNode.Children[0], selected);
    }

    [TestMethod]
    public void ProcessNodes_PredicateRejetsEveryNode_ReturnsTheSameNode()
    {
      //Arrange
      var rootNode = new SceneNode<Vector2>();
      // The selection is empty and every predicate returns false, so the ref is expected to come
      // back unchanged.
      ISceneNode<Vector2> selected = rootNode;

      //Act
      Selector<Vector2>.ProcessNodes(ref selected, new NotifyChangeList<ISceneNode<Vector2>>(), 
        n => false, n => false, n => false, (ch, p) => true);

      //Assert
      Assert.AreEqual(rootNode, selected);
    }

    [TestMethod]
    public void ProcessNodes_PredicateRejetsEveryNodeAndSourceNodeIsAlreadyInTheTarget_ReturnsTheSameNode()
    {
      //Arrange
      ISceneNode<Vector2> rootNode = new SceneNode<Vector2>();
      ISceneNode<Vector2> selected = rootNode;
      var selection = new NotifyChangeList<ISceneNode<Vector2>>();
      // The predicates reject every node as before, but the source node is already in the
      // selection; it must still be returned as is.
      selection.Add(rootNode);

      //Act
      Selector<Vector2>.ProcessNodes(ref selected, selection, n => false, n => false, n => false, (ch, p) => true);

      //Assert
      Assert.AreEqual(rootNode, selected);
    }

    [TestMethod]
    public void ProcessNodes_PredicateRejetsEveryNodeAndSourceNodeSiblingIsAlreadyInTheTarget()
    {
      //Arrange
      var rootNode = new SceneNode<Vector2>();
      rootNode.Children.Add(new SceneNode<Vector2>());
      rootNode.Children.Add(new SceneNode<Vector2>());

      ISceneNode<Vector2> selected = rootNode.Children[0];

      var selection = new NotifyChangeList<ISceneNode<Vector2>>();
      // Only the sibling is selected, and the ref is expected to stay on the first child rather
      // than move to that sibling.
      selection.Add(rootNode.Children[1]);

      //Act
      Selector<Vector2>.ProcessNodes(ref selected, selection, n => false, n => false, n => false, (ch, p) => true);

      //Assert
      Assert.AreEqual(rootNode.Children[0], selected);
    }

    [ClassInitialize]
    public static void InitResources(TestContext context)
    {
      // Runs once for the class, so ResourceValue<string> can resolve strings from this test
      // project's resource manager.
      LorsaRa.Common.Collections.ResourceValue<string>.AddResourceSet(Resources.ResourceManager);
    }

    #endregion
  }
}
