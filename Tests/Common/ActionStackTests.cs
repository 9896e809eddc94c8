/*
 * Tests undo and redo through an ActionStack fed by a small DynamicProperties class's own change
 * events. Changes undo in reverse order and redo forward, and a new change clears the redo list.
 * Successive changes of one property merge into one step, while a value set again later still
 * counts as its own step.
 */
using LorsaRa.Common.Actions;
using LorsaRa.Common.Collections;
using Microsoft.VisualStudio.TestTools.UnitTesting;

namespace CalreLor.Tests.Common
{
    /// <summary>
    /// Undo and redo of property changes recorded the way a project records them:
    /// every change event of the object goes to its ActionStack.
    /// </summary>
    [TestClass]
    public class ActionStackTests
    {
        public class Cabinet : DynamicProperties
        {
            public static readonly DynamicProperty WidthProperty = DynamicProperty.Register("Width", typeof(Cabinet), 0.0);
            public static readonly DynamicProperty NameProperty = DynamicProperty.Register("Name", typeof(Cabinet), "");

            public readonly ActionStack ActionStack = new ActionStack(50);

            protected override void DoOnPropertyChanged(System.ComponentModel.PropertyChangedEventArgs e)
            {
                base.DoOnPropertyChanged(e);
                // Each change event becomes an undo step. The redo counts below show that values
                // set by Undo and Redo are not recorded again.
                ActionStack.AddActionFromEvent(this, e);
            }
        }

        [TestMethod]
        public void UndoAndRedoRestoreEachChangeInOrder()
        {
            var cabinet = new Cabinet();
            cabinet.SetValue(Cabinet.WidthProperty, 600.0);
            cabinet.SetValue(Cabinet.NameProperty, "Main");
            var stack = cabinet.ActionStack;
            // One undo step per SetValue: Width 0→600, and Name "" → "Main".
            Assert.AreEqual(2, stack.UndoActionsCount());

            stack.Undo();
            Assert.AreEqual("", cabinet.GetValue(Cabinet.NameProperty));
            Assert.AreEqual(600.0, cabinet.GetValue(Cabinet.WidthProperty));
            stack.Undo();
            Assert.AreEqual(0.0, cabinet.GetValue(Cabinet.WidthProperty));
            Assert.IsFalse(stack.CanUndo, "CanUndo");
            Assert.AreEqual(2, stack.RedoActionsCount());

            stack.Redo();
            Assert.AreEqual(600.0, cabinet.GetValue(Cabinet.WidthProperty));
            Assert.AreEqual("", cabinet.GetValue(Cabinet.NameProperty));
            stack.Redo();
            Assert.AreEqual("Main", cabinet.GetValue(Cabinet.NameProperty));
            Assert.IsFalse(stack.CanRedo, "CanRedo after redo");

            // A new change after an undo drops what could be redone.
            stack.Undo();
            // Width is 600 here after undoing the Name change; setting 800 must empty the redo
            // list.
            cabinet.SetValue(Cabinet.WidthProperty, 800.0);
            Assert.IsFalse(stack.CanRedo, "CanRedo after new change");
        }

        [TestMethod]
        public void SuccessiveChangesOfOnePropertyUndoInOneStep()
        {
            var cabinet = new Cabinet();
            cabinet.SetValue(Cabinet.WidthProperty, 600.0);
            cabinet.SetValue(Cabinet.WidthProperty, 800.0);
            cabinet.ActionStack.Undo();
            // The two Width changes, 0→600→800, form one step, so one undo returns to the default
            // 0.0 and one redo to 800.
            Assert.AreEqual(0.0, cabinet.GetValue(Cabinet.WidthProperty));
            cabinet.ActionStack.Redo();
            Assert.AreEqual(800.0, cabinet.GetValue(Cabinet.WidthProperty));
        }

        [TestMethod]
        public void ChangeRepeatingAnEarlierOneIsStillRecorded()
        {
            var cabinet = new Cabinet();
            cabinet.SetValue(Cabinet.NameProperty, "Main");
            cabinet.SetValue(Cabinet.WidthProperty, 600.0);
            cabinet.SetValue(Cabinet.NameProperty, "");
            cabinet.SetValue(Cabinet.WidthProperty, 0.0);
            // The same change as the first one, made again later.
            cabinet.SetValue(Cabinet.NameProperty, "Main");
            var stack = cabinet.ActionStack;
            // Five steps: Name and Width alternate, so no two successive changes touch the same
            // property and none merge, even though the last one repeats the first.
            Assert.AreEqual(5, stack.UndoActionsCount());

            // Undoing the last step sets Name back to "" while Width stays at 0.0.
            stack.Undo();
            Assert.AreEqual("", cabinet.GetValue(Cabinet.NameProperty));
            Assert.AreEqual(0.0, cabinet.GetValue(Cabinet.WidthProperty));
        }
    }
}
