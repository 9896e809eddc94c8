using System;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using LorsaRa.Common;
using LorsaRa.Math;
using LorsaRa.Math.LinearAlgebra;
using LorsaRa.Math.LinearAlgebra.Geometry;
using LorsaRa.Math.LinearAlgebra.Geometry.D2;
using LorsaRa.Modelling.Scene.Nodes;
using LorsaRa.Modelling.Scene.Nodes.D2;
using LorsaRa.Modelling.Materials;
using LorsaRa.Modelling.Scene.Materials;

namespace LorsaRa.Modelling.Tests
{
  /// <summary>
  /// Test units for <see cref="GeometryNode{TG, TV}" /> in 2D
  /// </summary>
  [TestClass]
  public class D2GeometryNodeTests
  {
#pragma warning disable IDE0060 // remove parameter "context"
    [ClassInitialize]
    public static void InitResources(TestContext context)
    {
      // Loads the common resource strings once for the whole class, so messages looked up by the
      // nodes under test resolve before any test runs.
      Common.Collections.ResourceValue<string>.AddResourceSet(Common.Properties.Resources.ResourceManager);
    }
#pragma warning restore IDE0060 // remove parameter "context"

    /// <summary>
    /// Test initialization without providing a geometry to the constructor, will throw an exception
    /// </summary>
    [TestMethod, ExpectedException(typeof(System.ArgumentNullException))]
    public void InitializationWithoutGeometryWillThrow()
    {
      // The cast picks the constructor taking a Rectangle; a bare null would not select one
      // overload.
      new GeometryNode<Rectangle>((Rectangle)null);
    }

    /// <summary>
    /// Test the initialization of the <see cref="GeometryNode{TG,TV}" /> instance
    /// </summary>
    [TestMethod]
    public void Initialization()
    {
      var geometry = new Rectangle();
      // Created up front so the same instance can be compared by reference after the second
      // construction.
      var testMaterial = Modelling.Materials.Helper.CreateCurveMaterial2D();

      // create the node
      var target = new GeometryNode<Rectangle>(geometry);

      // asserts
      Assert.AreEqual(geometry, target.Geometry);
      // A node built from geometry alone carries no material until one is passed in.
      Assert.IsNull(target.Material);

      // now create with custom geometry and material
      target = new GeometryNode<Rectangle>(geometry, testMaterial);

      // asserts
      Assert.AreEqual(geometry, target.Geometry);
      Assert.AreEqual<IMaterial<Vector2>>(testMaterial, target.Material);
    }

    /// <summary>
    /// Trying to set the <see cref="GeometryNode{TG, TV}.Geometry">geometry</see>
    /// to null will throw an exception
    /// </summary>
    [TestMethod, ExpectedException(typeof(ArgumentNullException))]
    public void SettingGeometryToNullWillThrow()
    {
      // create a node
      var target = new GeometryNode<Rectangle>(new Rectangle());

      // try setting the geometry to null
      target.Geometry = null;
    }

    /// <summary>
    /// Trying to set the <see cref="GeometryNode{TG, TV}.Geometry">geometry</see>
    /// to null via the interface will throw an exception
    /// </summary>
    [TestMethod, ExpectedException(typeof(ArgumentNullException))]
    public void SettingGeometryToNullViaInterfaceWillThrow()
    {
      // create a node
      IGeometryNode<Vector2> target = new GeometryNode<Rectangle>(new Rectangle());

      // try setting the geometry to null
      target.Geometry = null;
    }

    /// <summary>
    /// Trying to set the <see cref="GeometryNode{TG, TV}.Geometry">geometry</see>
    /// with an incompatible instance via the interface will throw an exception
    /// </summary>
    [TestMethod, ExpectedException(typeof(InvalidOperationException))]
    public void SettingInvalidGeometryViaInterfaceWillThrow()
    {
      // create a node
      IGeometryNode<Vector2> target = new GeometryNode<Rectangle>(new Rectangle());

      // try setting the geometry with a bad type
      target.Geometry = new Ellipse();
    }

