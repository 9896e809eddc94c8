/*
 * Tests that enabling or disabling an ObservableWithStateMachine subscribed to a scene host sets
 * the Snapper's mouse-up world position to NaN. A minimal nested subclass supplies an empty
 * message and a no-op point-moved handler, so only the base class behaviour is exercised. Common
 * resources are registered once, before any test in the class runs.
 */
using LorsaRa.Common;
using LorsaRa.Common.Collections;
using LorsaRa.Math.LinearAlgebra;
using LorsaRa.Modelling.Scene;
using LorsaRa.Modelling.Scene.D2;
using Microsoft.VisualStudio.TestTools.UnitTesting;

namespace LorsaRa.Modelling.Tests.Scene
{
    [TestClass]
    public class ObservableWithStateMachineTests
    {
        public class ObservableWithStateMachine : ObservableWithStateMachine<Vector2>
        {
            public override string Name => nameof(ObservableWithStateMachine);

            protected override string GetMessage(string state)
            {
                return string.Empty;
            }

            protected override void PointMoved()
            {
            }

            public ObservableWithStateMachine()
                : base(false, true)
            {
            }
        }

        [ClassInitialize]
        public static void InitResources(TestContext context)
        {
            // Runs once per test class, before any test, registering the common resource manager
            // with ResourceValue<string>.
            LorsaRa.Common.Collections.ResourceValue<string>.AddResourceSet(Common.Properties.Resources.ResourceManager);
        }

        [TestMethod]
        public void EnablingAndDisablingWillSetMouseUpCursorPositionInWorldToNAN()
        {
            Helper.InitSceneViewer(out SceneManager sceneManager, out SceneEditorHost sceneViewerHost, out RenderWindow<Vector2> renderWindow);

            Snapper snapper = new Snapper();
            // The snapper and the observable subscribe to the same host; the assertions below
            // check that toggling the observable clears the snapper's position.
            snapper.Subscribe(sceneViewerHost);
            snapper.MouseUpCursorPositionInWorld = new Vector2(1.0, 2.0);

            ObservableWithStateMachine observable = new ObservableWithStateMachine();
            Assert.IsTrue(observable.Subscribe(sceneViewerHost));
            Assert.IsNotNull(observable.Observable);

            Assert.IsFalse(snapper.MouseUpCursorPositionInWorld.IsNaN());
            observable.IsEnabled = true;
            Assert.IsTrue(snapper.MouseUpCursorPositionInWorld.IsNaN());

            // The position is restored to a non-NaN value so that the NaN checked after disabling
            // comes from the disable itself, not from the earlier enable.
            snapper.MouseUpCursorPositionInWorld = new Vector2(1.0, 2.0);
            observable.IsEnabled = false;
            Assert.IsTrue(snapper.MouseUpCursorPositionInWorld.IsNaN());
        }
    }
}
