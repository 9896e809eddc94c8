/*
 * Test helpers that build in-memory scene environments and run shared assertions against geometry
 * node factories. The Init methods and AddRenderWindow assemble viewers, a scene manager, a host
 * and a render window sized 1200 by 800, and hand them back through out parameters or the return
 * value. Each assertion extension starts from one of these setups, subscribes the factory to the
 * editor host, and then drives it through manipulation nodes, AddPoint, cursor moves, clicks,
 * cancel or enable toggles. It then checks the root's child count, the state machine, the edited
 * node or the geometry instance. The 2D and 3D overloads follow the same steps, with the matching
 * vector, matrix, snapper and node helper types. SaveAndReopen round-trips an object through the
 * project's XML writer and reader.
 */
namespace LorsaRa.Modelling.Tests
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Xml;
    using LorsaRa.Common.XML;
    using LorsaRa.Common.Colors;
    using LorsaRa.Common.PropertyDefinitions;
    using LorsaRa.Math.LinearAlgebra;
    using LorsaRa.Math.LinearAlgebra.Geometry;
    using LorsaRa.Math.LinearAlgebra.Geometry.D2;
    using LorsaRa.Modelling.Materials;
    using LorsaRa.Modelling.Scene;
    using LorsaRa.Modelling.Scene.Factories;
    using LorsaRa.Modelling.Scene.Materials;
    using LorsaRa.Modelling.Scene.Nodes;
    using LorsaRa.Modelling.Scene.Nodes.D2;
    using LorsaRa.Modelling.Scene.Viewers;
    using LorsaRa.Modelling.Sharpdx.Direct3D9.Viewers;
    using Microsoft.VisualStudio.TestTools.UnitTesting;

    public static partial class Helper
    {
        /// <summary>
        /// Builds a two-viewer 2D render window and registers it with the given host, then returns
        /// the same window so the caller can drive it.
        /// </summary>
        public static RenderWindow<Vector2> AddRenderWindow(this ISceneViewerHost<Vector2> host)
        {
            // Create Viewer
            var parameters = new SurfaceMeshParameters<Vector2>(
                new UniformParametricCurveMesher(1),
                new UniformParametricSurfaceMesher(1, false),
                100.0);

            // Both viewers receive this one view mode, so they share the black surface material
            // and its mesh parameters rather than each having a copy.
            var sm = new SceneViewMode<Vector2>(
                new SurfaceMaterial<Vector2>(new ColorBrush(Colors.Black), parameters),
                new TextMaterial<Vector2>());

            var viewer = new UnitTestSceneViewer2D(sm)
            {
                Camera = new CameraNode(10)
            };

            var viewer2 = new UnitTestSceneViewer2D(sm)
            {
                Camera = new CameraNode(10)
            };

            var sceneManager = new LorsaRa.Modelling.Scene.D2.SceneManager
            {
                Scene = new SceneNode<Vector2>(),
            };

            // The window's host has a fixed Size2 of 1200 by 800, and both 2D viewers use a
            // CameraNode(10).
            var renderWindow = new RenderWindow<Vector2>(new UnitTestSceneViewHost(new Size2(1200, 800)), viewer, viewer2);
            // Registration happens on the caller's host, not on any scene manager built here.
            host.AddRenderWindow(renderWindow);

            return renderWindow;
        }

        /// <summary>
        /// Builds the 2D editing setup used by the 2D assertions: the same viewers as
        /// AddRenderWindow, plus a scene manager with an empty SceneNode as its scene and a
        /// SceneEditorHost over it.
        /// </summary>
        public static void InitSceneViewer(
            out LorsaRa.Modelling.Scene.D2.SceneManager sceneManager,
            out LorsaRa.Modelling.Scene.D2.SceneEditorHost sceneEditor,
            out RenderWindow<Vector2> rw)
        {
            // Create Viewer
            SurfaceMeshParameters<Vector2> parameters = new(
                new UniformParametricCurveMesher(1),
                new UniformParametricSurfaceMesher(1, false),
                100.0);

            SceneViewMode<Vector2> sm = new(
                new SurfaceMaterial<Vector2>(new ColorBrush(Colors.Black), parameters),
                new TextMaterial<Vector2>());

            UnitTestSceneViewer2D viewer = new(sm)
            {
                Camera = new CameraNode(10),
            };

            UnitTestSceneViewer2D viewer2 = new(sm)
            {
                Camera = new CameraNode(10),
            };

            // The manager must exist before the editor, since the editor is constructed from it
            // and tests later read nodes back through sceneManager.Root.
            sceneManager = new LorsaRa.Modelling.Scene.D2.SceneManager
            {
                Scene = new SceneNode<Vector2>(),
            };

            sceneEditor = new(sceneManager);

            rw = new RenderWindow<Vector2>(new UnitTestSceneViewHost(new Size2(1200, 800)), viewer, viewer2);
            // The window is added only after the editor exists, so it is registered with that
            // editor.
            sceneEditor.AddRenderWindow(rw);
        }

        /// <summary>
        /// Builds a 3D viewer host in which the first viewer renders in 3D and the second in 2D,
        /// each with its own view mode of the matching vector type. Unlike InitSceneEditor3D, the
        /// manager's Scene is not assigned here.
        /// </summary>
        public static void InitSceneViewer3D(
            out LorsaRa.Modelling.Scene.D3.SceneManager sceneManager,
            out LorsaRa.Modelling.Scene.D3.SceneViewerHost sceneViewerControl,
            out RenderWindow<Vector3> rw)
        {
            // Create Viewer
            SurfaceMeshParameters<Vector3> parameters = new(
                new LorsaRa.Math.LinearAlgebra.Geometry.D3.UniformParametricCurveMesher(1),
                new LorsaRa.Math.LinearAlgebra.Geometry.D3.UniformParametricSurfaceMesher(1, false),
                100.0);

            SceneViewMode<Vector3> sm = new(
                new SurfaceMaterial<Vector3>(new ColorBrush(Colors.Black), parameters),
                new TextMaterial<Vector3>());

            // The second viewer is 2D, so it needs a separate Vector2 mode with 2D meshers,
            // because the Vector3 mode cannot serve it.
            SurfaceMeshParameters<Vector2> parameters2 = new(
                new UniformParametricCurveMesher(1),
                new UniformParametricSurfaceMesher(1, false),
                100.0);

            SceneViewMode<Vector2> sm2 = new(
                new SurfaceMaterial<Vector2>(new ColorBrush(Colors.Black), parameters2),
                new TextMaterial<Vector2>());

            LorsaRa.Modelling.Sharpdx.Direct3D9.Viewers.D3.SceneViewer viewer = new(sm);
            LorsaRa.Modelling.Sharpdx.Direct3D9.Viewers.D2.SceneViewer viewer2 = new(sm2);
            // Only the 3D viewer gets this orthographic camera at (0, 10, 0); the 2D viewer keeps
            // the plain CameraNode(10) used by the 2D setups.
            LorsaRa.Modelling.Scene.Nodes.D3.OrthographicCameraNode camera = new(new Vector3(0, 10, 0), Vector3.E2Negated, Vector3.E3Negated, 10, 0.125, 1e3);

            viewer.Camera = camera;
            viewer2.Camera = new CameraNode(10);

            sceneManager = new LorsaRa.Modelling.Scene.D3.SceneManager();
            sceneViewerControl = new LorsaRa.Modelling.Scene.D3.SceneViewerHost(sceneManager);
            // The working plane is switched on and shown on the host before the window is
            // attached.
            sceneViewerControl.WorkingPlane.IsEnabled = true;
            sceneViewerControl.WorkingPlane.IsVisible = true;
            rw = new RenderWindow<Vector3>(new UnitTestSceneViewHost(new Size2(1200, 800)), viewer, viewer2);
            sceneViewerControl.AddRenderWindow(rw);
        }

        /// <summary>
        /// Builds the 3D editing setup used by the 3D assertions: the same mixed 3D and 2D viewers
        /// as InitSceneViewer3D, but with a SceneEditorHost and an explicit empty
        /// SceneNode&lt;Vector3&gt; scene. The working plane's layer is also made visible.
        /// </summary>
        public static void InitSceneEditor3D(
            out LorsaRa.Modelling.Scene.D3.SceneManager sceneManager,
            out LorsaRa.Modelling.Scene.D3.SceneEditorHost sceneEditor,
            out RenderWindow<Vector3> rw)
        {
            // Create Viewer
            SurfaceMeshParameters<Vector3> parameters = new(
                new LorsaRa.Math.LinearAlgebra.Geometry.D3.UniformParametricCurveMesher(1),
                new LorsaRa.Math.LinearAlgebra.Geometry.D3.UniformParametricSurfaceMesher(1, false),
                100.0);

            SceneViewMode<Vector3> sm = new(
                new SurfaceMaterial<Vector3>(new ColorBrush(Colors.Black), parameters),
                new TextMaterial<Vector3>());

            SurfaceMeshParameters<Vector2> parameters2 = new(
                new UniformParametricCurveMesher(1),
                new UniformParametricSurfaceMesher(1, false),
                100.0);

            SceneViewMode<Vector2> sm2 = new(
                new SurfaceMaterial<Vector2>(new ColorBrush(Colors.Black), parameters2),
                new TextMaterial<Vector2>());

            LorsaRa.Modelling.Sharpdx.Direct3D9.Viewers.D3.SceneViewer viewer = new(sm);
            LorsaRa.Modelling.Sharpdx.Direct3D9.Viewers.D2.SceneViewer viewer2 = new(sm2);
            LorsaRa.Modelling.Scene.Nodes.D3.OrthographicCameraNode camera = new(new Vector3(0, 10, 0), Vector3.E2Negated, Vector3.E3Negated, 10, 0.125, 1e3);

            viewer.Camera = camera;
            viewer2.Camera = new CameraNode(10);

            sceneManager = new LorsaRa.Modelling.Scene.D3.SceneManager
            {
                Scene = new SceneNode<Vector3>(),
            };

            sceneEditor = new(sceneManager);

            sceneEditor.WorkingPlane.IsEnabled = true;
            sceneEditor.WorkingPlane.IsVisible = true;

            // The working plane may have no layer, so its visibility is set only when one exists.
            if (sceneEditor.WorkingPlane.Layer != null)
            {
                sceneEditor.WorkingPlane.Layer.IsVisible = true;
            }

            rw = new RenderWindow<Vector3>(new UnitTestSceneViewHost(new Size2(1200, 800)), viewer, viewer2);
            sceneEditor.AddRenderWindow(rw);
        }

        /// <summary>
        /// Asserts that RemovePoint returns false for a node the factory does not own. When the
        /// factory created manipulation nodes for the geometry, it must also return false for the
        /// first of them.
        /// </summary>
        public static void AssertRemovePointIsNotSupported<G>(this GeometryNodeFactory<G, Vector2> factory, G geometry)
            where G : class, IModellingGeometry<Vector2>
        {
            InitSceneViewer(out var sceneManager, out var sceneEditor, out var rw);

            factory.ManipulationNodeTemplate = new SceneNode<Vector2>();

            Assert.IsTrue(factory.Subscribe(sceneEditor));

            var node = LorsaRa.Modelling.Scene.Nodes.Helper.Node2D(geometry);

            // The result is not asserted, so a geometry that yields no manipulation nodes still
            // passes, and the second check is then skipped.
            factory.AddManipulationNodes(node);
            // Manipulation nodes are looked up among the root's direct children by
            // IsFactoryManipulationNode.
            var nodes = sceneManager.Root.Children.Where(n => n.IsFactoryManipulationNode()).ToArray();

            // 1. RemovePoint is called with a node that does not belong to the factory
            Assert.IsFalse(factory.RemovePoint(new SceneNode<Vector2>()));

            // 2. There are factory manipulation nodes
            if (nodes.Length > 0)
            {
                Assert.IsFalse(factory.RemovePoint(nodes[0]));
            }
        }

        /// <summary>
        /// Checks that cancelling an AddPoint removes everything the factory added and leaves the
        /// geometry unchanged. For example, if the root had 3 children and adding manipulation
        /// nodes made it 7, the count must be 8 after AddPoint and the cursor move, then 3 after
        /// OnCancel.
        /// </summary>
        public static void AssertNewPointNodeIsRemovedWhenCanceled<G>(this GeometryNodeFactory<G, Vector2> factory, G geometry)
            where G : class, IModellingGeometry<Vector2>
        {
            InitSceneViewer(out var sceneManager, out var sceneEditor, out var rw);

            // The clone is taken before the factory touches the geometry, so the final hash
            // comparison shows whether cancel restored it.
            var clone = geometry.Clone() as G;

            factory.ManipulationNodeTemplate = new SceneNode<Vector2>();

            Assert.IsTrue(factory.Subscribe(sceneEditor));

            var node = LorsaRa.Modelling.Scene.Nodes.Helper.Node2D(geometry);
            // This count is taken before manipulation nodes are added, so cancel is expected to
            // remove those nodes as well, not just the new point.
            var nodeCount = sceneManager.Root.Children.Count;

            Assert.IsTrue(factory.AddManipulationNodes(node));
            var nodeCount2 = sceneManager.Root.Children.Count;

            // AddPoint starts with a null parameter on the node whose manipulation nodes were just
            // added.
            Assert.IsTrue(factory.AddPoint(node, null));

            // The extra child is asserted only after this cursor move of (0.01, 0.01), not
            // straight after AddPoint.
            sceneEditor.CursorPositionInWorld += new Vector2(0.01, 0.01);

            Assert.AreEqual(nodeCount2 + 1, sceneManager.Root.Children.Count);

            factory.OnCancel();

            Assert.AreEqual(nodeCount, sceneManager.Root.Children.Count);
            Assert.IsTrue(clone.GeometryEqualUsingHash(geometry));
        }

        /// <summary>
        /// 3D counterpart of the 2D RemovePoint check, using the 3D editor and Node3D. G must also
        /// implement the D3 IGeometry.
        /// </summary>
        public static void AssertRemovePointIsNotSupported<G>(this GeometryNodeFactory<G, Vector3> factory, G geometry)
            where G : class, LorsaRa.Math.LinearAlgebra.Geometry.D3.IGeometry, IModellingGeometry<Vector3>
        {
            InitSceneEditor3D(out var sceneManager, out var sceneEditor, out var rw);

            factory.ManipulationNodeTemplate = new SceneNode<Vector3>();

            Assert.IsTrue(factory.Subscribe(sceneEditor));

            var node = LorsaRa.Modelling.Scene.Nodes.Helper.Node3D(geometry);

            factory.AddManipulationNodes(node);
            var nodes = sceneManager.Root.Children.Where(n => n.IsFactoryManipulationNode()).ToArray();

            // 1. RemovePoint is called with a node that does not belong to the factory
            Assert.IsFalse(factory.RemovePoint(new SceneNode<Vector3>()));

            // 2. There are factory manipulation nodes
            if (nodes.Length > 0)
            {
                Assert.IsFalse(factory.RemovePoint(nodes[0]));
            }
        }

        /// <summary>
        /// 3D counterpart of the cancel check, which also sets an edge midpoint template. When
        /// factory2 is given, it is subscribed to the same editor first, with its own empty
        /// templates, so the first factory's cancel runs while another factory is also subscribed.
        /// </summary>
        public static void AssertNewPointNodeIsRemovedWhenCanceled<G>(this GeometryNodeFactory<G, Vector3> factory, G geometry, IGeometryNodeFactory<Vector3> factory2 = null)
            where G : class, LorsaRa.Math.LinearAlgebra.Geometry.D3.IGeometry, IModellingGeometry<Vector3>
        {
            InitSceneEditor3D(out var sceneManager, out var sceneEditor, out var rw);

            var clone = geometry.Clone() as G;

            if (factory2 != null)
            {
                factory2.ManipulationNodeTemplate = new SceneNode<Vector3>();
                factory2.EdgeMidPointTemplate = new SceneNode<Vector3>();
                Assert.IsTrue(factory2.Subscribe(sceneEditor));
            }

            factory.ManipulationNodeTemplate = new SceneNode<Vector3>();
            factory.EdgeMidPointTemplate = new SceneNode<Vector3>();
            Assert.IsTrue(factory.Subscribe(sceneEditor));

            var node = LorsaRa.Modelling.Scene.Nodes.Helper.Node3D(geometry);
            var nodeCount = sceneManager.Root.Children.Count;

            Assert.IsTrue(factory.AddManipulationNodes(node));
            var nodeCount2 = sceneManager.Root.Children.Count;

            Assert.IsTrue(factory.AddPoint(node, null));

            // The cursor moves in x and y only; z stays 0.
            sceneEditor.CursorPositionInWorld += new Vector3(0.01, 0.01, 0);

            Assert.AreEqual(nodeCount2 + 1, sceneManager.Root.Children.Count);

            factory.OnCancel();

            Assert.AreEqual(nodeCount, sceneManager.Root.Children.Count);
            Assert.IsTrue(clone.GeometryEqualUsingHash(geometry));
        }

        /// <summary>
        /// Checks a factory that has not yet been subscribed or enabled. The state must equal
        /// expectedState, the state and mode counts must match, and there must be no edited node or
        /// observable. AddNodeToEditor must be set, and both AutoReset and IsEnabled must be false.
        /// </summary>
        public static void AssertDefaultFactoryValues<G, V>(this GeometryNodeFactory<G, V> factory, string expectedState, int expectedNumberOfStates, int expectedNumberOfFactoryModes)
            where G : class, IModellingGeometry<V>
            where V : struct, IVector<V, double>
        {
            // Check that the factory is inactive and contains the correct values
            Assert.AreEqual(expectedState, factory.StateMachine.State);
            Assert.AreEqual(expectedNumberOfStates, factory.StateMachine.States.Length);
            Assert.IsNull(factory.EditedNode);
            Assert.AreEqual(expectedNumberOfFactoryModes, factory.FactoryModes.Length);
            Assert.IsNotNull(factory.AddNodeToEditor);
            Assert.IsNull(factory.Observable);
            Assert.IsFalse(factory.AutoReset);
            Assert.IsFalse(factory.IsEnabled);
        }

        /// <summary>
        /// Runs the same cycle twice, first with AutoReset false and then true. Each time it
        /// enables the factory, expects the first state, clicks at viewport (100, 100) to start a
        /// node, expects the second state, then disables it and expects the last state with
        /// EditedNode cleared.
        /// </summary>
        public static void AssertNodeFactoryDisablingFactoryClearsEditedNode<G>(this GeometryNodeFactory<G, Vector3> factory)
            where G : class, IModellingGeometry<Vector3>
        {
            InitSceneEditor3D(out var sceneManager, out var sceneEditor, out var rw);

            Assert.IsTrue(factory.Subscribe(sceneEditor));
            Assert.IsNotNull(factory.Observable);

            // Create Snapper
            var snapper = new LorsaRa.Modelling.Scene.D3.Snapper();
            snapper.Subscribe(sceneEditor);
            snapper.IsEnabled = true;

            // Enable factory
            factory.IsEnabled = true;

            // Check that the factory is active and no node has been edited
            factory.AutoReset = false;
            // In this first round AutoReset is set after enabling; in the second round it is set
            // before enabling.
            Assert.AreEqual(factory.StateMachine.States[0], factory.StateMachine.State);

            // Simulate creating a node in factory
            sceneEditor.CursorPositionOnViewportWithoutSnap = new Vector2(100, 100);
            // The click goes through the editor rather than the factory, so the factory reacts
            // only as a subscriber to the editor.
            sceneEditor.OnSceneViewerMouseLeftButtonClick();

            // Check that the factory is active and a node has been edited
            Assert.AreEqual(factory.StateMachine.States[1], factory.StateMachine.State);

            // Disable factory
            factory.IsEnabled = false;

            // Check that the factory is disabled and no node is edited any more
            Assert.AreEqual(factory.StateMachine.States.Last(), factory.StateMachine.State);
            Assert.IsNull(factory.EditedNode);

            // Repeat the test with AutoReset true
            factory.AutoReset = true;
            // Re-enabling after the disable must return the state machine to States[0] before the
            // second click.
            factory.IsEnabled = true;

            // Check that the factory is active and no node has been edited
            Assert.AreEqual(factory.StateMachine.States[0], factory.StateMachine.State);

            // Simulate creating a node in factory
            sceneEditor.CursorPositionOnViewportWithoutSnap = new Vector2(100, 100);
            sceneEditor.OnSceneViewerMouseLeftButtonClick();

            // Check that the factory is active and a node has been edited
            Assert.AreEqual(factory.StateMachine.States[1], factory.StateMachine.State);

            // Disable factory
            factory.IsEnabled = false;

            // Check that the factory is disabled and no node is edited any more
            Assert.AreEqual(factory.StateMachine.States.Last(), factory.StateMachine.State);
            Assert.IsNull(factory.EditedNode);
        }

        /// <summary>
        /// With CloneGeometryOnManipulationNodeMove on, the first move of a manipulation node must
        /// give the scene node a geometry not equal to the original, and a second move must keep
        /// that new instance. After the manipulation nodes are removed and cloning is turned off, a
        /// move must keep the geometry equal to that instance.
        /// </summary>
        public static void AssertCloneGeometryOnManipulationNodeMove<G>(this GeometryNodeFactory<G, Vector3> factory, G geometry)
            where G : class, IModellingGeometry<Vector3>
        {
            InitSceneEditor3D(out var sceneManager, out var sceneEditor, out var rw);

            Assert.IsTrue(factory.Subscribe(sceneEditor));
            Assert.IsNotNull(factory.Observable);

            // Create node
            var node = LorsaRa.Modelling.Scene.Nodes.Helper.Node(geometry);
            // The node is added under SceneManager.Scene, while manipulation nodes are searched
            // among SceneManager.Root's children.
            sceneEditor.SceneManager.Scene.Children.Add(node);

            // Create Snapper
            var snapper = new LorsaRa.Modelling.Scene.D3.Snapper();
            snapper.Subscribe(sceneEditor);
            snapper.IsEnabled = true;

            factory.CloneGeometryOnManipulationNodeMove = true;

            // Enable factory
            factory.IsEnabled = true;
            factory.AutoReset = false;
            factory.ManipulationNodeTemplate = new SceneNode<Vector3>();
            factory.EdgeMidPointTemplate = new SceneNode<Vector3>();

            // Add manipulation points
            factory.AddManipulationNodes(node);
            // First throws if the factory created no manipulation node, so the geometry passed in
            // must yield at least one.
            var mNode = sceneEditor.SceneManager.Root.Children.First(n => n.IsFactoryManipulationNode());
            // Each move is a translation of 0.1 along x applied to the manipulation node.
            mNode.Transform(MatrixD3.Translation(0.1, 0, 0));

            // Check that the node has been cloned
            Assert.AreNotEqual(geometry, node.Geometry);

            // This is the instance produced by the first clone, and it is the reference for both
            // later checks.
            var geometry2 = node.Geometry;

            mNode.Transform(MatrixD3.Translation(0.1, 0, 0));

            // Check that the node geometry hasn't been cloned again after the first time
            Assert.AreEqual(geometry2, node.Geometry);
            // Manipulation nodes are removed before the second round, so that round starts from a
            // freshly added set.
            factory.RemoveManipulationNodes(node);

            // Repeat the test without cloning
            factory.CloneGeometryOnManipulationNodeMove = false;

            factory.AddManipulationNodes(node);
            mNode = sceneEditor.SceneManager.Root.Children.First(n => n.IsFactoryManipulationNode());
            mNode.Transform(MatrixD3.Translation(0.1, 0, 0));

            // With cloning off, the move must leave node.Geometry equal to geometry2 rather than
            // replacing it again.
            Assert.AreEqual(geometry2, node.Geometry);
        }

        /// <summary>
        /// 2D counterpart of the clone check. It uses the 2D editor, a D2 snapper and MatrixD2
        /// translations, and sets no edge midpoint template.
        /// </summary>
        public static void AssertCloneGeometryOnManipulationNodeMove<G>(this GeometryNodeFactory<G, Vector2> factory, G geometry)
            where G : class, IModellingGeometry<Vector2>
        {
            InitSceneViewer(out var sceneManager, out var sceneEditor, out var rw);

            Assert.IsTrue(factory.Subscribe(sceneEditor));
            Assert.IsNotNull(factory.Observable);

            // Create node
            var node = LorsaRa.Modelling.Scene.Nodes.Helper.Node(geometry);
            sceneEditor.SceneManager.Scene.Children.Add(node);

            // Create Snapper
            var snapper = new LorsaRa.Modelling.Scene.D2.Snapper();
            snapper.Subscribe(sceneEditor);
            snapper.IsEnabled = true;

            factory.CloneGeometryOnManipulationNodeMove = true;

            // Enable factory
            factory.IsEnabled = true;
            factory.AutoReset = false;
            factory.ManipulationNodeTemplate = new SceneNode<Vector2>();

            // Add manipulation points
            factory.AddManipulationNodes(node);
            var mNode = sceneEditor.SceneManager.Root.Children.First(n => n.IsFactoryManipulationNode());
            mNode.Transform(MatrixD2.Translation(0.1, 0));

            // Check that the node has been cloned
            Assert.AreNotEqual(geometry, node.Geometry);

            var geometry2 = node.Geometry;

            mNode.Transform(MatrixD2.Translation(0.1, 0));

            // Check that the node geometry hasn't been cloned again after the first time
            Assert.AreEqual(geometry2, node.Geometry);
            factory.RemoveManipulationNodes(node);

            // Repeat the test without cloning
            factory.CloneGeometryOnManipulationNodeMove = false;

            factory.AddManipulationNodes(node);
            mNode = sceneEditor.SceneManager.Root.Children.First(n => n.IsFactoryManipulationNode());
            mNode.Transform(MatrixD2.Translation(0.1, 0));

            Assert.AreEqual(geometry2, node.Geometry);
        }

        /// <summary>
        /// Asserts the state right after AddPoint succeeds. The given node is the edited node, the
        /// only available property is "EditorData.Position", and neither going back nor finishing
        /// is allowed yet.
        /// </summary>
        public static void AssertAddPointStart<G, V>(this GeometryNodeFactory<G, V> factory, ISceneNode<V> node, object parameter = null)
            where G : class, IGeometry<V>
            where V : struct, IVector<V, double>
        {
            // Act
            Assert.IsTrue(factory.AddPoint(node, parameter));

            // Test
            Assert.AreEqual(node, factory.EditedNode);
            Assert.AreEqual(1, factory.AvailableProperties.Count());
            Assert.IsTrue(factory.AvailableProperties.Any(p => p.Name == "EditorData.Position"));
            Assert.IsFalse(factory.OnCanBack());
            Assert.IsFalse(factory.OnCanFinish());
        }

        public static void AssertManipulationNodes(this IList<ISceneNode<Vector3>> manipulationNodes, Vector3[] positions, Vector3[] directions, MatrixD3 transformation)
        {
            // The loop runs over the nodes, so the arrays need at least as many entries; extra
            // entries are ignored and shorter arrays throw on indexing.
            for (var i = 0; i < manipulationNodes.Count; i++)
            {
                ISceneNode<Vector3> n = manipulationNodes[i];

                // The node's global offset is compared with the transformed positions[i], within a
                // tolerance of 1e-6.
                LorsaRa.Math.LinearAlgebra.Helper.AssertAreEqual(transformation.TransformPoint(positions[i]), n.GlobalTransformation.ToMatrixD3().Offset, 1e-6);
                // The node's move constraint is compared with directions[i] passed through
                // TransformVector, not TransformPoint.
                LorsaRa.Math.LinearAlgebra.Helper.AssertAreEqual(transformation.TransformVector(directions[i]), n.ManipulationPointMoveConstraint(), 1e-6);
            }
        }

        /// <summary>
        /// Same position check as the overload above, without checking move constraints.
        /// </summary>
        public static void AssertManipulationNodes(this IList<ISceneNode<Vector3>> manipulationNodes, Vector3[] positions, MatrixD3 transformation)
        {
            for (var i = 0; i < manipulationNodes.Count; i++)
            {
                ISceneNode<Vector3> n = manipulationNodes[i];

                LorsaRa.Math.LinearAlgebra.Helper.AssertAreEqual(transformation.TransformPoint(positions[i]), n.GlobalTransformation.ToMatrixD3().Offset, 1e-6);
            }
        }

        /// <summary>
        /// 2D form of the position check, using MatrixD2 and ToMatrixD2().Offset with the same 1e-6
        /// tolerance.
        /// </summary>
        public static void AssertManipulationNodes(this IList<ISceneNode<Vector2>> manipulationNodes, Vector2[] positions, MatrixD2 transformation)
        {
            for (var i = 0; i < manipulationNodes.Count; i++)
            {
                ISceneNode<Vector2> n = manipulationNodes[i];

                LorsaRa.Math.LinearAlgebra.Helper.AssertAreEqual(transformation.TransformPoint(positions[i]), n.GlobalTransformation.ToMatrixD2().Offset, 1e-6);
            }
        }

        /// <summary>
        /// Writes the item with LorsaRa.Common's and LorsaRa.Math's serializers and reads it back with their activators.
        /// </summary>
        public static object SaveAndReopen(object item)
        {
            Writer writer = new Writer();
            // Only the Common basic-type and Math serializators are registered on the writer.
            LorsaRa.Common.Helper.AddXMLBasicTypeSerializators(writer);
            LorsaRa.Math.Helper.AddXMLSerializators(writer);
            // The item is serialized with SerializationType.Attribute before any XML text is
            // produced.
            writer.Serialize(item, SerializationType.Attribute);
            StringWriter text = new StringWriter();
            // Disposing the XmlTextWriter flushes it into the StringWriter, which must happen
            // before text.ToString() is read for the reader.
            using (XmlTextWriter xw = new XmlTextWriter(text))
                writer.Write(xw);

            Reader reader = new Reader();
            // Deserializers are registered through an initializator that receives the reader,
            // passing its Version so the registrations match the version the reader holds.
            reader.Initializators.Add(r =>
            {
                LorsaRa.Common.Helper.AddXMLBasicTypeDeserializators(r.Version, r.Activators, r.XmlParsers);
                LorsaRa.Math.Helper.AddXMLActivators(r.Version, r.Activators, r.XmlParsers);
            });
            using (XmlTextReader xr = new XmlTextReader(new StringReader(text.ToString())))
                reader.Read(xr);
            // Only the first deserialized object is returned; First throws if nothing was
            // deserialized.
            return reader.Deserialize().First();
        }
    }
}
