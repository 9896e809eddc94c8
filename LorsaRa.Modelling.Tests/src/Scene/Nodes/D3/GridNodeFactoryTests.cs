/*
 * Unit tests pin down how the 3D grid node factory lays out copies of a template node. They cover
 * its default and vector-supplied settings, the WidthCount × DepthCount child count, whether
 * children share or copy geometry and material, the counts and steps that Deploy picks for a given
 * template, and the rebuilding of child offsets when a direction changes. Each test builds a fresh
 * factory, sets Template and grid properties, then reads Children or calls Explode or Deploy.
 * Reading Children right after setting properties relies on the factory rebuilding them without an
 * explicit call. Class setup registers a resource set once before any test runs.
 */
using LorsaRa.Common;
using LorsaRa.Common.Collections;
using LorsaRa.Common.Colors;
using LorsaRa.Common.Properties;
using LorsaRa.Modelling.Materials;
using LorsaRa.Modelling.Scene.Factories;
using LorsaRa.Modelling.Scene.Materials;
using LorsaRa.Modelling.Scene.Nodes;
using LorsaRa.Modelling.Scene.Nodes.D3;
using LorsaRa.Modelling.Scene.Nodes.Factories.D3;
using LorsaRa.Math.LinearAlgebra;
using LorsaRa.Math.LinearAlgebra.Geometry;
using LorsaRa.Math.LinearAlgebra.Geometry.D3;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using System.Collections.Generic;
using System.Linq;
using static LorsaRa.Modelling.Scene.Nodes.Helper;
using Helper = LorsaRa.Math.LinearAlgebra.Helper;

namespace LorsaRa.Modelling.Tests.Scene.Nodes.D3
{
    [TestClass]
    public class GridNodeFactoryTests
    {
        #region Init

        [TestMethod]
        public void Initialization()
        {
            // With no arguments the grid spans the X and Z axes, a horizontal plane, with a single
            // cell and unit steps.
            GridNodeFactory factory = new GridNodeFactory();

            Helper.AssertAreEqual(new Vector3(1, 0, 0), factory.WidthDirection);
            Helper.AssertAreEqual(new Vector3(0, 0, 1), factory.DepthDirection);
            Assert.AreEqual(1, factory.WidthCount);
            Assert.AreEqual(1, factory.DepthCount);
            Assert.AreEqual(1.0, factory.WidthStep, 0.0001);
            Assert.AreEqual(1.0, factory.DepthStep, 0.0001);
        }

        [TestMethod]
        public void InitializationWithVectors()
        {
            // Passing two vectors sets the width and depth directions directly, while counts and
            // steps keep the same defaults as the parameterless constructor.
            GridNodeFactory factory = new GridNodeFactory(new Vector3(1, 0, 0), new Vector3(0, 1, 0));

            Helper.AssertAreEqual(new Vector3(1, 0, 0), factory.WidthDirection);
            Helper.AssertAreEqual(new Vector3(0, 1, 0), factory.DepthDirection);
            Assert.AreEqual(1, factory.WidthCount);
            Assert.AreEqual(1, factory.DepthCount);
            Assert.AreEqual(1.0, factory.WidthStep, 0.0001);
            Assert.AreEqual(1.0, factory.DepthStep, 0.0001);
        }

        #endregion

        #region Deploy

        [TestMethod]
        public void GeneratedNodesWillUseTheSameGeometryAndMaterial()
        {
            CurveMaterial<Vector3> material = new CurveMaterial<Vector3>(1, new ColorBrush(Colors.Red), CurveDashStyles.Solid, new CurveMeshParameters<Vector3>(new UniformParametricCurveMesher(1)));
            Rectangle rectangle = new Rectangle(1);
            GridNodeFactory factory = new GridNodeFactory();
            // 2 width cells times 3 depth cells give the 6 children checked below, and the unequal
            // steps change only offsets, not sharing.
            factory.WidthCount = 2;
            factory.DepthCount = 3;
            factory.WidthStep = 1;
            factory.DepthStep = 1.5;
            factory.Template = Helper.Node3D(rectangle, material);

            Assert.AreEqual(6, factory.Children.Count);
            foreach (var ch in factory.Children)
            {
                IGeometryNode geometryNode = ch as IGeometryNode;
                Assert.IsTrue(rectangle == geometryNode.Geometry);
                Assert.IsTrue(material == geometryNode.Material);
            }

            // Replacing the template with a plain scene node that wraps the geometry node rebuilds
            // the 6 children in that shape, so the shared geometry sits one level down at
            // Children[0].
            factory.Template = new SceneNode<Vector3>(Helper.Node3D(rectangle, material));

            Assert.AreEqual(6, factory.Children.Count);
            foreach (var ch in factory.Children)
            {
                IGeometryNode geometryNode = ch.Children[0] as IGeometryNode;
                Assert.IsTrue(rectangle == geometryNode.Geometry);
                Assert.IsTrue(material == geometryNode.Material);
            }
        }

