/*
 * Checks that assigning Parent moves a node between parents: the child joins the new parent's
 * Children and leaves the old one's.
 */
using LorsaRa.Common.Collections;
using Microsoft.VisualStudio.TestTools.UnitTesting;

namespace CalreLor.Tests.Common
{
    /// <summary>
    /// Parent and child links of a tree built from DynamicPropertiesWithParent, as items use it.
    /// </summary>
    [TestClass]
    public class DynamicPropertiesWithParentTests
    {
        public class Node : DynamicPropertiesWithParent<Node>
        {
        }

        [TestMethod]
        public void ChildMovedToAnotherParentEndsUnderIt()
        {
            var oldParent = new Node();
            var newParent = new Node();
            var child = new Node();
            oldParent.Children.Add(child);

            // The child is already in oldParent.Children; setting Parent alone, without touching
            // either list, must move it.
            child.Parent = newParent;

            Assert.AreSame(newParent, child.Parent);
            Assert.IsTrue(newParent.Children.Contains(child), "in the new parent's children");
            Assert.IsFalse(oldParent.HasChildren, "old parent keeps no children");
        }
    }
}
