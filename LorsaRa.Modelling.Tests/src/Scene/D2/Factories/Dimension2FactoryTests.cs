/*
 * Unit tests for Dimension2Factory, which builds Dimension2 nodes from two end points and an
 * outgoing direction, using a state machine driven by editor clicks. The click-driven tests
 * subscribe the factory and a Snapper to a SceneEditorHost from Helper.InitSceneViewer, enable
 * both, then move the cursor and click, checking the state name and the node in the scene after
 * each step. Other tests call AddManipulationNodes on a standalone Dimension2 and check that its
 * three handles sit at its defining points and that moving a handle rewrites the node.
 * ClassInitialize registers resource sets once before any test runs.
 */
using System;
using System.Linq;
using LorsaRa.Common.Collections;
using LorsaRa.Common.StateMachine;
using LorsaRa.Math.LinearAlgebra;
using LorsaRa.Math.LinearAlgebra.Geometry;
using LorsaRa.Math.LinearAlgebra.Geometry.D2;
using LorsaRa.Modelling.Materials;
using LorsaRa.Modelling.Scene.Materials;
using LorsaRa.Modelling.Scene.Nodes;
using LorsaRa.Modelling.Scene.D2;
using LorsaRa.Modelling.Scene.D2.Factories;
using LorsaRa.Modelling.Scene.Nodes.D2;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using LorsaRa.Modelling.Scene;

// ReSharper disable ConvertToLocalFunction
// ReSharper disable ObjectCreationAsStatement

namespace LorsaRa.Modelling.Tests.Scene.D2.Factories
{
    [TestClass]
    public class Dimension2FactoryTests : TestBase
    {
        #region constructor/destructor
        [TestMethod]
        public void Initialization()
        {
            // A fresh factory is idle: it sits in EndState, not BeginState, until it is enabled
            // while subscribed, as the StateMachine test shows.
            Dimension2Factory dimensionFactory = new Dimension2Factory();
            Assert.AreEqual(ObservableWithStateMachine<Vector2>.EndState, dimensionFactory.StateMachine.State);
            // Four states in total; the names BeginState, "SecondPoint", "ThirdPoint" and EndState
            // appear in the tests below.
            Assert.AreEqual(4, dimensionFactory.StateMachine.States.Length);
            Assert.IsNull(dimensionFactory.EditedNode);
            Assert.AreEqual(1, dimensionFactory.FactoryModes.Length);
            Assert.IsNotNull(dimensionFactory.AddNodeToEditor);
            Assert.IsNull(dimensionFactory.Observable);
            Assert.IsFalse(dimensionFactory.AutoReset);
            Assert.IsFalse(dimensionFactory.IsEnabled);
            // Neither material allocator is set by default, so CreateObject cannot produce a node
            // until the caller supplies at least CreateTextMaterial.
            Assert.IsNull(dimensionFactory.CreateMaterial);
            Assert.IsNull(dimensionFactory.CreateTextMaterial);
        }
        #endregion

        #region public methods
        [TestMethod]
        public void CreateObjectWithoutMaterialAllocators()
        {
            Dimension2Factory dimensionFactory = new Dimension2Factory();
            // With no allocators at all, CreateObject yields null rather than throwing.
            Assert.IsNull(dimensionFactory.CreateObject());
        }

        [TestMethod]
        public void CreateObjectWithoutValidTextMaterialAllocator()
        {
            // An allocator that exists but returns null counts as missing: the result is still
            // null, so a non-null text material is required.
            Dimension2Factory dimensionFactory = new Dimension2Factory() { CreateTextMaterial = () => null };
            Assert.IsNull(dimensionFactory.CreateObject());
        }

        [TestMethod]
        public void CreateObject()
        {
            Dimension2Factory dimensionFactory = new Dimension2Factory() { CreateTextMaterial = () => new TextMaterial<Vector2>() };
            Dimension2 n = dimensionFactory.CreateObject() as Dimension2;
            // The surface material is optional: with only the text allocator set, the node is
            // created and Material stays null.
            Assert.IsNull(n.Material);
            Assert.IsNotNull(n.TextMaterial);
            // Any non-null SurfaceMaterial works here; only the presence of Material is checked,
            // so the brush and mesher arguments are arbitrary.
            dimensionFactory.CreateMaterial = () => new SurfaceMaterial<Vector2>(new ColorBrush(Common.Colors.Colors.Coral), new SurfaceMeshParameters<Vector2>(new UniformParametricCurveMesher(1), new UniformParametricSurfaceMesher(1, false), 1));
            n = dimensionFactory.CreateObject() as Dimension2;
            Assert.IsNotNull(n.Material);
            Assert.IsNotNull(n.TextMaterial);
        }

