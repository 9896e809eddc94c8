/*
 * Unit tests for the generic scene node in two and three dimensions: default property values,
 * parent links set through the Children collection, global transformations composed along the
 * parent chain, inherited enabled and visible state, bounding boxes merged from descendants, XML
 * round trips and cloning. Most tests build a small parent, child and grandchild tree and apply
 * translations with Transform. They then attach or detach nodes and check that the derived values
 * follow the new structure. Two private helpers do the shared checks: one asserts the values of a
 * fresh node, the other writes a node to XML text and reads it back.
 */
using System.IO;
using System.Linq;
using System.Xml;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using LorsaRa.Common;
using LorsaRa.Common.XML;
using LorsaRa.Math.LinearAlgebra;
using LorsaRa.Math.LinearAlgebra.Geometry;
using LorsaRa.Math.LinearAlgebra.Geometry.D2;
using LorsaRa.Modelling.Scene.Nodes;
using LorsaRa.Modelling.Scene.Nodes.D2;
using Helper = LorsaRa.Math.LinearAlgebra.Helper;

namespace LorsaRa.Modelling.Tests
{
  /// <summary>
  ///   This test class test the <see cref="SceneNode{V}"/> class.
  /// </summary>
  [TestClass]
  public class SceneNodeTests
  {
    #region Public Methods

    /// <summary>
    ///   Creating a <see cref="SceneNode{V}"/> object without any properties set.
    /// </summary>
    [TestMethod]
    public void Initialization()
    {
      // Both vector types are checked, as the defaults must hold for the 2D and the 3D node alike.
      ValidateProperties(new SceneNode<Vector2>());
      ValidateProperties(new SceneNode<Vector3>());
    }

    /// <summary>
    ///   Creating a <see cref="SceneNode{V}"/> object with children.
    /// </summary>
    [TestMethod]
    public void InitializationWithChildren()
    {
      // Rectangle(10) is 10 wide and centered on the origin, as the expected corners show: after
      // the (1,2) translation it spans x -4 to 6 and y -3 to 7.
      GeometryNode<Rectangle> rect = new Rectangle(10).Node2D();
      rect.Transform(MatrixD2.Translation(1, 2));
      // The rectangle node is passed to the constructor as a child; the new node has no
      // transformation of its own, so its local and global boxes equal the child's box.
      SceneNode<Vector2> node = new SceneNode<Vector2>(rect);
      Helper.AssertAreEqual(new Vector2(-4, -3), node.GlobalBoundingBox.MinCorner, 1e-6);
      Helper.AssertAreEqual(new Vector2(6, 7), node.GlobalBoundingBox.MaxCorner, 1e-6);
      Helper.AssertAreEqual(new Vector2(-4, -3), node.BoundingBox.MinCorner, 1e-6);
      Helper.AssertAreEqual(new Vector2(6, 7), node.BoundingBox.MaxCorner, 1e-6);
      // The visible boxes match the plain ones since no node here is hidden.
      Helper.AssertAreEqual(new Vector2(-4, -3), node.VisibleBoundingBox.MinCorner, 1e-6);
      Helper.AssertAreEqual(new Vector2(6, 7), node.VisibleBoundingBox.MaxCorner, 1e-6);
      Helper.AssertAreEqual(new Vector2(-4, -3), node.VisibleGlobalBoundingBox.MinCorner, 1e-6);
      Helper.AssertAreEqual(new Vector2(6, 7), node.VisibleGlobalBoundingBox.MaxCorner, 1e-6);
    }

    /// <summary>
    ///   Adding a <see cref="SceneNode{V}"/> object to an other one, will automatically set the parent property.
    /// </summary>
    [TestMethod]
    public void AddingToChildrenSetsParent()
    {
      SceneNode<Vector2> child = new SceneNode<Vector2>();
      SceneNode<Vector2> parent = new SceneNode<Vector2>();
      // Adding through Children is the only step; Parent is never set directly, so the collection
      // itself must link the child back.
      parent.Children.Add(child);
      Assert.AreEqual(parent, child.Parent);
    }

