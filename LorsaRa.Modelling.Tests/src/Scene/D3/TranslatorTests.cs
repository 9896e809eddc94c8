/*
 * Tests the 3D Translator: its default flags, how it records the cursor when a translation starts,
 * and what OnEnter does to a node's transform and to the state machine depending on AutoReset.
 * Every test but Initialization builds a 3D scene editor through Helper and subscribes a new
 * translator to its host. Each one also stubs the left mouse button through NavigationService
 * before the translator is enabled.
 */
using LorsaRa.Common.Collections;
using LorsaRa.Common.MVVM;
using LorsaRa.Common.Properties;
using LorsaRa.Math.LinearAlgebra;
using LorsaRa.Modelling.Scene;
using LorsaRa.Modelling.Scene.D3;
using LorsaRa.Modelling.Scene.Nodes;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using System;

namespace LorsaRa.Modelling.Tests.Scene.D3
{
    [TestClass]
    public class TranslatorTests : TestBase
    {
        /// <summary>
        /// Registers the test project's resource manager once for the class, so string resources
        /// looked up through ResourceValue resolve during these tests.
        /// </summary>
        [ClassInitialize]
        public static void InitResources(TestContext context)
        {
            LorsaRa.Common.Collections.ResourceValue<string>.AddResourceSet(Resources.ResourceManager);
        }

        [TestMethod]
        public void Initialization()
        {
            var translator = new Modelling.Scene.D3.Translator();

            Assert.IsFalse(translator.TranslateWithoutLeftButtonPressed);
            Assert.IsFalse(translator.IsPerpendicularTranslationEnabled);
            Assert.IsTrue(translator.AllowPerpendicularTranslation);
            Assert.IsNull(translator.TranslatedNodes);
            Assert.IsTrue(translator.AutoReset);
        }

        [TestMethod]
        public void TranslatorWillUpdatePropertyValuesWhenEnabledIfLeftMouseIsDown()
        {
            Helper.InitSceneEditor3D(out var sceneManager, out var sceneViewerHost, out var renderWindow);

            var snapper = new Modelling.Scene.D3.Translator();
            snapper.Subscribe(sceneViewerHost);

            (NavigationService.Current as NavigationService).IsMouseLeftButtonDownImplementation = () => true;

            // The cursor is placed before enabling. With the left button reported down, enabling
            // copies this point into both PreviousPosition and MouseDownPosition, which are
            // checked to within 1e-12.
            sceneViewerHost.CursorPositionInWorld = new Vector3(1, 2, 3);

            snapper.IsEnabled = true;

            LorsaRa.Math.LinearAlgebra.Helper.AssertAreEqual(new Vector3(1, 2, 3), snapper.PreviousPosition, 1e-12);
            LorsaRa.Math.LinearAlgebra.Helper.AssertAreEqual(new Vector3(1, 2, 3), snapper.MouseDownPosition, 1e-12);

            // Turns the translator off again once the positions are checked.
            snapper.IsEnabled = false;
        }

        [TestMethod]
        public void TranslatorWillUpdatePropertyValuesWhenStartTranslatingSelectedNodes()
        {
            Helper.InitSceneEditor3D(out var sceneManager, out var sceneViewerHost, out var renderWindow);

            var snapper = new Modelling.Scene.D3.Translator();
            snapper.Subscribe(sceneViewerHost);

            (NavigationService.Current as NavigationService).IsMouseLeftButtonDownImplementation = () => true;

            sceneViewerHost.CursorPositionInWorld = new Vector3(1, 2, 3);

            // Starting a translation of the selected nodes records the same two positions that
            // enabling does in the previous test, without IsEnabled being set first.
            snapper.StartTranslatingSelectedNodes();

            LorsaRa.Math.LinearAlgebra.Helper.AssertAreEqual(new Vector3(1, 2, 3), snapper.PreviousPosition, 1e-12);
            LorsaRa.Math.LinearAlgebra.Helper.AssertAreEqual(new Vector3(1, 2, 3), snapper.MouseDownPosition, 1e-12);

            snapper.IsEnabled = false;
        }