        [TestMethod]
        public void StateMachine()
        {
            // The scene manager is kept so the finished Dimension2 can be found among the scene's
            // children after the clicks.
            Helper.InitSceneViewer(out SceneManager sceneManager, out SceneEditorHost sceneEditor, out _);

            Dimension2Factory dimensionFactory = new Dimension2Factory() { CreateTextMaterial = () => new TextMaterial<Vector2>() };
            Assert.IsTrue(dimensionFactory.Subscribe(sceneEditor));
            Assert.IsNotNull(dimensionFactory.Observable);

            // The Snapper is subscribed and enabled next to the factory in each click-driven test
            // in this class.
            Snapper snapper = new Snapper();
            snapper.Subscribe(sceneEditor);
            snapper.IsEnabled = true;
            dimensionFactory.IsEnabled = true;

            // Enabling a subscribed factory moves it from EndState to BeginState, ready for the
            // first click.
            Assert.AreEqual(ObservableWithStateMachine<Vector2>.BeginState, dimensionFactory.StateMachine.State);

            // first point
            Helper.MoveCursor(sceneEditor, new Vector2(0, 0));
            // Each left click fixes the current cursor position and advances one state:
            // BeginState, then "SecondPoint", then "ThirdPoint".
            sceneEditor.OnSceneViewerMouseLeftButtonClick();
            Assert.AreEqual("SecondPoint", dimensionFactory.StateMachine.State);

            // second point
            Helper.MoveCursor(sceneEditor, new Vector2(0.1, 0));
            sceneEditor.OnSceneViewerMouseLeftButtonClick();
            Assert.AreEqual("ThirdPoint", dimensionFactory.StateMachine.State);

            // third point
            Helper.MoveCursor(sceneEditor, new Vector2(0.1, 0.1));
            sceneEditor.OnSceneViewerMouseLeftButtonClick();
            // Without AutoReset the third click finishes the node, returns the machine to EndState
            // and disables the factory.
            Assert.AreEqual(ObservableWithStateMachine<Vector2>.EndState, dimensionFactory.StateMachine.State);
            Assert.IsFalse(dimensionFactory.IsEnabled);

            // The node was added to the scene by the factory, so it is looked up there rather than
            // through EditedNode, which no longer holds it.
            Dimension2 n = sceneManager.Scene.Children.OfType<Dimension2>().First();
            Math.LinearAlgebra.Helper.AssertAreEqual(new Vector2(0, 0), n.PointA, 1E-12);
            Math.LinearAlgebra.Helper.AssertAreEqual(new Vector2(0.1, 0), n.PointB, 1E-12);
            // Only the part of the third point that is perpendicular to AB is kept: the third
            // point (0.1, 0.1) gives direction (0, 0.1), not an offset from either end point.
            Math.LinearAlgebra.Helper.AssertAreEqual(new Vector2(0, 0.1), n.OutgoingDirection, 1E-12);
            // Value is the text of the measured length: AB of length 0.1 gives "100", and later
            // cases give 141 for about 0.1414 and 224 for about 0.2236, all matching the length
            // times 1000, rounded.
            Assert.AreEqual("100", n.Value);
        }