    /// <summary>
    /// A change in the <see cref="Rectangle"/> node will invalidate cached values
    /// </summary>
    [TestMethod]
    public void GeometryPropertyChangeWillInvalidateCachedValues()
    {
      // A unit rectangle centred on its origin spans -0.5 to 0.5 on both axes.
      var geometry = new Rectangle(1, OriginLocation.Center);
      var node = new GeometryNode<Rectangle>(geometry);

      // Translating by (1, 2) moves the local box to (0.5, 1.5)-(1.5, 2.5), which the first
      // asserts check.
      node.Transform(MatrixD2.Translation(1, 2));

      // Reading the box here fills the cached value that the later change must invalidate.
      var bbox = node.GlobalBoundingBox;
      Math.LinearAlgebra.Helper.AssertAreEqual(new Vector2(0.5, 1.5), bbox.MinCorner, 0.001);
      Math.LinearAlgebra.Helper.AssertAreEqual(new Vector2(1.5, 2.5), bbox.MaxCorner, 0.001);

      // Changing the geometry itself, not the node, must still reach the node's cache: half size
      // (1, 2) centred at (1, 2) gives (0, 0)-(2, 4).
      geometry.HalfSize = new Size2(1, 2);

      bbox = node.GlobalBoundingBox;
      Math.LinearAlgebra.Helper.AssertAreEqual(new Vector2(0, 0), bbox.MinCorner, 0.001);
      Math.LinearAlgebra.Helper.AssertAreEqual(new Vector2(2, 4), bbox.MaxCorner, 0.001);
    }

    /// <summary>
    /// Modifying the <see cref="GeometryNode{TG, TV}.Geometry" /> will
    /// cause a property change event
    /// </summary>
    [TestMethod]
    public void GeometryChangeWillCausePropertyChangeEvent()
    {
      var geometry = new Rectangle();
      var node = new GeometryNode<Rectangle>(geometry);

      // Assigning the same instance raises no event, so zero notifications are expected.
      using (new PropertyChangedAssert(node, nameof(GeometryNode<Rectangle>.Geometry), 0))
      {
        // this will cause no change
        node.Geometry = geometry;
      }

      // A new instance raises exactly one event, even when it equals the old one in shape.
      using (new PropertyChangedAssert(node, nameof(GeometryNode<Rectangle>.Geometry), 1))
      {
        node.Geometry = new Rectangle();
      }

      using (new PropertyChangedAssert(node, nameof(GeometryNode<Rectangle>.Geometry), 1))
      {
        // A differently sized rectangle also raises exactly one event.
        node.Geometry = new Rectangle(1, 1);
      }
    }

    /// <summary>
    /// Test the cloning of a <see cref="GeometryNode{TG, TV}" /> instance
    /// </summary>
    [TestMethod]
    public void Clone()
    {
      var geometry = new Rectangle();
      var material = new CurveMaterial<Vector2>(
        1, new ColorBrush(Common.Colors.Colors.Red), CurveDashStyles.Solid,
        new CurveMeshParameters<Vector2>(new UniformParametricCurveMesher(1), 100));
      var node = new GeometryNode<Rectangle>(geometry, material);

      // clone without a cloning context: geometry and material are both cloned, and the
      // immutable material clones to itself
      var clone = node.CloneOrDefault(null);
      // Comparison is by reference: the geometry is a new copy in this clone.
      Assert.IsFalse(geometry == clone.Geometry);
      // The material is shared by reference here.
      Assert.IsTrue(material == clone.Material);

      // clone with geometry and material cloning
      clone = node.Clone(new SceneNodeCloningContext(true, true, 0)) as GeometryNode<Rectangle>;
      // With geometry cloning on, the geometry is a new instance.
      Assert.IsFalse(geometry == clone.Geometry);
      // The material instance stays shared even with material cloning requested, as the asserts
      // check.
      Assert.IsTrue(material == clone.Material);

      // clone with material cloning
      clone = node.Clone(new SceneNodeCloningContext(false, true, 0)) as GeometryNode<Rectangle>;
      // With geometry cloning off, the clone holds the same geometry reference.
      Assert.IsTrue(geometry == clone.Geometry);
      Assert.IsTrue(material == clone.Material);

      // clone with geometry cloning
      clone = node.Clone(new SceneNodeCloningContext(true, false, 0)) as GeometryNode<Rectangle>;
      Assert.IsFalse(geometry == clone.Geometry);
      // Geometry cloning alone leaves the material shared.
      Assert.IsTrue(material == clone.Material);
    }
  }
}