    /// <summary>
    ///   Tests if adding and removing sub nodes will update also uptree.
    /// </summary>
    [TestMethod]
    public void GlobalTransformation()
    {
      SceneNode<Vector2> node1 = new SceneNode<Vector2>();
      SceneNode<Vector2> node2 = new SceneNode<Vector2>();
      SceneNode<Vector2> node3 = new SceneNode<Vector2>();
      // Each node gets a (0,1) translation; once chained, node3 accumulates three of them and
      // node2 two.
      node1.Transform(MatrixD2.Translation(0, 1));
      node2.Transform(MatrixD2.Translation(0, 1));
      node3.Transform(MatrixD2.Translation(0, 1));
      node1.Children.Add(node2);
      node2.Children.Add(node3);
      Assert.AreEqual(MatrixD2.Translation(0, 3), node3.GlobalTransformation);
      Assert.AreEqual(MatrixD2.Translation(0, 2), node2.GlobalTransformation);
      // Removing node2 detaches the whole subtree below it, so node3 keeps node2 as parent and
      // loses only node1's (0,1) step: 2 instead of 3.
      node1.Children.Remove(node2);
      Assert.AreEqual(MatrixD2.Translation(0, 2), node3.GlobalTransformation);
      Assert.AreEqual(MatrixD2.Translation(0, 1), node2.GlobalTransformation);
    }

    [TestMethod]
    public void GlobalTransformationAfterParentWihTransformationChange()
    {
      SceneNode<Vector2> parent = new SceneNode<Vector2>();
      SceneNode<Vector2> child = new SceneNode<Vector2>();
      SceneNode<Vector2> grandChild = new SceneNode<Vector2>();
      // A fresh node's global transformation is expected to convert to the identity.
      Helper.AssertAreEqual(child.GlobalTransformation.ToMatrixD2(), MatrixD2.Identity);
      child.Children.Add(grandChild);
      // The parent gets a transformation before the child is attached, so attaching changes the
      // child's global value from the identity to a (0,1) translation.
      parent.Transform(MatrixD2.Translation(0, 1));
      bool parentChangeNotified = false;
      bool globalTransformationNotified = false;
      bool grandChildGlobalTransformationNotified = false;
      child.PropertyChanged += (s, e) =>
        {
          // When the Parent change is raised, the global transformation must already hold the
          // parent's (0,1) translation, so the order of updates is checked here, not just that
          // both events fire.
          if (e.PropertyName == nameof(child.Parent))
          {
            Helper.AssertAreEqual(child.GlobalTransformation.ToMatrixD2(), MatrixD2.Translation(0, 1));
            parentChangeNotified = true;
          }
          else if (e.PropertyName == nameof(child.GlobalTransformation))
            globalTransformationNotified = true;
        };
      // The grandchild is never attached again, so this event must come from the change
      // propagating down the tree.
      grandChild.PropertyChanged += (s, e) =>
        {
          if (e.PropertyName == nameof(child.GlobalTransformation))
            grandChildGlobalTransformationNotified = true;
        };
      parent.Children.Add(child);
      Assert.IsTrue(parentChangeNotified);
      Assert.IsTrue(globalTransformationNotified);
      Assert.IsTrue(grandChildGlobalTransformationNotified);
    }

    [TestMethod]
    public void GlobalTransformationAfterParentWihoutTransformationChange()
    {
      SceneNode<Vector2> parent = new SceneNode<Vector2>();
      SceneNode<Vector2> child = new SceneNode<Vector2>();
      Helper.AssertAreEqual(child.GlobalTransformation.ToMatrixD2(), MatrixD2.Identity);
      bool globalTransformationNotified = false;
      child.PropertyChanged += (s, e) =>
        {
          if (e.PropertyName == nameof(child.GlobalTransformation))
            globalTransformationNotified = true;
        };
      // The parent has no transformation, so the child's effective global value stays the identity
      // and no GlobalTransformation change may be raised.
      parent.Children.Add(child);
      Assert.IsFalse(globalTransformationNotified);
    }

    /// <summary>
    ///   Tests if the <see cref="ISceneNode{V}.IsEnabledInStructure"/> property is set and updated correctly.
    /// </summary>
    [TestMethod]
    public void IsEnabledInStructure()
    {
      SceneNode<Vector2> parent = new SceneNode<Vector2>();
      SceneNode<Vector2> child = new SceneNode<Vector2>();
      SceneNode<Vector2> grandChild = new SceneNode<Vector2>();
      SceneNode<Vector2> brother = new SceneNode<Vector2>();
      // The brother is disabled before any link exists, so later attaching the tree below it, not
      // toggling a flag, must update the descendants.
      brother.IsEnabled = false;
      parent.Children.Add(child);
      child.Children.Add(grandChild);
      // Disabling after the links exist tests that a flag change reaches child and grandchild,
      // although their own IsEnabled stays true.
      parent.IsEnabled = false;
      Assert.IsFalse(child.IsEnabledInStructure);
      Assert.IsFalse(grandChild.IsEnabledInStructure);
      parent.IsEnabled = true;
      Assert.IsTrue(child.IsEnabledInStructure);
      Assert.IsTrue(grandChild.IsEnabledInStructure);
      // The parent itself stays enabled, but the disabled ancestor above it now disables
      // everything under it.
      brother.Children.Add(parent);
      Assert.IsFalse(child.IsEnabledInStructure);
      Assert.IsFalse(grandChild.IsEnabledInStructure);
    }