        [TestMethod]
        public void TextInsideAndInvertTextWillBeUpdatedWhenDrawingThirdPoint()
        {
            Helper.InitSceneViewer(out SceneManager sceneManager, out SceneEditorHost sceneEditor, out _);

            Dimension2Factory factory = new Dimension2Factory() { CreateTextMaterial = () => new TextMaterial<Vector2>() };
            Assert.IsTrue(factory.Subscribe(sceneEditor));
            Assert.IsNotNull(factory.Observable);

            Snapper snapper = new Snapper();
            snapper.Subscribe(sceneEditor);
            snapper.IsEnabled = true;
            factory.IsEnabled = true;
            
            Assert.AreEqual(ObservableWithStateMachine<Vector2>.BeginState, factory.StateMachine.State);

            // first point
            Helper.MoveCursor(sceneEditor, new Vector2(0, 0));
            sceneEditor.OnSceneViewerMouseLeftButtonClick();
            Assert.AreEqual("SecondPoint", factory.StateMachine.State);

            // The node exists in the scene after the first click, so its fields can be watched
            // while the later points are placed.
            Dimension2 n = sceneManager.Scene.Children.OfType<Dimension2>().First();
            Math.LinearAlgebra.Helper.AssertAreEqual(new Vector2(0, 0), n.PointA, 1E-12);
            Math.LinearAlgebra.Helper.AssertAreEqual(new Vector2(0, 0), n.PointB, 1E-12);
            Math.LinearAlgebra.Helper.AssertAreEqual(new Vector2(0, 0), n.OutgoingDirection, 1E-12);
            // After one click both points coincide at (0, 0) and no value text exists yet; Value
            // is only filled once PointB is set.
            Assert.IsNull(n.Value);
            Assert.IsFalse(n.TextInside);
            Assert.IsFalse(n.InvertText);

            // second point
            Helper.MoveCursor(sceneEditor, new Vector2(0.1, 0));
            sceneEditor.OnSceneViewerMouseLeftButtonClick();
            Assert.AreEqual("ThirdPoint", factory.StateMachine.State);

            Math.LinearAlgebra.Helper.AssertAreEqual(new Vector2(0, 0), n.PointA, 1E-12);
            Math.LinearAlgebra.Helper.AssertAreEqual(new Vector2(0.1, 0), n.PointB, 1E-12);
            Math.LinearAlgebra.Helper.AssertAreEqual(new Vector2(0, 0), n.OutgoingDirection, 1E-12);
            Assert.AreEqual("100", n.Value);
            Assert.IsFalse(n.TextInside);
            Assert.IsFalse(n.InvertText);

            // third point test
            Helper.MoveCursor(sceneEditor, new Vector2(0.1, 0.1));
            // Merely moving the cursor in "ThirdPoint" state updates OutgoingDirection and the
            // flags live, without a click.
            Math.LinearAlgebra.Helper.AssertAreEqual(new Vector2(0, 0), n.PointA, 1E-12);
            Math.LinearAlgebra.Helper.AssertAreEqual(new Vector2(0.1, 0), n.PointB, 1E-12);
            Math.LinearAlgebra.Helper.AssertAreEqual(new Vector2(0, 0.1), n.OutgoingDirection, 1E-12);
            Assert.AreEqual("100", n.Value);
            Assert.IsFalse(n.TextInside);
            Assert.IsFalse(n.InvertText);

            // The cursor at (0.2, -0.1) keeps only its perpendicular part, giving (0, -0.1);
            // pointing to the negative side of AB turns both TextInside and InvertText on.
            Helper.MoveCursor(sceneEditor, new Vector2(0.2, -0.1));
            Math.LinearAlgebra.Helper.AssertAreEqual(new Vector2(0, 0), n.PointA, 1E-12);
            Math.LinearAlgebra.Helper.AssertAreEqual(new Vector2(0.1, 0), n.PointB, 1E-12);
            Math.LinearAlgebra.Helper.AssertAreEqual(new Vector2(0,-0.1), n.OutgoingDirection, 1E-12);
            Assert.AreEqual("100", n.Value);
            Assert.IsTrue(n.TextInside);
            Assert.IsTrue(n.InvertText);

            // A cursor lying on the line through A and B has no perpendicular part, so the
            // direction collapses to (0, 0) and both flags return to false.
            Helper.MoveCursor(sceneEditor, new Vector2(-0.1, 0));
            Math.LinearAlgebra.Helper.AssertAreEqual(new Vector2(0, 0), n.PointA, 1E-12);
            Math.LinearAlgebra.Helper.AssertAreEqual(new Vector2(0.1, 0), n.PointB, 1E-12);
            Math.LinearAlgebra.Helper.AssertAreEqual(new Vector2(0, 0), n.OutgoingDirection, 1E-12);
            Assert.AreEqual("100", n.Value);
            Assert.IsFalse(n.TextInside);
            Assert.IsFalse(n.InvertText);
        }

