/*
 * Tests a 3D factory that places template copies along an elliptical arc from a start angle to an
 * end angle at a fixed angular step. It checks the defaults, that each property change regenerates
 * the children as exactly one Reset, how the step sets the child count, and that width and item
 * rotation survive a save and reopen.
 */
using System;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using LorsaRa.Modelling.Scene.Nodes;
using LorsaRa.Modelling.Scene.Nodes.Factories.D3;
using LorsaRa.Math.LinearAlgebra;
using LorsaRa.Math;

namespace LorsaRa.Modelling.Tests
{
    [TestClass]
    public class D3EllipseBorderNodeFactoryTests
    {
        [TestMethod]
        public void Initialization()
        {
            EllipseBorderNodeFactory factory = new EllipseBorderNodeFactory();
            Assert.AreEqual(0, factory.Width, 1e-12);
            Assert.AreEqual(0, factory.Height, 1e-12);
            Assert.AreEqual(0, factory.StartAngle, 1e-12);
            Assert.AreEqual(2 * System.Math.PI, factory.EndAngle, 1e-12);
            Assert.AreEqual(AngleHelper.DegreeToRadian(10), factory.Step, 1e-12);
            Assert.IsNull(factory.Template);
        }

        [TestMethod]
        public void PropertyChangesWillCauseRegeneration()
        {
            EllipseBorderNodeFactory factory = new EllipseBorderNodeFactory();
            factory.Template = new SceneNode<Vector3>();
            factory.Width = 1;
            factory.Height = 1;
            int counter = 0;
            // The handler is added after Template, Width and Height are set, so only the changes
            // below are counted. Each setter must raise exactly one Reset, or the running totals
            // fail.
            factory.Children.CollectionChanged += (s, e) => 
            {
                if (e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Reset)
                    counter++;
            };
            factory.Width = factory.Width + 0.1;
            Assert.AreEqual(1, counter);
            factory.Height = factory.Height + 0.1;
            Assert.AreEqual(2, counter);
            factory.StartAngle = factory.StartAngle + 0.1;
            Assert.AreEqual(3, counter);
            factory.EndAngle = factory.EndAngle - 0.1;
            Assert.AreEqual(4, counter);
            factory.Step = factory.Step - 0.1;
            Assert.AreEqual(5, counter);
            // ItemRotation also counts as a layout property, so assigning a rotation triggers the
            // sixth regeneration.
            factory.ItemRotation = MatrixD3.Rotation(Vector3.E2, 0.1);
            Assert.AreEqual(6, counter);
        }

        [TestMethod]
        public void Regeneration()
        {
            EllipseBorderNodeFactory factory = new EllipseBorderNodeFactory();
            factory.Template = new SceneNode<Vector3>();
            factory.Width = 1;
            factory.Height = 2;
            factory.StartAngle = 0;
            factory.EndAngle = AngleHelper.DegreeToRadian(360);
            factory.Step = AngleHelper.DegreeToRadian(10);
            // The counts match ceil(360/step): 360/10 = 36 and 360/30 = 12, while 360/35 ≈ 10.3
            // rounds up to 11 and 360/95 ≈ 3.8 rounds up to 4.
            Assert.AreEqual(36, factory.Children.Count);
            factory.Step = AngleHelper.DegreeToRadian(30);
            Assert.AreEqual(12, factory.Children.Count);
            factory.Step = AngleHelper.DegreeToRadian(35);
            Assert.AreEqual(11, factory.Children.Count);
            factory.Step = AngleHelper.DegreeToRadian(95);
            Assert.AreEqual(4, factory.Children.Count);
        }

        [TestMethod]
        public void Serialization()
        {
            EllipseBorderNodeFactory factory = new EllipseBorderNodeFactory();
            factory.Width = 1;
            factory.ItemRotation = MatrixD3.Rotation(Vector3.E2, 0.1);
            // The cast requires the reopened object to keep its concrete factory type.
            EllipseBorderNodeFactory read = (EllipseBorderNodeFactory)Helper.SaveAndReopen(factory);

            Assert.AreEqual(1, read.Width, 1e-12);
            // Both rotations are converted with ToMatrixD3, so they are compared as matrices.
            Assert.AreEqual(factory.ItemRotation.ToMatrixD3(), read.ItemRotation.ToMatrixD3());
        }
    }
}