    /// <summary>
    ///   Tests if the <see cref="ISceneNode{V}.IsVisibleInStructure"/> property is set and updated correctly.
    /// </summary>
    [TestMethod]
    public void IsVisibleInStructure()
    {
      SceneNode<Vector2> parent = new SceneNode<Vector2>();
      SceneNode<Vector2> child = new SceneNode<Vector2>();
      SceneNode<Vector2> grandChild = new SceneNode<Vector2>();
      SceneNode<Vector2> brother = new SceneNode<Vector2>();
      // Same scenario as the enabled test, with IsVisible and IsVisibleInStructure.
      brother.IsVisible = false;
      parent.Children.Add(child);
      child.Children.Add(grandChild);
      parent.IsVisible = false;
      Assert.IsFalse(child.IsVisibleInStructure);
      Assert.IsFalse(grandChild.IsVisibleInStructure);
      parent.IsVisible = true;
      Assert.IsTrue(child.IsVisibleInStructure);
      Assert.IsTrue(grandChild.IsVisibleInStructure);
      brother.Children.Add(parent);
      Assert.IsFalse(child.IsVisibleInStructure);
      Assert.IsFalse(grandChild.IsVisibleInStructure);
    }

    /// <summary>
    ///   Tests if the <see cref="ISceneNode{V}.GlobalBoundingBox"/> and <see cref="ISceneNode{V}.VisibleGlobalBoundingBox"/> are 
    ///   calculated correctly.
    /// </summary>
    [TestMethod]
    public void BoundingBox()
    {
      // Rectangle(1) spans -0.5 to 0.5 around its node's origin, so each single box has half size
      // 0.5.
      GeometryNode<Rectangle> node1 = new GeometryNode<Rectangle>(new Rectangle(1));
      GeometryNode<Rectangle> node2 = new GeometryNode<Rectangle>(new Rectangle(1));
      GeometryNode<Rectangle> node3 = new GeometryNode<Rectangle>(new Rectangle(1));
      node1.Transform(MatrixD2.Translation(1, 0));
      node2.Transform(MatrixD2.Translation(1, 1));
      node3.Transform(MatrixD2.Translation(1, 1));
      // With the chain in place, the global centers are node1 (1,0), node2 (2,1) and node3 (3,2).
      node1.Children.Add(node2);
      node2.Children.Add(node3);
      // node1's box is the union of all three: x 0.5 to 3.5 and y -0.5 to 2.5, so center (2,1) and
      // half size (1.5,1.5).
      IBoundingBox<Vector2> bb = node1.GlobalBoundingBox;
      Assert.AreEqual(new Vector2(2, 1), bb.Position);
      Assert.AreEqual(new Vector2(1.5, 1.5), bb.HalfSize);
      // node2 covers only itself and node3: x 1.5 to 3.5 and y 0.5 to 2.5, so center (2.5,1.5) and
      // half size (1,1).
      bb = node2.GlobalBoundingBox;
      Assert.AreEqual(new Vector2(2.5, 1.5), bb.Position);
      Assert.AreEqual(new Vector2(1, 1), bb.HalfSize);
      bb = node3.GlobalBoundingBox;
      Assert.AreEqual(new Vector2(3, 2), bb.Position);
      Assert.AreEqual(new Vector2(0.5, 0.5), bb.HalfSize);
      // After detaching, node2 sits at (1,1) and node3 at (2,2); their union runs from 0.5 to 2.5
      // on both axes.
      node1.Children.Remove(node2);
      bb = node2.GlobalBoundingBox;
      Assert.AreEqual(new Vector2(1.5, 1.5), bb.Position);
      Assert.AreEqual(new Vector2(1, 1), bb.HalfSize);
      bb = node3.GlobalBoundingBox;
      Assert.AreEqual(new Vector2(2, 2), bb.Position);
      Assert.AreEqual(new Vector2(0.5, 0.5), bb.HalfSize);
    }

