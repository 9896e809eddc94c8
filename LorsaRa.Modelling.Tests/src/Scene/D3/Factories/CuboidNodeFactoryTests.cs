/*
 * Tests CuboidNodeFactory, which builds a cuboid scene node from mouse clicks in a 3D scene editor
 * and resizes existing cuboids through draggable manipulation nodes. Most tests follow the same
 * order: create the editor with Helper.InitSceneEditor3D, subscribe the factory and a Snapper to
 * the host, enable both, then drive the state machine by setting the cursor's viewport position
 * and simulating left clicks, and finish by typing a Height and calling OnEnter. The assertions
 * cover the state sequence for each FactoryMode, which EditorData properties are editable in each
 * state, the resulting HalfSize and bounding box, and the node added to the scene. The
 * manipulation tests instead attach handles to a prebuilt node and move them one at a time,
 * checking how HalfSize and the node's offset change while the geometry's own offset stays at
 * zero.
 */
using System.Linq;
using LorsaRa.Math.LinearAlgebra;
using LorsaRa.Math.LinearAlgebra.Geometry;
using LorsaRa.Math.LinearAlgebra.Geometry.D3;
using LorsaRa.Modelling.Scene.D3;
using LorsaRa.Modelling.Scene.D3.Factories;
using LorsaRa.Modelling.Scene.Factories;
using LorsaRa.Modelling.Scene.Nodes.D3;
using Microsoft.VisualStudio.TestTools.UnitTesting;

namespace LorsaRa.Modelling.Tests.Scene.D3.Factories
{
    /// <summary>
    /// The class has no fields, so each test builds its own editor, factory and nodes and shares no
    /// state with the others.
    /// </summary>
    [TestClass]
    public class CuboidNodeFactoryTests : TestBase
    {
        /// <summary>
        /// Hands a freshly constructed, unsubscribed factory to the shared helper, which performs
        /// all the default-value checks.
        /// </summary>
        [TestMethod]
        public void Initialization()
        {
            Helper.AssertDefaultFactoryValues<Cuboid, Vector3>(
                new CuboidNodeFactory(),
                Modelling.Scene.ObservableWithStateMachine<Vector3>.EndState, 4, 2);
        }

        /// <summary>
        /// Switching ActiveFactoryMode rebuilds the state list and resets the current state. After
        /// one click the machine is at SecondPoint, and after the switch to TwoEdgesMode it is back
        /// at BeginState.
        /// </summary>
        [TestMethod]
        public void ActiveModeSetsStates()
        {
            Helper.InitSceneEditor3D(out var sceneManager, out var sceneEditorHost, out _);
            var factory = new CuboidNodeFactory();
            Assert.IsTrue(factory.Subscribe(sceneEditorHost));
            Assert.IsNotNull(factory.Observable);

            // A Snapper is subscribed to the same host and enabled before the factory, as in the
            // other click-driven tests.
            var snapper = new Snapper();
            snapper.Subscribe(sceneEditorHost);

            // Recorded before any click, so the final assertion can show that cancelling partway
            // through construction adds nothing to the scene.
            int childCountBeforeCreation = sceneManager.Scene.Children.Count;

            snapper.IsEnabled = true;
            factory.IsEnabled = true;

            // The default mode needs only one intermediate point before Height, so the list has
            // four entries.
            var states = factory.StateMachine.States;
            Assert.AreEqual(4, states.Length);
            Assert.AreEqual(Modelling.Scene.ObservableWithStateMachine<Vector3>.BeginState, states[0]);
            Assert.AreEqual("SecondPoint", states[1]);
            Assert.AreEqual("Height", states[2]);
            Assert.AreEqual(Modelling.Scene.ObservableWithStateMachine<Vector3>.EndState, states[3]);

            // state machine set to "SecondPoint"
            sceneEditorHost.OnSceneViewerMouseLeftButtonClick();
            // One left click, with no cursor position set, places the first point and moves the
            // machine to SecondPoint.
            Assert.AreEqual(states[1], factory.StateMachine.State);

            // change active factory mode
            factory.ActiveFactoryMode = FactoryMode.TwoEdgesMode;

            // States has to be read again after the mode switch. The TwoEdgesMode list inserts
            // ThirdPoint between SecondPoint and Height.
            states = factory.StateMachine.States;
            Assert.AreEqual(5, states.Length);
            Assert.AreEqual(Modelling.Scene.ObservableWithStateMachine<Vector3>.BeginState, states[0]);
            Assert.AreEqual("SecondPoint", states[1]);
            Assert.AreEqual("ThirdPoint", states[2]);
            Assert.AreEqual("Height", states[3]);
            Assert.AreEqual(Modelling.Scene.ObservableWithStateMachine<Vector3>.EndState, states[4]);

            // change state machine, so that the current state does not exist in the new mode
            Assert.AreEqual(Modelling.Scene.ObservableWithStateMachine<Vector3>.BeginState, factory.StateMachine.State);

            // factory is not affected
            Assert.IsTrue(factory.IsEnabled);
            // The enabled check just above shows the mode switch left the factory enabled, so it
            // is OnCancel that disables it here.
            factory.OnCancel();
            Assert.IsFalse(factory.IsEnabled);

            // and no new node is added to the scene
            Assert.AreEqual(childCountBeforeCreation, sceneManager.Scene.Children.Count);
        }