        /// <summary>
        /// Disabling halfway through a drawing must abandon it: the state returns to EndState and
        /// EditedNode is released.
        /// </summary>
        [TestMethod]
        public void DisablingFactoryClearsEditedNode()
        {
            Helper.InitSceneViewer(out SceneManager _, out SceneEditorHost sceneEditor, out _);

            Dimension2Factory dimensionFactory = new Dimension2Factory() { CreateTextMaterial = () => new TextMaterial<Vector2>() };
            Assert.IsTrue(dimensionFactory.Subscribe(sceneEditor));
            Assert.IsNotNull(dimensionFactory.Observable);

            Snapper snapper = new Snapper();
            snapper.Subscribe(sceneEditor);
            snapper.IsEnabled = true;

            dimensionFactory.IsEnabled = true;

            Assert.AreEqual(ObservableWithStateMachine<Vector2>.BeginState, dimensionFactory.StateMachine.State);
            
            // first point
            sceneEditor.CursorPositionOnViewportWithoutSnap = new Vector2(100, 100);
            sceneEditor.OnSceneViewerMouseLeftButtonClick();
            Assert.AreEqual("SecondPoint", dimensionFactory.StateMachine.State);

            dimensionFactory.IsEnabled = false;
            Assert.AreEqual(ObservableWithStateMachine<Vector2>.EndState, dimensionFactory.StateMachine.State);
            Assert.IsNull(dimensionFactory.EditedNode);
        }

        /// <summary>
        /// Same as above but with AutoReset on, showing that turning the factory off still ends in
        /// EndState instead of restarting at BeginState.
        /// </summary>
        [TestMethod]
        public void DisablingWithAutoResetFactoryClearsEditedNode()
        {
            Helper.InitSceneViewer(out SceneManager sceneManager, out SceneEditorHost sceneEditor, out _);

            Dimension2Factory dimensionFactory = new Dimension2Factory() { CreateTextMaterial = () => new TextMaterial<Vector2>() };
            dimensionFactory.AutoReset = true;
            Assert.IsTrue(dimensionFactory.Subscribe(sceneEditor));
            Assert.IsNotNull(dimensionFactory.Observable);

            Snapper snapper = new Snapper();
            snapper.Subscribe(sceneEditor);
            snapper.IsEnabled = true;
            dimensionFactory.IsEnabled = true;

            Assert.AreEqual(ObservableWithStateMachine<Vector2>.BeginState, dimensionFactory.StateMachine.State);
            
            // first point
            sceneEditor.CursorPositionOnViewportWithoutSnap = new Vector2(100, 100);
            sceneEditor.OnSceneViewerMouseLeftButtonClick();
            Assert.AreEqual("SecondPoint", dimensionFactory.StateMachine.State);

            dimensionFactory.IsEnabled = false;
            Assert.AreEqual(ObservableWithStateMachine<Vector2>.EndState, dimensionFactory.StateMachine.State);
            Assert.IsNull(dimensionFactory.EditedNode);
        }

        /// <summary>
        /// With AutoReset the factory starts a new dimension after each one it finishes instead of
        /// switching itself off.
        /// </summary>
        [TestMethod]
        public void PolylineNodeFactoryStateMachineWithAutoReset()
        {
            Helper.InitSceneViewer(out SceneManager sceneManager, out SceneEditorHost sceneEditor, out _);

            Dimension2Factory dimensionFactory = new Dimension2Factory() { CreateTextMaterial = () => new TextMaterial<Vector2>() };
            dimensionFactory.AutoReset = true;
            Assert.IsTrue(dimensionFactory.Subscribe(sceneEditor));
            Assert.IsNotNull(dimensionFactory.Observable);

            Snapper snapper = new Snapper();
            snapper.Subscribe(sceneEditor);
            snapper.IsEnabled = true;
            dimensionFactory.IsEnabled = true;

            // One child exists before drawing; the final count of two shows exactly one Dimension2
            // was added by the whole sequence.
            Assert.AreEqual(1, sceneManager.Scene.Children.Count);

            int changeCount = 0;
            // Counts PropertyChanged notifications of the state machine, one per state change
            // observed here.
            dimensionFactory.StateMachine.PropertyChanged += (s, e) => ++changeCount;

            Assert.AreEqual(ObservableWithStateMachine<Vector2>.BeginState, dimensionFactory.StateMachine.State);

            // begin state -> second point
            Helper.MoveCursor(sceneEditor, new Vector2(0.1, 0));
            sceneEditor.OnSceneViewerMouseLeftButtonClick();
            Assert.AreEqual("SecondPoint", dimensionFactory.StateMachine.State);
            Assert.AreEqual(1, changeCount);

            // second point -> third point
            Helper.MoveCursor(sceneEditor, new Vector2(0, 0.1));
            sceneEditor.OnSceneViewerMouseLeftButtonClick();
            Assert.AreEqual("ThirdPoint", dimensionFactory.StateMachine.State);
            Assert.AreEqual(2, changeCount);

            // third point -> begin state
            ISceneNode<Vector2> n = dimensionFactory.EditedNode;
            // The third click is made at the cursor left by the second move, (0, 0.1); its
            // position is not checked.
            sceneEditor.OnSceneViewerMouseLeftButtonClick();
            // AutoReset hands over a new EditedNode, so the finished node is no longer the one
            // being edited.
            Assert.AreNotEqual(n, dimensionFactory.EditedNode);
            Assert.AreEqual(ObservableWithStateMachine<Vector2>.BeginState, dimensionFactory.StateMachine.State);
            Assert.IsTrue(dimensionFactory.IsEnabled);
            // The finishing click raises two notifications, bringing the total from 2 to 4, and
            // ends in BeginState with the factory still enabled.
            Assert.AreEqual(4, changeCount);

            Assert.AreEqual(2, sceneManager.Scene.Children.Count);
        }