        [TestMethod]
        public void ExplodedNodesWillNotUseTheSameGeometry()
        {
            CurveMaterial<Vector3> material = new CurveMaterial<Vector3>(1, new ColorBrush(Colors.Red), CurveDashStyles.Solid, new CurveMeshParameters<Vector3>(new UniformParametricCurveMesher(1)));
            Rectangle rectangle = new Rectangle(1);
            GeometryNode<Rectangle> templateNode = Helper.Node3D(rectangle, material);
            // Adding a child with cloned geometry and material gives the template two geometry
            // nodes, so each exploded node carries two.
            templateNode.Children.Add(Helper.Node3D(rectangle.CloneOrDefault(), material.CloneOrDefault()));
            GridNodeFactory factory = new GridNodeFactory();
            factory.WidthCount = 2;
            factory.DepthCount = 2;
            factory.WidthStep = 1;
            factory.DepthStep = 1;
            factory.Template = templateNode;
            ISceneNode<Vector3>[] nodes = factory.Explode();

            // Explode returns one node per grid cell, here 2 × 2 = 4.
            Assert.AreEqual(2 * 2, nodes.Length);

            // Walking each exploded node and all its descendants collects every geometry node's
            // geometry, and the set merges entries that compare equal.
            var geometryInstances = new HashSet<IGeometry<Vector3>>(
                nodes.SelectMany(ch => ch.ThisAndAllChildren())
                .OfType<IGeometryNode<Vector3>>()
                .Select(n => n.Geometry));

            var materialInstances = new HashSet<IMaterial<Vector3>>(
                nodes.SelectMany(ch => ch.ThisAndAllChildren())
                .OfType<IGeometryNode<Vector3>>()
                .Select(n => n.Material));

            // 4 nodes times 2 geometry nodes each give 8 distinct geometries, so Explode gives
            // every node its own geometry, unlike Children; yet all materials, the clone included,
            // fall into one set entry under the default equality comparison.
            Assert.AreEqual(8, geometryInstances.Count);
            Assert.AreEqual(1, materialInstances.Count);
        }

        [TestMethod]
        public void DeployToHorizontalPlane()
        {
            GridNodeFactory factory = new GridNodeFactory();
            factory.Template = Helper.Node3D(new Cuboid(1, 2, 3));

            // For the template Cuboid(1, 2, 3) this call yields a 4 × 3 grid of 12 cells with the
            // steps asserted below.
            factory.Deploy(10, new Size2(10, 10));

            Assert.AreEqual(3, factory.DepthCount);
            Assert.AreEqual(4, factory.WidthCount);
            Assert.AreEqual(3.0, factory.WidthStep, 0.0001);
            Assert.AreEqual(3.5, factory.DepthStep, 0.0001);
        }

        [TestMethod]
        public void DeployToVerticalPlane()
        {
            GridNodeFactory factory = new GridNodeFactory(new Vector3(1, 0, 0), new Vector3(0, 1, 0));
            factory.Template = Helper.Node3D(new Cuboid(1, 2, 3));

            factory.Deploy(10, new Size2(10, 10));

            Assert.AreEqual(3, factory.DepthCount);
            Assert.AreEqual(4, factory.WidthCount);
            Assert.AreEqual(3.0, factory.WidthStep, 0.0001);
            // Only the depth direction differs from the horizontal test, and only DepthStep
            // changes, 3.5 along Z versus 4.0 along Y, so the depth step follows the template's
            // extent along the depth direction.
            Assert.AreEqual(4.0, factory.DepthStep, 0.0001);
        }

        #endregion

        #region Event handling

        [TestMethod]
        public void DepthDirectionWillCauseRegeneration()
        {
            GridNodeFactory factory = new GridNodeFactory(new Vector3(1, 0, 0), new Vector3(0, 1, 0));
            factory.Template = Helper.Node3D(new Cuboid(1, 2, 3));
            factory.WidthCount = 2;
            factory.DepthCount = 2;

            // With default unit steps the children run depth-first, index = widthIndex ×
            // DepthCount + depthIndex, so child 1 moves one step along depth (Y) and child 2 one
            // step along width (X).
            Helper.AssertOffsetsAreEqual(default(Vector3), factory.Children[0].Transformation);
            Helper.AssertOffsetsAreEqual(new Vector3(0, 1, 0), factory.Children[1].Transformation);
            Helper.AssertOffsetsAreEqual(new Vector3(1, 0, 0), factory.Children[2].Transformation);
            Helper.AssertOffsetsAreEqual(new Vector3(1, 1, 0), factory.Children[3].Transformation);
            // Setting DepthDirection alone, without touching Template, rebuilds the children:
            // depth offsets move from Y to Z while width offsets stay on X.
            factory.DepthDirection = new Vector3(0, 0, 1);
            Helper.AssertOffsetsAreEqual(default(Vector3), factory.Children[0].Transformation);
            Helper.AssertOffsetsAreEqual(new Vector3(0, 0, 1), factory.Children[1].Transformation);
            Helper.AssertOffsetsAreEqual(new Vector3(1, 0, 0), factory.Children[2].Transformation);
            Helper.AssertOffsetsAreEqual(new Vector3(1, 0, 1), factory.Children[3].Transformation);
        }

        #endregion

        #region Init class

        [ClassInitialize]
        public static void InitResources(TestContext context)
        {
            // ClassInitialize runs once before any test in this class, so the common resource
            // strings are registered for every test here.
            LorsaRa.Common.Collections.ResourceValue<string>.AddResourceSet(Common.Properties.Resources.ResourceManager);
        }

        #endregion

    }
}