        /// <summary>
        /// Walks the default two-corner mode from start to finish. At each step it checks the
        /// editable properties, then the working plane, then the created cuboid.
        /// </summary>
        [TestMethod]
        public void TwoCornersModeStateMachine()
        {
            Helper.InitSceneEditor3D(out var sceneManager, out var sceneEditorHost, out _);
            // The scene root is translated by (1, 1, 1) before the factory is created, so the
            // results are checked under a non-identity scene transform.
            sceneManager.Scene.Transform(MatrixD3.Translation(1, 1, 1));
            CuboidNodeFactory factory = new CuboidNodeFactory();

            Assert.IsTrue(factory.Subscribe(sceneEditorHost));
            Assert.IsNotNull(factory.Observable);

            Snapper snapper = new Snapper();
            snapper.Subscribe(sceneEditorHost);

            snapper.IsEnabled = true;
            factory.IsEnabled = true;

            // Before the first click only Position can be edited and the factory cannot finish,
            // yet Message already holds a prompt.
            Assert.AreEqual(Modelling.Scene.ObservableWithStateMachine<Vector3>.BeginState, factory.StateMachine.State);
            Assert.IsFalse(factory.OnCanFinish());
            Assert.IsFalse(string.IsNullOrEmpty(factory.Message));
            Assert.AreEqual(1, factory.AvailableProperties.Count());
            Assert.IsTrue(factory.AvailableProperties.Any(p => p.Name == "EditorData.Position"));

            // first point
            sceneEditorHost.CursorPositionOnViewportWithoutSnap = new Vector2(100, 100);
            // Width stays 0 until a first point has been placed.
            Assert.AreEqual(0, factory.EditorData.Width, 1e-12);
            sceneEditorHost.OnSceneViewerMouseLeftButtonClick();

            Assert.AreEqual("SecondPoint", factory.StateMachine.State);
            Assert.IsFalse(factory.OnCanFinish());
            Assert.IsFalse(string.IsNullOrEmpty(factory.Message));
            // In this mode both footprint sides are editable from the SecondPoint state.
            // TwoEdgesMode differs: it exposes Depth only at ThirdPoint.
            Assert.AreEqual(3, factory.AvailableProperties.Count());
            Assert.IsTrue(factory.AvailableProperties.Any(p => p.Name == "EditorData.Width"));
            Assert.IsTrue(factory.AvailableProperties.Any(p => p.Name == "EditorData.Depth"));
            Assert.IsTrue(factory.AvailableProperties.Any(p => p.Name == "EditorData.Position"));

            // second point
            sceneEditorHost.CursorPositionOnViewportWithoutSnap = new Vector2(200, 200);

            // Moving the cursor alone updates the preview: Width and Depth are derived from the
            // hovered second point before it is clicked. The factory still cannot finish because
            // Height is missing.
            Assert.IsFalse(factory.OnCanFinish());
            Assert.AreEqual(0.9, factory.EditorData.Width, 1e-12);
            Assert.AreEqual(0.8, factory.EditorData.Depth, 1e-12);

            sceneEditorHost.OnSceneViewerMouseLeftButtonClick();

            // The second click moves to Height, where EditorData.Height is the only editable
            // property.
            Assert.AreEqual("Height", factory.StateMachine.State);
            Assert.IsFalse(string.IsNullOrEmpty(factory.Message));
            Assert.AreEqual(1, factory.AvailableProperties.Count());
            Assert.IsTrue(factory.AvailableProperties.Any(p => p.Name == "EditorData.Height"));

            // working plane is set correctly
            Assert.IsTrue(sceneEditorHost.WorkingPlane.Geometry is Modelling.WorkingPlane.D3.Line);
            // In the Height state the working plane becomes a Line. Its start is the same point
            // that CursorPositionRelativeToCreatedNode returns.
            Math.LinearAlgebra.Helper.AssertAreEqual(
                factory.CursorPositionRelativeToCreatedNode(),
                ((Line) sceneEditorHost.WorkingPlane.Geometry).Start, 1e-12);

            // factory is not valid
            Assert.IsFalse(factory.OnCanFinish());

            // height
            factory.EditorData.Height = 1;
            // Setting Height to 1 directly through EditorData is enough to make the factory
            // finishable; no third click is needed.
            Assert.IsTrue(factory.OnCanFinish());

            // OnEnter completes the cuboid, moves the machine to EndState and adds the node to the
            // scene.
            factory.OnEnter();

            Assert.AreEqual(Modelling.Scene.ObservableWithStateMachine<Vector3>.EndState, factory.StateMachine.State);

            // First throws if no scene child holds Cuboid geometry, which fails the test when
            // OnEnter added nothing.
            var cuboidNode = sceneManager.Scene.Children.Where(
                n => (n as Modelling.Scene.Nodes.IGeometryNode<Vector3>)?.Geometry is Cuboid).First() as Modelling.Scene.Nodes.IGeometryNode<Vector3>;
            Assert.IsNotNull(cuboidNode);
            var cuboid = cuboidNode.Geometry as Cuboid;
            Math.LinearAlgebra.Helper.AssertAreEqual(new Vector3(-3.75, 0.5, -2.1), cuboidNode.GlobalBoundingBox.Position, 1e-12);
            // Each HalfSize component is half of an edited extent: 0.9 / 2 = 0.45, Height 1 / 2 =
            // 0.5, and 0.8 / 2 = 0.4. The bounding box position's y of 0.5 above also equals
            // Height / 2.
            Math.LinearAlgebra.Helper.AssertAreEqual(new Vector3(0.9 / 2, 0.5, 0.8 / 2), (Vector3) cuboid.HalfSize, 1e-12);
        }