        /// <summary>
        /// A dimension has a fixed set of points, and RemovePoint returns false for all of them.
        /// </summary>
        [TestMethod]
        public void RemovePoint()
        {
            Helper.InitSceneViewer(out SceneManager sceneManager, out SceneEditorHost sceneEditor, out RenderWindow<Vector2> _);

            Dimension2Factory dimensionFactory = new Dimension2Factory() { CreateTextMaterial = () => new TextMaterial<Vector2>() };
            dimensionFactory.ManipulationNodeTemplate = new SceneNode<Vector2>();
            Assert.IsTrue(dimensionFactory.Subscribe(sceneEditor));
            Dimension2 n = new Dimension2(new TextMaterial<Vector2>()) { PointA = new Vector2(0, 0), PointB = new Vector2(0.1, 0), OutgoingDirection = new Vector2(0, 0.1) };
            Assert.IsTrue(dimensionFactory.AddManipulationNodes(n));
            // Manipulation nodes are added directly under the root and are recognised by
            // IsFactoryManipulationNode.
            ISceneNode<Vector2>[] manipulationNodes = sceneManager.Root.Children.Where(child => child.IsFactoryManipulationNode()).ToArray();
            // False for a node the factory never created, false for each of the dimension's
            // handles, and false again for a handle already tried.
            Assert.IsFalse(dimensionFactory.RemovePoint(new SceneNode<Vector2>()));
            foreach (ISceneNode<Vector2> node in manipulationNodes)
                Assert.IsFalse(dimensionFactory.RemovePoint(node));
            Assert.IsFalse(dimensionFactory.RemovePoint(manipulationNodes[0]));
        }

        /// <summary>
        /// Checks where the three handles are placed for A (0, 0), B (0.1, 0) and direction (0,
        /// 0.1).
        /// </summary>
        [TestMethod]
        public void AddManipulationNodes()
        {
            Helper.InitSceneViewer(out SceneManager sceneManager, out SceneEditorHost sceneEditor, out RenderWindow<Vector2> _);


            Dimension2Factory dimensionFactory = new Dimension2Factory() { CreateTextMaterial = () => new TextMaterial<Vector2>() };
            // A template node is set before AddManipulationNodes in every test that calls it.
            dimensionFactory.ManipulationNodeTemplate = new SceneNode<Vector2>();
            Assert.IsTrue(dimensionFactory.Subscribe(sceneEditor));
            Dimension2 n = new Dimension2(new TextMaterial<Vector2>()) { PointA = new Vector2(0, 0), PointB = new Vector2(0.1, 0), OutgoingDirection = new Vector2(0, 0.1) };
            Assert.IsTrue(dimensionFactory.AddManipulationNodes(n));
            ISceneNode<Vector2>[] nodes = sceneManager.Root.Children.Where(child => child.IsFactoryManipulationNode()).ToArray();
            Assert.AreEqual(3, nodes.Length);
            Math.LinearAlgebra.Helper.AssertAreEqual(new Vector2(0, 0), nodes[0].GlobalTransformation.ToMatrixD2().Offset, 1E-6);
            Math.LinearAlgebra.Helper.AssertAreEqual(new Vector2(0.1, 0), nodes[1].GlobalTransformation.ToMatrixD2().Offset, 1E-6);
            // The third handle sits at the midpoint of AB plus the outgoing direction: (0.05, 0) +
            // (0, 0.1) = (0.05, 0.1).
            Math.LinearAlgebra.Helper.AssertAreEqual(new Vector2(0.05, 0.1), nodes[2].GlobalTransformation.ToMatrixD2().Offset, 1E-6);
        }