        [TestMethod]
        public void OnEnterWithAutoReset()
        {
            (NavigationService.Current as NavigationService).IsMouseLeftButtonDownImplementation = () => false;

            Helper.InitSceneEditor3D(out var sceneManager, out var sceneViewerHost, out var renderWindow);

            var snapper = new Modelling.Scene.D3.Translator();
            snapper.Subscribe(sceneViewerHost);

            // node1 becomes a child of node2. node2's translation (3, 6, 9) appears in neither
            // expected matrix, so the asserted transform is node1's own local one.
            var node1 = new SceneNode<Vector3>();

            var node2 = new SceneNode<Vector3>
            {
                Transformation = MatrixD3.Translation(3, 6, 9)
            };

            node2.Children.Add(node1);

            // With the translation held in the last row, translating by (2, 4, 6) and then
            // rotating 45 degrees about E2 gives cos = sin ≈ 0.7071 in the upper block. The last
            // row is (2·0.7071 + 6·0.7071, 4, −2·0.7071 + 6·0.7071) ≈ (5.6569, 4, 2.8284).
            node1.Transformation =
                MatrixD3.Translation(2, 4, 6) *
                MatrixD3.Rotation(Vector3.E2, 45.0 * System.Math.PI / 180.0);

            sceneManager.Scene.Children.Add(node2);

            snapper.IsEnabled = true;

            snapper.TranslatedNodes = new[] { node1 };
            snapper.AutoReset = true;
            // The offset (1, 2, 3) is what OnEnter applies to each node in TranslatedNodes.
            snapper.EditorData.Offset = new Vector3(1, 2, 3);

            snapper.OnEnter();

            // With AutoReset on, OnEnter leaves the state machine in BeginState.
            Assert.AreEqual(
                Modelling.Scene.D3.Translator.BeginState,
                snapper.StateMachine.State);

            // The expected last row is the original (5.6569, 4, 2.8284) plus the offset (1, 2, 3),
            // which gives (6.6569, 6, 5.8284). The 45 degree rotation block is unchanged, and the
            // comparison tolerance is 1e-3.
            LorsaRa.Math.LinearAlgebra.Helper.AssertAreEqual(new MatrixD3(
                0.7071, 0, -0.7071, 0,
                0, 1, 0, 0,
                0.7071, 0, 0.7071, 0,
                6.6569, 6, 5.8284, 1), node1.Transformation.ToMatrixD3(), 1E-3);
        }

        [TestMethod]
        public void OnEnterWithoutAutoReset()
        {
            (NavigationService.Current as NavigationService).IsMouseLeftButtonDownImplementation = () => false;

            Helper.InitSceneEditor3D(out var sceneManager, out var sceneViewerHost, out var renderWindow);

            var snapper = new Modelling.Scene.D3.Translator();
            snapper.Subscribe(sceneViewerHost);

            var node1 = new SceneNode<Vector3>();

            var node2 = new SceneNode<Vector3>
            {
                Transformation = MatrixD3.Translation(3, 6, 9)
            };

            node2.Children.Add(node1);

            node1.Transformation =
                MatrixD3.Translation(2, 4, 6) *
                MatrixD3.Rotation(Vector3.E2, 45.0 * System.Math.PI / 180.0);

            sceneManager.Scene.Children.Add(node2);

            snapper.IsEnabled = true;

            snapper.TranslatedNodes = new[] { node1 };
            snapper.AutoReset = false;
            snapper.EditorData.Offset = new Vector3(1, 2, 3);

            snapper.OnEnter();

            // Without AutoReset the state machine ends in EndState instead.
            Assert.AreEqual(
                Modelling.Scene.D3.Translator.EndState,
                snapper.StateMachine.State);

            // Here the last row equals the offset (1, 2, 3) itself rather than the sum, while the
            // 45 degree rotation block is kept.
            LorsaRa.Math.LinearAlgebra.Helper.AssertAreEqual(new MatrixD3(
                0.7071, 0, -0.7071, 0,
                0, 1, 0, 0,
                0.7071, 0, 0.7071, 0,
                1, 2, 3, 1), node1.Transformation.ToMatrixD3(), 1E-3);
        }
    }
}