        /// <summary>
        /// Same walk for TwoEdgesMode: the second point sets Width, the third point sets Depth, and
        /// then Height is typed.
        /// </summary>
        [TestMethod]
        public void TwoEdgesModeStateMachine()
        {
            Helper.InitSceneEditor3D(out var sceneManager, out var sceneEditorHost, out _);

            var factory = new CuboidNodeFactory();
            // Here the mode is chosen before Subscribe, whereas ActiveModeSetsStates switches it
            // after a click.
            factory.ActiveFactoryMode = FactoryMode.TwoEdgesMode;
            Assert.IsTrue(factory.Subscribe(sceneEditorHost));
            Assert.IsNotNull(factory.Observable);

            Snapper snapper = new Snapper();
            snapper.Subscribe(sceneEditorHost);

            snapper.IsEnabled = true;
            factory.IsEnabled = true;

            Assert.AreEqual(Modelling.Scene.ObservableWithStateMachine<Vector3>.BeginState, factory.StateMachine.State);
            Assert.IsFalse(factory.OnCanFinish());
            Assert.IsFalse(string.IsNullOrEmpty(factory.Message));
            Assert.AreEqual(1, factory.AvailableProperties.Count());
            Assert.IsTrue(factory.AvailableProperties.Any(p => p.Name == "EditorData.Position"));

            // first point
            sceneEditorHost.CursorPositionOnViewportWithoutSnap = new Vector2(100, 100);
            Assert.AreEqual(0, factory.EditorData.Width, 1e-12);
            sceneEditorHost.OnSceneViewerMouseLeftButtonClick();

            Assert.AreEqual("SecondPoint", factory.StateMachine.State);
            Assert.IsFalse(factory.OnCanFinish());
            Assert.IsFalse(string.IsNullOrEmpty(factory.Message));
            // In this mode SecondPoint exposes only Width and Position; Depth waits for
            // ThirdPoint.
            Assert.AreEqual(2, factory.AvailableProperties.Count());
            Assert.IsTrue(factory.AvailableProperties.Any(p => p.Name == "EditorData.Width"));
            Assert.IsTrue(factory.AvailableProperties.Any(p => p.Name == "EditorData.Position"));

            // second point
            sceneEditorHost.CursorPositionOnViewportWithoutSnap = new Vector2(200, 200);
            // Width is already computed from the hovered second point before the click, which is
            // why it is checked here rather than after the click.
            Assert.AreEqual(1.2041594578792299, factory.EditorData.Width, 1e-12);
            sceneEditorHost.OnSceneViewerMouseLeftButtonClick();

            Assert.AreEqual("ThirdPoint", factory.StateMachine.State);
            Assert.IsFalse(factory.OnCanFinish());
            Assert.IsFalse(string.IsNullOrEmpty(factory.Message));
            Assert.AreEqual(2, factory.AvailableProperties.Count());
            // ThirdPoint swaps Width for Depth, so two properties are still editable.
            Assert.IsTrue(factory.AvailableProperties.Any(p => p.Name == "EditorData.Depth"));
            Assert.IsTrue(factory.AvailableProperties.Any(p => p.Name == "EditorData.Position"));

            // third point
            sceneEditorHost.CursorPositionOnViewportWithoutSnap = new Vector2(300, 400);
            // Depth likewise follows the hovered third point before it is clicked.
            Assert.AreEqual(0.7391047706982857, factory.EditorData.Depth, 1e-12);
            sceneEditorHost.OnSceneViewerMouseLeftButtonClick();

            Assert.AreEqual("Height", factory.StateMachine.State);
            Assert.IsFalse(factory.OnCanFinish());
            Assert.IsFalse(string.IsNullOrEmpty(factory.Message));
            Assert.AreEqual(1, factory.AvailableProperties.Count());
            Assert.IsTrue(factory.AvailableProperties.Any(p => p.Name == "EditorData.Height"));

            // working plane is set correctly
            Assert.IsTrue(sceneEditorHost.WorkingPlane.Geometry is Modelling.WorkingPlane.D3.Line);
            // Unlike the two-corner test, the Line start is compared with a fixed vector rather
            // than with CursorPositionRelativeToCreatedNode.
            Math.LinearAlgebra.Helper.AssertAreEqual(
                new Vector3(-3.7910344827586204, 0, -1.1475862068965519),
                ((Line) sceneEditorHost.WorkingPlane.Geometry).Start, 1e-12);

            // height
            factory.EditorData.Height = 1;
            // As in the two-corner test, typing Height makes the factory finishable without
            // another click.
            Assert.IsTrue(factory.OnCanFinish());

            factory.OnEnter();

            Assert.AreEqual(Modelling.Scene.ObservableWithStateMachine<Vector3>.EndState, factory.StateMachine.State);

            var cuboidNode = sceneManager.Scene.Children.Where(
                n => (n as Modelling.Scene.Nodes.IGeometryNode<Vector3>)?.Geometry is Cuboid).First() as Modelling.Scene.Nodes.IGeometryNode<Vector3>;
            Assert.IsNotNull(cuboidNode);
            var cuboid = cuboidNode.Geometry as Cuboid;
            // The expected values here are rounded to three or four decimals, so the tolerance is
            // 0.001 instead of 1e-12.
            Math.LinearAlgebra.Helper.AssertAreEqual(
                new Vector3(-3.995, 0.5, -1.8238),
                cuboidNode.GlobalBoundingBox.Position, 0.001);
            // The half-sizes are the edited values halved: 1.20416 / 2 ≈ 0.602, 1 / 2 = 0.5, and
            // 0.73910 / 2 ≈ 0.369.
            Math.LinearAlgebra.Helper.AssertAreEqual(new Vector3(0.602, 0.5, 0.369), (Vector3) cuboid.HalfSize, 0.001);
        }