        /// <summary>
        /// Moving a handle rewrites the dimension; Transform shifts a handle relative to its
        /// current place, while assigning Transformation sets its place outright.
        /// </summary>
        [TestMethod]
        public void ManipulationNodeMoved()
        {
            Helper.InitSceneViewer(out SceneManager sceneManager, out SceneEditorHost sceneEditor, out RenderWindow<Vector2> _);

            Dimension2Factory dimensionFactory = new Dimension2Factory() { CreateTextMaterial = () => new TextMaterial<Vector2>() };
            dimensionFactory.ManipulationNodeTemplate = new SceneNode<Vector2>();
            Assert.IsTrue(dimensionFactory.Subscribe(sceneEditor));
            Dimension2 n = new Dimension2(new TextMaterial<Vector2>()) { PointA = new Vector2(0, 0), PointB = new Vector2(0.1, 0), OutgoingDirection = new Vector2(0, 0.1) };
            Assert.IsTrue(dimensionFactory.AddManipulationNodes(n));
            ISceneNode<Vector2>[] nodes = sceneManager.Root.Children.Where(child => child.IsFactoryManipulationNode()).ToArray();

            // Moving A by (0, 0.1) gives A = (0, 0.1), and AB becomes (0.1, -0.1).
            nodes[0].Transform(MatrixD2.Translation(0, 0.1));
            Math.LinearAlgebra.Helper.AssertAreEqual(new Vector2(0, 0.1), n.PointA, 1E-4);
            Math.LinearAlgebra.Helper.AssertAreEqual(new Vector2(0.1, 0), n.PointB, 1E-4);
            // The direction keeps its length of 0.1 but turns to stay perpendicular to the new AB:
            // the unit normal (0.7071, 0.7071) times 0.1.
            Math.LinearAlgebra.Helper.AssertAreEqual(new Vector2(0.0707, 0.0707), n.OutgoingDirection, 1E-4);
            Assert.IsTrue(n.TextInside);
            Assert.IsTrue(n.InvertText);
            Assert.AreEqual("141", n.Value);

            nodes[1].Transform(MatrixD2.Translation(0, -0.1));
            Math.LinearAlgebra.Helper.AssertAreEqual(new Vector2(0, 0.1), n.PointA, 1E-4);
            Math.LinearAlgebra.Helper.AssertAreEqual(new Vector2(0.1, -0.1), n.PointB, 1E-4);
            // B moves to (0.1, -0.2 relative to A): AB = (0.1, -0.2), unit normal about (0.894,
            // 0.447), times the kept length 0.1 gives (0.0894, 0.0447); the length becomes about
            // 0.2236, shown as "224".
            Math.LinearAlgebra.Helper.AssertAreEqual(new Vector2(0.0894, 0.0447), n.OutgoingDirection, 1E-4);
            Assert.IsTrue(n.TextInside);
            Assert.IsTrue(n.InvertText);
            Assert.AreEqual("224", n.Value);


            // The third handle was at the midpoint (0.05, 0) plus (0.0894, 0.0447); shifting it by
            // (0.1, 0.1) puts it at about (0.2394, 0.1447).
            nodes[2].Transform(MatrixD2.Translation(0.1, 0.1));
            Math.LinearAlgebra.Helper.AssertAreEqual(new Vector2(0, 0.1), n.PointA, 1E-4);
            Math.LinearAlgebra.Helper.AssertAreEqual(new Vector2(0.1, -0.1), n.PointB, 1E-4);
            // The offset (0.1894, 0.1447) from the midpoint is projected onto the normal (0.894,
            // 0.447), giving about 0.234 along it, so the direction is (0.2094, 0.1047) and the
            // length stays "224".
            Math.LinearAlgebra.Helper.AssertAreEqual(new Vector2(0.2094, 0.1047), n.OutgoingDirection, 1E-4);
            Assert.IsTrue(n.TextInside);
            Assert.IsTrue(n.InvertText);
            Assert.AreEqual("224", n.Value);

            // Handles are reset in order A, B, third; the third handle's position is then measured
            // against the restored AB with midpoint (0.05, 0).
            nodes[0].Transformation = MatrixD2.Translation(0, 0);
            nodes[1].Transformation = MatrixD2.Translation(0.1, 0);
            nodes[2].Transformation = MatrixD2.Translation(0.2, 0.1);
            Math.LinearAlgebra.Helper.AssertAreEqual(new Vector2(0, 0), n.PointA, 1E-4);
            Math.LinearAlgebra.Helper.AssertAreEqual(new Vector2(0.1, 0), n.PointB, 1E-4);
            // The offset (0.15, 0.1) from the midpoint keeps only its perpendicular part, so the
            // direction is (0, 0.1) and both flags are false again.
            Math.LinearAlgebra.Helper.AssertAreEqual(new Vector2(0, 0.1), n.OutgoingDirection, 1E-4);
            Assert.AreEqual("100", n.Value);
            Assert.IsFalse(n.TextInside);
            Assert.IsFalse(n.InvertText);

            // The offset (-0.05, -0.1) keeps only (0, -0.1); a direction to the negative side of
            // AB sets both TextInside and InvertText.
            nodes[2].Transformation = MatrixD2.Translation(0, -0.1);
            Math.LinearAlgebra.Helper.AssertAreEqual(new Vector2(0, 0), n.PointA, 1E-4);
            Math.LinearAlgebra.Helper.AssertAreEqual(new Vector2(0.1, 0), n.PointB, 1E-4);
            Math.LinearAlgebra.Helper.AssertAreEqual(new Vector2(0, -0.1), n.OutgoingDirection, 1E-4);
            Assert.AreEqual("100", n.Value);
            Assert.IsTrue(n.TextInside);
            Assert.IsTrue(n.InvertText);

            // The offset (-0.15, 0) lies along AB, so the direction becomes zero and both flags
            // fall back to false.
            nodes[2].Transformation = MatrixD2.Translation(-0.1, 0);
            Math.LinearAlgebra.Helper.AssertAreEqual(new Vector2(0, 0), n.PointA, 1E-4);
            Math.LinearAlgebra.Helper.AssertAreEqual(new Vector2(0.1, 0), n.PointB, 1E-4);
            Math.LinearAlgebra.Helper.AssertAreEqual(new Vector2(0, 0), n.OutgoingDirection, 1E-4);
            Assert.AreEqual("100", n.Value);
            Assert.IsFalse(n.TextInside);
            Assert.IsFalse(n.InvertText);
        }