    /// <summary>
    ///   Tests if the <see cref="Scene.Nodes.Helper.GetBoundingBox"/> extension method returns correct values in all cases.
    /// </summary>
    [TestMethod]
    public void GetBoundingBox()
    {
      GeometryNode<Rectangle> node1 = new GeometryNode<Rectangle>(new Rectangle(1));
      GeometryNode<Rectangle> node2 = new GeometryNode<Rectangle>(new Rectangle(1));
      GeometryNode<Rectangle> node3 = new GeometryNode<Rectangle>(new Rectangle(1));
      node1.Transform(MatrixD2.Translation(1, 0));
      node2.Transform(MatrixD2.Translation(1, 1));
      node3.Transform(MatrixD2.Translation(1, 1));
      node1.Children.Add(node2);
      node2.Children.Add(node3);
      // Hiding node2 and disabling node3 lets each flag combination of GetBoundingBox drop a
      // different set of nodes.
      node2.IsVisible = false;
      node3.IsEnabled = false;
      // Passing node1's global transformation gives the result in global coordinates; with both
      // flags false all three boxes count, the same as GlobalBoundingBox above.
      BoundingBox bb = node1.GetBoundingBox(false, false, node1.GlobalTransformation);
      Assert.AreEqual(new Vector2(2, 1), bb.Position);
      Assert.AreEqual(new Vector2(1.5, 1.5), bb.HalfSize);
      // With the first flag set, the disabled node3 is left out while the hidden node2 stays:
      // node1 and node2 span x 0.5 to 2.5 and y -0.5 to 1.5.
      bb = node1.GetBoundingBox(true, false, node1.GlobalTransformation);
      Assert.AreEqual(new Vector2(1.5, 0.5), bb.Position);
      Assert.AreEqual(new Vector2(1, 1), bb.HalfSize);
      // With the second flag set, the hidden node2 is left out and so is node3 under it, leaving
      // only node1's unit box at (1,0).
      bb = node1.GetBoundingBox(false, true, node1.GlobalTransformation);
      Assert.AreEqual(new Vector2(1, 0), bb.Position);
      Assert.AreEqual(new Vector2(0.5, 0.5), bb.HalfSize);
      // Both filters together also leave only node1.
      bb = node1.GetBoundingBox(true, true, node1.GlobalTransformation);
      Assert.AreEqual(new Vector2(1, 0), bb.Position);
      Assert.AreEqual(new Vector2(0.5, 0.5), bb.HalfSize);
    }

    /// <summary>
    ///   Tests if a <see cref="SceneNode{V}"/> class can be serialized and deserialized.
    /// </summary>
    [TestMethod]
    public void Serialize()
    {
      /* initialize object */
      SceneNode<Vector2> node1 = new SceneNode<Vector2>();
      // The second node has both flags changed from their defaults, so the round trip shows that
      // false values survive and are not just defaults read back.
      SceneNode<Vector2> node2 = new SceneNode<Vector2>()
        {
          IsEnabled = false,
          IsVisible = false
        };

      /* serialize and deserialize */
      AssertSerialization(node1);
      AssertSerialization(node2);
    }

    /// <summary>
    ///   Tests if cloning a node will set correctly the parent and child nodes.
    /// </summary>
    [TestMethod]
    public void CloningNodesWillSetParent()
    {
      SceneNode<Vector3> parent = new SceneNode<Vector3>();
      SceneNode<Vector3> child = new SceneNode<Vector3>();
      SceneNode<Vector3> grandChild = new SceneNode<Vector3>();
      child.Children.Add(grandChild);
      parent.Children.Add(child);
      // Clone returns a base type, hence the cast; the copy must hold copied children whose Parent
      // points into the clone, not into the source tree.
      SceneNode<Vector3> clone = parent.Clone() as SceneNode<Vector3>;
      Assert.AreEqual(1, clone.Children.Count);
      Assert.AreEqual(clone, clone.Children[0].Parent);
      Assert.AreEqual(1, clone.Children[0].Children.Count);
      Assert.AreEqual(clone.Children[0], clone.Children[0].Children[0].Parent);
    }