        [TestMethod]
        public void DisablingFactoryClearsEditedNode()
        {
            Helper.AssertNodeFactoryDisablingFactoryClearsEditedNode<Cuboid>(new CuboidNodeFactory());
        }

        /// <summary>
        /// Builds two cuboids back to back with one enabled factory. PropertyChanged on the state
        /// machine is used to count the transitions.
        /// </summary>
        [TestMethod]
        public void StateMachineWithAutoReset()
        {
            Helper.InitSceneEditor3D(out var sceneManager, out var sceneEditorHost, out _);
            var factory = new CuboidNodeFactory();
            // AutoReset is set before subscribing. With it, OnEnter ends in BeginState with a new
            // EditedNode instead of stopping at EndState.
            factory.AutoReset = true;
            Assert.IsTrue(factory.Subscribe(sceneEditorHost));
            Assert.IsNotNull(factory.Observable);

            var snapper = new Snapper();
            snapper.Subscribe(sceneEditorHost);

            snapper.IsEnabled = true;
            factory.IsEnabled = true;

            // The scene starts with one child, so the final count of 3 means each of the two
            // OnEnter calls added exactly one node.
            Assert.AreEqual(1, sceneManager.Scene.Children.Count);

            // The state machine is cast to NotifyPropertyChange to reach its PropertyChanged
            // event. The counts asserted below expect one event per state transition.
            int changeCount = 0;
            ((Common.Events.NotifyPropertyChange) factory.StateMachine).PropertyChanged += (s, e) => ++changeCount;
            Assert.AreEqual(Modelling.Scene.ObservableWithStateMachine<Vector3>.BeginState, factory.StateMachine.State);

            // first point
            sceneEditorHost.CursorPositionOnViewportWithoutSnap = new Vector2(100, 100);
            sceneEditorHost.OnSceneViewerMouseLeftButtonClick();
            Assert.AreEqual("SecondPoint", factory.StateMachine.State);
            Assert.AreEqual(1, changeCount);

            // second point
            sceneEditorHost.CursorPositionOnViewportWithoutSnap = new Vector2(200, 200);
            sceneEditorHost.OnSceneViewerMouseLeftButtonClick();
            Assert.AreEqual("Height", factory.StateMachine.State);

            // Kept so the test can show that the reset replaces EditedNode with a fresh instance
            // instead of reusing the finished one.
            var node1 = factory.EditedNode;
            // height
            factory.EditorData.Height = 1;
            factory.OnEnter();

            // 3 changes from the 2 points and height + another 1, because of the reset of the factory
            Assert.AreEqual(4, changeCount);

            // new node created after reset of the factory
            Assert.AreNotEqual(node1, factory.EditedNode);
            Assert.AreEqual(Modelling.Scene.ObservableWithStateMachine<Vector3>.BeginState, factory.StateMachine.State);

            // Create another node
            sceneEditorHost.CursorPositionOnViewportWithoutSnap = new Vector2(100, 300);
            sceneEditorHost.OnSceneViewerMouseLeftButtonClick();
            Assert.AreEqual("SecondPoint", factory.StateMachine.State);
            // The counter is not reset between runs, so the second run's first click brings it
            // from 4 to 5.
            Assert.AreEqual(5, changeCount);

            // second point
            sceneEditorHost.CursorPositionOnViewportWithoutSnap = new Vector2(250, 350);
            sceneEditorHost.OnSceneViewerMouseLeftButtonClick();
            Assert.AreEqual("Height", factory.StateMachine.State);

            // height
            factory.EditorData.Height = 1;
            factory.OnEnter();

            // factory is still enabled
            Assert.IsTrue(factory.IsEnabled);

            // 3 changes from the 2 points and height + another 1, because of the reset of the factory
            Assert.AreEqual(8, changeCount);
            Assert.AreEqual(3, sceneManager.Scene.Children.Count);
        }

