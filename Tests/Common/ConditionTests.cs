/*
 * Checks that a child added to a cloned condition group with context takes the group's own context
 * object in place of the child's own context.
 */
using LorsaRa.Common.Conditions;
using LorsaRa.Common.Contexts;
using Microsoft.VisualStudio.TestTools.UnitTesting;

namespace CalreLor.Tests.Common
{
    /// <summary>
    /// A condition group with context hands its context to context-aware children (ConditionGroupWithContext).
    /// </summary>
    [TestClass]
    public class ConditionTests
    {
        [TestMethod]
        public void ChildAddedToClonedContextGroupTakesTheGroupContext()
        {
            var context = new StringContext("Voltage");
            var group = new ConditionGroupWithContext<int>(context);
            var clone = (ConditionGroupWithContext<int>)group.Clone();

            // A different starting context shows that adding the child replaced its context rather
            // than leaving it.
            var child = new ConditionGroupWithContext<int>(new StringContext("Other"));
            clone.Children.Add(child);

            Assert.AreSame(context, child.Context);
        }
    }
}