    /// <summary>
    ///   Tests if cloning a node will set correctly the IsEnabledInStructure property of the clone and its children.
    /// </summary>
    [TestMethod]
    public void CloningNodesWillSetIsEnabledInStructure()
    {
      SceneNode<Vector3> parent = new SceneNode<Vector3>();
      SceneNode<Vector3> child = new SceneNode<Vector3>();
      SceneNode<Vector3> grandChild = new SceneNode<Vector3>();
      child.Children.Add(grandChild);
      parent.Children.Add(child);
      // Disabling the top node makes the whole source subtree report disabled before cloning.
      parent.IsEnabled = false;
      Assert.IsFalse(parent.IsEnabledInStructure);
      Assert.IsFalse(child.IsEnabledInStructure);
      Assert.IsFalse(grandChild.IsEnabledInStructure);
      // Cloning the child yields a node that is not placed under the disabled parent, so the clone
      // and its copied child are expected to report enabled again.
      SceneNode<Vector3> clone = child.Clone() as SceneNode<Vector3>;
      Assert.IsTrue(clone.IsEnabledInStructure);
      Assert.IsTrue(clone.Children[0].IsEnabledInStructure);
    }

    #endregion Public Methods

    #region Private Methods

    /// <summary>
    ///   Asserts if a <see cref="SceneNode{V}"/> has the default property values.
    /// </summary>
    /// <typeparam name="V">The vector structure used by the scene element.</typeparam>
    /// <param name="sceneNode">The <see cref="SceneNode{V}"/> object to check.</param>
    private static void ValidateProperties<V>(SceneNode<V> sceneNode)
      where V : struct, IVector<V, double>
    {
      // A fresh node has no parent, so it is enabled and visible both by itself and in structure.
      Assert.IsTrue(sceneNode.IsEnabled);
      Assert.IsTrue(sceneNode.IsEnabledInStructure);
      Assert.IsTrue(sceneNode.IsVisible);
      Assert.IsTrue(sceneNode.IsVisibleInStructure);
      // With no transformation set, every transformation, inverse and bounding box is null rather
      // than an identity or an empty box.
      Assert.IsNull(sceneNode.Transformation);
      Assert.IsNull(sceneNode.GlobalTransformation);
      Assert.IsNull(sceneNode.BoundingBox);
      Assert.IsNull(sceneNode.VisibleBoundingBox);
      Assert.IsNull(sceneNode.GlobalBoundingBox);
      Assert.IsNull(sceneNode.VisibleGlobalBoundingBox);
      Assert.IsNull(sceneNode.InverseGlobalTransformation);
      Assert.IsNull(sceneNode.InverseTransformation);
      Assert.IsNull(sceneNode.Layer);
      // Children already exists on a fresh node, which is why the tests can add to it right after
      // construction.
      Assert.IsNotNull(sceneNode.Children);
      Assert.IsFalse(sceneNode.HasChildren);
    }

    /// <summary>
    ///   Assert that a <see cref="SceneNode{V}"/> instance can be serialized and deserialized.
    /// </summary>
    /// <param name="node">The node used for serializing and deserializing.</param>
    private static void AssertSerialization(SceneNode<Vector2> node)
    {
      /* serialize */
      Writer serializer = new Writer();
      // Basic type serializers are registered on the writer before Serialize, so the node's values
      // can be written.
      LorsaRa.Common.Helper.AddXMLBasicTypeSerializators(serializer);
      // Serialize only records the node; the XML text is produced by Write below.
      serializer.Serialize(node, SerializationType.Attribute);
      string xmlText = string.Empty;
      using (StringWriter sw = new StringWriter())
        using (XmlTextWriter xw = new XmlTextWriter(sw))
        {
          serializer.Write(xw);
          xmlText = sw.ToString();
        }

      /* deserialize */
      Reader deserializer = new Reader();
      // The initializer receives the reader and registers the matching basic type deserializers
      // using the reader's version, activators and parsers.
      deserializer.Initializators.Add(r =>
        {
          LorsaRa.Common.Helper.AddXMLBasicTypeDeserializators(r.Version, r.Activators, r.XmlParsers);
        });
      using (XmlTextReader xr = new XmlTextReader(new StringReader(xmlText)))
        deserializer.Read(xr);
      // The first deserialized object is taken as the node; only IsEnabled and IsVisible are
      // compared with the original.
      SceneNode<Vector2> read = deserializer.Deserialize().First() as SceneNode<Vector2>;

      /* Assertion */
      Assert.AreEqual(node.IsEnabled, read.IsEnabled);
      Assert.AreEqual(node.IsVisible, read.IsVisible);
    }

    #endregion Private Methods
  }
}