        /// <summary>
        /// AddPoint adds nothing to a dimension built by this factory.
        /// </summary>
        [TestMethod]
        public void AddPoint()
        {
            Helper.InitSceneViewer(out SceneManager sceneManager, out SceneEditorHost sceneEditor, out RenderWindow<Vector2> _);

            Dimension2Factory dimensionFactory = new Dimension2Factory() { CreateTextMaterial = () => new TextMaterial<Vector2>() };
            dimensionFactory.ManipulationNodeTemplate = new SceneNode<Vector2>();
            Assert.IsTrue(dimensionFactory.Subscribe(sceneEditor));
            Dimension2 n = new Dimension2(new TextMaterial<Vector2>()) { PointA = new Vector2(0, 0), PointB = new Vector2(0.1, 0), OutgoingDirection = new Vector2(0, 0.1) };
            Assert.IsTrue(dimensionFactory.AddManipulationNodes(n));
            sceneManager.Root.Children.Where(child => child.IsFactoryManipulationNode()).ToArray();
            // AddPoint returns false for a node the factory does not know, with null as the second
            // argument.
            Assert.IsFalse(dimensionFactory.AddPoint(new SceneNode<Vector2>(), null));
        }

        #endregion

        #region MSTest attributes
        /// <summary>
        /// Runs once before any test in the class.
        /// </summary>
        [ClassInitialize]
        public static void InitResources(TestContext context)
        {
            // Resource sets from the Common, Math and Modelling assemblies are registered so that
            // resource-backed strings those libraries use can be resolved during the tests.
            LorsaRa.Common.Collections.ResourceValue<string>.AddResourceSet(Common.Properties.Resources.ResourceManager);
            LorsaRa.Common.Collections.ResourceValue<string>.AddResourceSet(Math.Properties.Resources.ResourceManager);
            LorsaRa.Common.Collections.ResourceValue<string>.AddResourceSet(Modelling.Properties.Resources.ResourceManager);
        }
        #endregion
    }
}