        /// <summary>
        /// The shared helper asserts that removing a point is rejected, using a fresh factory and
        /// Cuboid(1, 2, 3).
        /// </summary>
        [TestMethod]
        public void RemovePoint()
        {
            Helper.AssertRemovePointIsNotSupported(
                new CuboidNodeFactory(), new Cuboid(1, 2, 3));
        }

        /// <summary>
        /// AddPoint has to return false for each of the three nodes tried: an unrelated scene node,
        /// one of the factory's own handles, and the cuboid node itself.
        /// </summary>
        [TestMethod]
        public void AddPoint()
        {
            Helper.InitSceneEditor3D(out var sceneManager, out var sceneEditorHost, out _);
            var factory = new CuboidNodeFactory();

            // add manipulation nodes
            factory.ManipulationNodeTemplate = new Modelling.Scene.Nodes.SceneNode<Vector3>();
            // Both templates are assigned before AddManipulationNodes is called.
            factory.EdgeMidPointTemplate = new Modelling.Scene.Nodes.SceneNode<Vector3>();

            // need subscription for that, as only available nodes can be manipulated
            Assert.IsTrue(factory.Subscribe(sceneEditorHost));

            var node = Modelling.Scene.Nodes.Helper.Node3D(new Cuboid(1, 2, 3));

            // The handles end up among sceneManager.Root's children, where the query below finds
            // them. Index 1 further down relies on at least two of them existing.
            Assert.IsTrue(factory.AddManipulationNodes(node));

            var manipulationNodes = sceneManager.Root.Children.Where(
                n => Modelling.Scene.Helper.IsFactoryManipulationNode(n)).ToArray();

            Assert.IsFalse(factory.AddPoint(new Modelling.Scene.Nodes.SceneNode<Vector3>(), null));
            Assert.IsFalse(factory.AddPoint(manipulationNodes[1], null));
            Assert.IsFalse(factory.AddPoint(node, null));
        }

        /// <summary>
        /// Checks where the nine handles sit and which direction each has, for a cuboid rotated in
        /// its geometry and translated at node level.
        /// </summary>
        [TestMethod]
        public void AddManipulationNodes()
        {
            Helper.InitSceneEditor3D(out var sceneManager, out var sceneEditorHost, out _);
            var factory = new CuboidNodeFactory();

            // add manipulation nodes
            factory.ManipulationNodeTemplate = new Modelling.Scene.Nodes.SceneNode<Vector3>();
            factory.EdgeMidPointTemplate = new Modelling.Scene.Nodes.SceneNode<Vector3>();

            // need subscription for that, as only available nodes can be manipulated
            Assert.IsTrue(factory.Subscribe(sceneEditorHost));

            // The half-sizes are 0.5, 1 and 1.5, which gives the ±0.5, ±1 and ±1.5 coordinates
            // expected below.
            var cuboid = new Cuboid(new Size3(1, 2, 3));
            cuboid.Transform(
                MatrixD3.Rotation(Vector3.E2, System.Math.PI / 4));

            var cuboidNode = Modelling.Scene.Nodes.Helper.Node3D(cuboid);
            cuboidNode.Transform(MatrixD3.Translation(1, 2, 3));
            Assert.IsTrue(factory.AddManipulationNodes(cuboidNode));

            var manipulationNodes = sceneManager.Root.Children.Where(
                n => Modelling.Scene.Helper.IsFactoryManipulationNode(n)).ToArray();
            // Nine handles: four corners at y = -1, the four midpoints of the edges between those
            // corners, and one at the top centre (0, 1, 0).
            Assert.AreEqual(9, manipulationNodes.Length);

            // The positions are given untransformed, and the last argument carries the geometry
            // rotation and node translation used above. Corner handles have a zero direction.
            // Midpoints on the z = ±1.5 sides have E3, those on the x = ±0.5 sides have E1, and
            // the top handle has E2.
            Helper.AssertManipulationNodes(
                manipulationNodes,
                new[]
                {
                    new Vector3(-0.5, -1, 1.5),
                    new Vector3(0.5, -1, 1.5),
                    new Vector3(0.5, -1, -1.5),
                    new Vector3(-0.5, -1, -1.5),
                    new Vector3(0, -1, 1.5),
                    new Vector3(0.5, -1, 0),
                    new Vector3(0, -1, -1.5),
                    new Vector3(-0.5, -1, 0),
                    new Vector3(0, 1, 0)
                },
                new[]
                {
                    Vector3.Zero,
                    Vector3.Zero,
                    Vector3.Zero,
                    Vector3.Zero,
                    Vector3.E3,
                    Vector3.E1,
                    Vector3.E3,
                    Vector3.E1,
                    Vector3.E2
                },
                MatrixD3.Rotation(Vector3.E2, System.Math.PI / 4) *
                MatrixD3.Translation(1, 2, 3));
        }

