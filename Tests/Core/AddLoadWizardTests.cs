using System.Collections.Generic;
using CalreLor.Core;
using CalreLor.Core.SchemeDrafting;
using LorsaRa.Common;
using LorsaRa.Math.LinearAlgebra;
using LorsaRa.Math.LinearAlgebra.Geometry.D2;
using LorsaRa.Modelling.Scene.Nodes;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using NodeHelper = LorsaRa.Modelling.Scene.Nodes.Helper;

namespace CalreLor.Tests.Core
{
    /// <summary>
    /// The load output dialog (Add output load in the scheme) closes with the answer SchemeViewModel tests
    /// (== true) before it creates the output node: Add accepts, Cancel does not.
    /// </summary>
    [TestClass]
    public class AddLoadWizardTests
    {
        [TestMethod]
        public void AddClosesWithTrueAndCancelWithFalse()
        {
            var add = new CalreLor.Core.AddLoadWizard.ViewModel();
            using (new NavigateBackRequestedAssert(add, true))
                add.ExecuteCommand("Add");

            var cancel = new CalreLor.Core.AddLoadWizard.ViewModel();
            using (new NavigateBackRequestedAssert(cancel, false))
                cancel.ExecuteCommand("Cancel");
        }

        /// <summary>
        /// Automatic scheme drafting sorts the devices' front-view nodes with this comparer (List.Sort); two nodes
        /// without a bounding box, here the first and the middle one of 17, must not break the sort.
        /// </summary>
        [TestMethod]
        public void SchemeDraftingOrderSortsDevicesAmongNodesWithoutBounds()
        {
            var nodes = new List<ISceneNode<Vector2>>();
            for (int i = 0; i < 17; i++)
                nodes.Add(i == 0 || i == 8
                    ? new LorsaRa.Modelling.Scene.Nodes.D2.GroupNode()
                    : NodeHelper.Node2D(new Line(new Vector2(i * 0.0175, 0), new Vector2(i * 0.0175 + 0.01, 0.05))));

            nodes.Sort(new SchemeDraftingComparer(0.005, ComponentDeploymentDirection.FromTopToBottom, ComponentHorizontalDeploymentDirection.FromLeftToRight));

            Assert.IsNull(nodes[1].GlobalBoundingBox);
            Assert.AreEqual(0.0175, nodes[2].GlobalBoundingBox.MinCorner.X1, 1e-12);
            Assert.AreEqual(16 * 0.0175, nodes[16].GlobalBoundingBox.MinCorner.X1, 1e-12);
        }
    }
}