        /// <summary>
        /// Moves each of the nine handles once, in index order, and asserts after every move. The
        /// changes accumulate, so each expected value builds on the one before.
        /// </summary>
        [TestMethod]
        public void ManipulationNodeMoved()
        {
            Helper.InitSceneEditor3D(out var sceneManager, out var sceneEditorHost, out _);
            var factory = new CuboidNodeFactory();
            // Reads States and discards the result; only the property access itself is needed
            // before the handles are added.
            _ = factory.StateMachine.States;

            // add manipulation nodes
            factory.ManipulationNodeTemplate = new Modelling.Scene.Nodes.SceneNode<Vector3>();
            factory.EdgeMidPointTemplate = new Modelling.Scene.Nodes.SceneNode<Vector3>();

            // need subscription for that, as only available nodes can be manipulated
            Assert.IsTrue(factory.Subscribe(sceneEditorHost));

            var cuboid = new Cuboid(new Size3(1, 2, 3));
            // With BottomCenter origin and the node translated by (1, 2, 0), HalfSize starts at
            // (0.5, 1, 1.5) and the node offset at (1, 2, 0).
            cuboid.OriginLocation = OriginLocation3D.BottomCenter;
            var node = Modelling.Scene.Nodes.Helper.Node3D(cuboid);
            node.Transform(MatrixD3.Translation(1, 2, 0));

            Assert.IsTrue(factory.AddManipulationNodes(node));

            var manipulationNodes = sceneManager.Root.Children.Where(
                n => Modelling.Scene.Helper.IsFactoryManipulationNode(n)).ToArray();
            Assert.AreEqual(9, manipulationNodes.Length);

            // move points
            manipulationNodes[0].Transform(MatrixD3.Translation(-1e-2, 0, -1e-2));
            // Corner 0 moved by (-0.01, 0, -0.01): the x half-size grows by half the move to
            // 0.505, and the z half-size shrinks by half to 1.495. The node offset shifts by the
            // full move to (0.99, 2, -0.01).
            Math.LinearAlgebra.Helper.AssertAreEqual(new Size3(0.505, 1, 1.495), cuboid.HalfSize, 1e-6);
            Math.LinearAlgebra.Helper.AssertAreEqual(new Vector3(0, 0, 0), cuboid.Transformation.ToMatrixD3().Offset, 1e-6);
            Math.LinearAlgebra.Helper.AssertAreEqual(new Vector3(0.99, 2, -0.01), node.Transformation.ToMatrixD3().Offset, 1e-6);

            manipulationNodes[1].Transform(MatrixD3.Translation(1e-2, 0, -1e-2));
            Math.LinearAlgebra.Helper.AssertAreEqual(new Size3(0.51, 1, 1.49), cuboid.HalfSize, 1e-6);
            Math.LinearAlgebra.Helper.AssertAreEqual(new Vector3(0, 0, 0), cuboid.Transformation.ToMatrixD3().Offset, 1e-6);
            Math.LinearAlgebra.Helper.AssertAreEqual(new Vector3(0.99, 2, -0.02), node.Transformation.ToMatrixD3().Offset, 1e-6);

            manipulationNodes[2].Transform(MatrixD3.Translation(1e-2, 0, 1e-2));
            Math.LinearAlgebra.Helper.AssertAreEqual(new Size3(0.515, 1, 1.485), cuboid.HalfSize, 1e-6);
            Math.LinearAlgebra.Helper.AssertAreEqual(new Vector3(0, 0, 0), cuboid.Transformation.ToMatrixD3().Offset, 1e-6);
            Math.LinearAlgebra.Helper.AssertAreEqual(new Vector3(0.99, 2, -0.02), node.Transformation.ToMatrixD3().Offset, 1e-6);

            manipulationNodes[3].Transform(MatrixD3.Translation(-2e-2, 0, -3e-2));
            Math.LinearAlgebra.Helper.AssertAreEqual(new Size3(0.525, 1, 1.5), cuboid.HalfSize, 1e-6);
            Math.LinearAlgebra.Helper.AssertAreEqual(new Vector3(0, 0, 0), cuboid.Transformation.ToMatrixD3().Offset, 1e-6);
            Math.LinearAlgebra.Helper.AssertAreEqual(new Vector3(0.97, 2, -0.02), node.Transformation.ToMatrixD3().Offset, 1e-6);

            // Handle 4 has direction E3, so only the z half-size changes: 1.5 + 0.03 / 2 = 1.515.
            // Its x component of -0.01 changes neither HalfSize nor the offset's x.
            manipulationNodes[4].Transform(MatrixD3.Translation(-1e-2, 0, 3e-2));
            Math.LinearAlgebra.Helper.AssertAreEqual(new Size3(0.525, 1, 1.515), cuboid.HalfSize, 1e-6);
            Math.LinearAlgebra.Helper.AssertAreEqual(new Vector3(0, 0, 0), cuboid.Transformation.ToMatrixD3().Offset, 1e-6);
            Math.LinearAlgebra.Helper.AssertAreEqual(new Vector3(0.97, 2, 1e-2), node.Transformation.ToMatrixD3().Offset, 1e-6);

            // Handle 5 has direction E1, so only x changes: 0.525 + 0.03 / 2 = 0.54. This time the
            // node offset stays where it was.
            manipulationNodes[5].Transform(MatrixD3.Translation(3e-2, 0, 1e-2));
            Math.LinearAlgebra.Helper.AssertAreEqual(new Size3(0.54, 1, 1.515), cuboid.HalfSize, 1e-6);
            Math.LinearAlgebra.Helper.AssertAreEqual(new Vector3(0, 0, 0), cuboid.Transformation.ToMatrixD3().Offset, 1e-6);
            Math.LinearAlgebra.Helper.AssertAreEqual(new Vector3(0.97, 2, 1e-2), node.Transformation.ToMatrixD3().Offset, 1e-6);

            manipulationNodes[6].Transform(MatrixD3.Translation(1e-2, 0, -3e-2));
            Math.LinearAlgebra.Helper.AssertAreEqual(new Size3(0.54, 1, 1.53), cuboid.HalfSize, 1e-6);
            Math.LinearAlgebra.Helper.AssertAreEqual(new Vector3(0, 0, 0), cuboid.Transformation.ToMatrixD3().Offset, 1e-6);
            Math.LinearAlgebra.Helper.AssertAreEqual(new Vector3(0.97, 2, 1e-2), node.Transformation.ToMatrixD3().Offset, 1e-6);

            manipulationNodes[7].Transform(MatrixD3.Translation(-3e-2, 0, 1e-2));
            Math.LinearAlgebra.Helper.AssertAreEqual(new Size3(0.555, 1, 1.53), cuboid.HalfSize, 1e-6);
            Math.LinearAlgebra.Helper.AssertAreEqual(new Vector3(0, 0, 0), cuboid.Transformation.ToMatrixD3().Offset, 1e-6);
            Math.LinearAlgebra.Helper.AssertAreEqual(new Vector3(0.94, 2, 1e-2), node.Transformation.ToMatrixD3().Offset, 1e-6);

            // The top handle has direction E2, so only its y move counts: 1 + 0.03 / 2 = 1.015.
            // The x and z parts leave both HalfSize and the offset unchanged.
            manipulationNodes[8].Transform(MatrixD3.Translation(-1e-2, 3e-2, -1e-2));
            Math.LinearAlgebra.Helper.AssertAreEqual(new Size3(0.555, 1.015, 1.53), cuboid.HalfSize, 1e-6);
            Math.LinearAlgebra.Helper.AssertAreEqual(new Vector3(0, 0, 0), cuboid.Transformation.ToMatrixD3().Offset, 1e-6);
            Math.LinearAlgebra.Helper.AssertAreEqual(new Vector3(0.94, 2, 1e-2), node.Transformation.ToMatrixD3().Offset, 1e-6);
        }

        /// <summary>
        /// Same sequence on a cuboid rotated by π/4 in its geometry and by π/8 at node level, so
        /// moves along world axes no longer line up with the cuboid's axes. The expected values are
        /// rounded to four decimals and compared at 1e-4.
        /// </summary>
        [TestMethod]
        public void ManipulationNodeMovedWithRotatedNode()
        {
            Helper.InitSceneEditor3D(out var sceneManager, out var sceneEditorHost, out _);
            var factory = new CuboidNodeFactory();
            _ = factory.StateMachine.States;

            // add manipulation nodes
            factory.ManipulationNodeTemplate = new Modelling.Scene.Nodes.SceneNode<Vector3>();
            factory.EdgeMidPointTemplate = new Modelling.Scene.Nodes.SceneNode<Vector3>();

            // need subscription for that, as only available nodes can be manipulated
            Assert.IsTrue(factory.Subscribe(sceneEditorHost));

            var cuboid = new Cuboid(new Size3(1, 2, 3));
            cuboid.OriginLocation = OriginLocation3D.BottomCenter;
            cuboid.Transform(
                MatrixD3.Rotation(Vector3.E2, System.Math.PI / 4));

            var node = Modelling.Scene.Nodes.Helper.Node3D(cuboid);
            node.Transform(
                MatrixD3.Rotation(Vector3.E2, System.Math.PI / 8));

            Assert.IsTrue(factory.AddManipulationNodes(node));

            var manipulationNodes = sceneManager.Root.Children.Where(
                n => Modelling.Scene.Helper.IsFactoryManipulationNode(n)).ToArray();
            Assert.AreEqual(9, manipulationNodes.Length);

            // move points
            manipulationNodes[0].Transform(MatrixD3.Translation(-1e-2, 0, -1e-2));
            // As in the unrotated test, the geometry offset stays at zero, and the y half-size
            // stays 1 until the top handle moves.
            Math.LinearAlgebra.Helper.AssertAreEqual(new Size3(0.7044, 1, 1.4076), cuboid.HalfSize, 1e-4);
            Math.LinearAlgebra.Helper.AssertAreEqual(new Vector3(0, 0, 0), cuboid.Transformation.ToMatrixD3().Offset, 1e-4);
            Math.LinearAlgebra.Helper.AssertAreEqual(
                new Vector3(-1.3116, 0, 0.5291),
                node.Transformation.ToMatrixD3().Offset,
                1e-4);

            manipulationNodes[1].Transform(MatrixD3.Translation(1e-2, 0, -1e-2));
            Math.LinearAlgebra.Helper.AssertAreEqual(new Size3(1.5, 1, 0.4945), cuboid.HalfSize, 1e-4);
            Math.LinearAlgebra.Helper.AssertAreEqual(new Vector3(0, 0, 0), cuboid.Transformation.ToMatrixD3().Offset, 1e-4);
            Math.LinearAlgebra.Helper.AssertAreEqual(
                new Vector3(-3.5341, 0, 0.3656),
                node.Transformation.ToMatrixD3().Offset,
                1e-4);

            manipulationNodes[2].Transform(MatrixD3.Translation(1e-2, 0, 1e-2));
            Math.LinearAlgebra.Helper.AssertAreEqual(new Size3(0.7136, 1, 1.4038), cuboid.HalfSize, 1e-4);
            Math.LinearAlgebra.Helper.AssertAreEqual(new Vector3(0, 0, 0), cuboid.Transformation.ToMatrixD3().Offset, 1e-4);
            Math.LinearAlgebra.Helper.AssertAreEqual(
                new Vector3(-3.5341, 0, 0.3656),
                node.Transformation.ToMatrixD3().Offset,
                1e-4);

            manipulationNodes[3].Transform(MatrixD3.Translation(-2e-2, 0, -3e-2));
            Math.LinearAlgebra.Helper.AssertAreEqual(new Size3(1.5007, 1, 0.5057), cuboid.HalfSize, 1e-4);
            Math.LinearAlgebra.Helper.AssertAreEqual(new Vector3(0, 0, 0), cuboid.Transformation.ToMatrixD3().Offset, 1e-4);
            Math.LinearAlgebra.Helper.AssertAreEqual(
                new Vector3(-5.761, 0, 0.1956),
                node.Transformation.ToMatrixD3().Offset,
                1e-4);

            manipulationNodes[4].Transform(MatrixD3.Translation(-1e-2, 0, 3e-2));
            Math.LinearAlgebra.Helper.AssertAreEqual(new Size3(1.5007, 1, 0.5068), cuboid.HalfSize, 1e-4);
            Math.LinearAlgebra.Helper.AssertAreEqual(new Vector3(0, 0, 0), cuboid.Transformation.ToMatrixD3().Offset, 1e-4);
            Math.LinearAlgebra.Helper.AssertAreEqual(
                new Vector3(-5.7601, 0, 0.1977),
                node.Transformation.ToMatrixD3().Offset,
                1e-4);

            manipulationNodes[5].Transform(MatrixD3.Translation(3e-2, 0, 1e-2));
            Math.LinearAlgebra.Helper.AssertAreEqual(new Size3(1.5019, 1, 0.5068), cuboid.HalfSize, 1e-4);
            Math.LinearAlgebra.Helper.AssertAreEqual(new Vector3(0, 0, 0), cuboid.Transformation.ToMatrixD3().Offset, 1e-4);
            Math.LinearAlgebra.Helper.AssertAreEqual(
                new Vector3(-5.7601, 0, 0.1977),
                node.Transformation.ToMatrixD3().Offset,
                1e-4);

            manipulationNodes[6].Transform(MatrixD3.Translation(1e-2, 0, -3e-2));
            Math.LinearAlgebra.Helper.AssertAreEqual(new Size3(1.5019, 1, 0.5079), cuboid.HalfSize, 1e-4);
            Math.LinearAlgebra.Helper.AssertAreEqual(new Vector3(0, 0, 0), cuboid.Transformation.ToMatrixD3().Offset, 1e-4);
            Math.LinearAlgebra.Helper.AssertAreEqual(
                new Vector3(-5.7601, 0, 0.1977),
                node.Transformation.ToMatrixD3().Offset,
                1e-4);

            manipulationNodes[7].Transform(MatrixD3.Translation(-3e-2, 0, 1e-2));
            Math.LinearAlgebra.Helper.AssertAreEqual(new Size3(1.5122, 1, 0.5079), cuboid.HalfSize, 1e-4);
            Math.LinearAlgebra.Helper.AssertAreEqual(new Vector3(0, 0, 0), cuboid.Transformation.ToMatrixD3().Offset, 1e-4);
            Math.LinearAlgebra.Helper.AssertAreEqual(
                new Vector3(-5.7793, 0, 0.2056),
                node.Transformation.ToMatrixD3().Offset,
                1e-4);

            // The top handle changes only y, by the same 0.015 as without rotation. Both rotations
            // are about E2, so they leave the y axis unchanged.
            manipulationNodes[8].Transform(MatrixD3.Translation(-1e-2, 3e-2, -1e-2));
            Math.LinearAlgebra.Helper.AssertAreEqual(new Size3(1.5122, 1.015, 0.5079), cuboid.HalfSize, 1e-4);
            Math.LinearAlgebra.Helper.AssertAreEqual(new Vector3(0, 0, 0), cuboid.Transformation.ToMatrixD3().Offset, 1e-4);
            Math.LinearAlgebra.Helper.AssertAreEqual(
                new Vector3(-5.7793, 0, 0.2056),
                node.Transformation.ToMatrixD3().Offset,
                1e-4);
        }

        [TestMethod]
        public void CloneGeometryOnManipulationNodeMove()
        {
            Helper.AssertCloneGeometryOnManipulationNodeMove(
                new CuboidNodeFactory(), new Cuboid(1));
        }
    }
}
