using Microsoft.VisualStudio.TestTools.UnitTesting;
using LorsaRa.Common.Collections;
using LorsaRa.Common.Events;
using LorsaRa.Common.StateMachine;
using LorsaRa.Math.LinearAlgebra;
using LorsaRa.Math.LinearAlgebra.Geometry;
using LorsaRa.Math.LinearAlgebra.Geometry.D3;
using LorsaRa.Modelling.Scene;
using LorsaRa.Modelling.Scene.D3;
using LorsaRa.Modelling.Scene.D3.Factories;
using LorsaRa.Modelling.Scene.Materials;
using LorsaRa.Modelling.Scene.Nodes;
using LorsaRa.Modelling.Scene.Nodes.D3;
using System;
using System.Linq;

namespace LorsaRa.Modelling.Tests.Scene.D3.Factories
{
  [TestClass]
  public class D3TriangleNodeFactoryTests
    : TestBase
  {
    [TestMethod]
    public void TriangleNodeFactoryInitialization()
    {
      var factory = new TriangleNodeFactory();

      // A new factory must sit in the end state until it is enabled. The 4 and 1 are the defaults
      // the shared helper checks, and the triangle factory must match them.
      Helper.AssertDefaultFactoryValues(
        factory, 
        ObservableWithStateMachine<Vector3>.EndState,
        4,
        1);
    }

    [TestMethod]
    public void TriangleNodeFactoryStateMachine()
    {
      Helper.InitSceneEditor3D(
        out SceneManager sceneManager,
        out SceneEditorHost sceneEditor,
        out var _);

      var factory = new TriangleNodeFactory();

      // activate factory
      Assert.IsTrue(factory.Subscribe(sceneEditor));
      Assert.IsNotNull(factory.Observable);

      // The snapper must be subscribed to the same editor and enabled. Otherwise the clicks are
      // not snapped and the expected corner coordinates no longer hold.
      var snapper = new LorsaRa.Modelling.Scene.D3.Snapper();

      // activate snapper
      snapper.Subscribe(sceneEditor);
      snapper.IsEnabled = true;

      // activate factory
      factory.IsEnabled = true;

      // state machine will be in first state
      Assert.AreEqual(ObservableWithStateMachine<Vector3>.BeginState, factory.StateMachine.State);

      // we start with the first point
      // we set the cursor position from outside the sceneEditor. Its a bit of cheating, not having the mouse involved,
      // but hopefully it works
      sceneEditor.CursorPositionOnViewportWithoutSnap = new Vector2(100, 100);
      // Firing the click handler directly skips real mouse input but still goes through the same
      // snapping and factory path.
      sceneEditor.OnSceneViewerMouseLeftButtonClick();

      // that should bring us to the second point
      Assert.AreEqual("SecondPoint", factory.StateMachine.State);

      // do the same with the second point
      sceneEditor.CursorPositionOnViewportWithoutSnap = new Vector2(200, 100);
      sceneEditor.OnSceneViewerMouseLeftButtonClick();

      // that should bring us to the third point
      Assert.AreEqual("ThirdPoint", factory.StateMachine.State);

      // do the same with the third point
      sceneEditor.CursorPositionOnViewportWithoutSnap = new Vector2(200, 200);
      sceneEditor.OnSceneViewerMouseLeftButtonClick();

      // that should bring us to the end state
      Assert.AreEqual(ObservableWithStateMachine<Vector3>.EndState, factory.StateMachine.State);

      // and the factory should also be disabled
      Assert.IsFalse(factory.IsEnabled);

      // First() throws if no triangle node was added, so the test fails there before reaching the
      // null check.
      var node = sceneManager.Scene.Children.Where(n => (n as IGeometryNode<Vector3>)?.Geometry is Triangle).First() as IGeometryNode<Vector3>;
      Assert.IsNotNull(node);

      var triangle = node.Geometry as Triangle;
      // Three clicks at viewport (100,100), (200,100) and (200,200) land on these points only
      // because the snapper is enabled and the default 3D editor camera is used. Changing either
      // changes the expected coordinates.
      Math.LinearAlgebra.Helper.AssertAreEqual(new Vector3(-4.2, 0, -2.5), triangle.Point1, 1E-12);
      Math.LinearAlgebra.Helper.AssertAreEqual(new Vector3(-3.3, 0, -2.5), triangle.Point2, 1E-12);
      Math.LinearAlgebra.Helper.AssertAreEqual(new Vector3(-3.3, 0, -1.7), triangle.Point3, 1E-12);
    }

    [TestMethod]
    public void TriangleNodeFactoryDisablingFactoryClearsEditedNode()
    {
      Helper.InitSceneEditor3D(
          out SceneManager sceneManager,
          out SceneEditorHost sceneEditor,
          out var _);

      var factory = new TriangleNodeFactory();

      // activate factory
      Assert.IsTrue(factory.Subscribe(sceneEditor));
      Assert.IsNotNull(factory.Observable);

      var snapper = new LorsaRa.Modelling.Scene.D3.Snapper();

      // activate snapper
      snapper.Subscribe(sceneEditor);
      snapper.IsEnabled = true;

      // activate factory
      factory.IsEnabled = true;

      // state machine will be in first state
      Assert.AreEqual(ObservableWithStateMachine<Vector3>.BeginState, factory.StateMachine.State);

      // we start with the first point
      // we set the cursor position from outside the sceneEditor. Its a bit of cheating, not having the mouse involved,
      // but hopefully it works
      sceneEditor.CursorPositionOnViewportWithoutSnap = new Vector2(100, 100);
      sceneEditor.OnSceneViewerMouseLeftButtonClick();

      // that should bring us to the second point
      Assert.AreEqual("SecondPoint", factory.StateMachine.State);

      // force disable the factory
      factory.IsEnabled = false;

      // assert that the factory and created node have been reset
      Assert.AreEqual(ObservableWithStateMachine<Vector3>.EndState, factory.StateMachine.State);
      Assert.IsNull(factory.EditedNode);
    }

    [TestMethod]
    public void TriangleNodeFactoryDisablingWithAutoResetFactoryClearsEditedNode()
    {
      Helper.InitSceneEditor3D(
          out SceneManager sceneManager,
          out SceneEditorHost sceneEditor,
          out var _);

      var factory = new TriangleNodeFactory();
      factory.AutoReset = true;

      // activate factory
      Assert.IsTrue(factory.Subscribe(sceneEditor));
      Assert.IsNotNull(factory.Observable);

      var snapper = new LorsaRa.Modelling.Scene.D3.Snapper();

      // activate snapper
      snapper.Subscribe(sceneEditor);
      snapper.IsEnabled = true;

      // activate factory
      factory.IsEnabled = true;

      // state machine will be in first state
      Assert.AreEqual(ObservableWithStateMachine<Vector3>.BeginState, factory.StateMachine.State);

      // we start with the first point
      // we set the cursor position from outside the sceneEditor. Its a bit of cheating, not having the mouse involved,
      // but hopefully it works
      sceneEditor.CursorPositionOnViewportWithoutSnap = new Vector2(100, 100);
      sceneEditor.OnSceneViewerMouseLeftButtonClick();

      // the second point
      sceneEditor.CursorPositionOnViewportWithoutSnap = new Vector2(200, 100);
      sceneEditor.OnSceneViewerMouseLeftButtonClick();

      // the third point
      sceneEditor.CursorPositionOnViewportWithoutSnap = new Vector2(200, 200);
      sceneEditor.OnSceneViewerMouseLeftButtonClick();

      // Disabling after a completed triangle must still clear the node that auto reset had already
      // started for the next triangle.
      factory.IsEnabled = false;

      // assert that the factory and created node have been reset
      Assert.AreEqual(ObservableWithStateMachine<Vector3>.EndState, factory.StateMachine.State);
      Assert.IsNull(factory.EditedNode);
    }

    [TestMethod]
    public void TriangleNodeFactoryStateMachineWithAutoReset()
    {
      Helper.InitSceneEditor3D(
        out SceneManager sceneManager,
        out SceneEditorHost sceneEditor,
        out var _);

      var factory = new TriangleNodeFactory();
      factory.AutoReset = true;

      // activate factory
      Assert.IsTrue(factory.Subscribe(sceneEditor));
      Assert.IsNotNull(factory.Observable);

      var snapper = new LorsaRa.Modelling.Scene.D3.Snapper();

      // activate snapper
      snapper.Subscribe(sceneEditor);
      snapper.IsEnabled = true;

      // activate factory
      factory.IsEnabled = true;
      // The scene already holds one child before any click. After the first triangle is finished
      // the count must be 2, which shows a node was added and not replaced.
      Assert.AreEqual(1, sceneManager.Scene.Children.Count);

      int changeCount = 0;
      // The handler is attached after enabling, so the transition made by enabling itself is not
      // counted.
      factory.StateMachine.PropertyChanged += (s,e) => changeCount++;
      // state machine will be in first state
      Assert.AreEqual(ObservableWithStateMachine<Vector3>.BeginState, factory.StateMachine.State);

      // we start with the first point
      // we set the cursor position from outside the sceneEditor. Its a bit of cheating, not having the mouse involved,
      // but hopefully it works
      sceneEditor.CursorPositionOnViewportWithoutSnap = new Vector2(100, 100);
      sceneEditor.OnSceneViewerMouseLeftButtonClick();

      // that should bring us to the second point
      Assert.AreEqual("SecondPoint", factory.StateMachine.State);
      Assert.AreEqual(1, changeCount);

      // do the same with the second point
      sceneEditor.CursorPositionOnViewportWithoutSnap = new Vector2(200, 200);
      sceneEditor.OnSceneViewerMouseLeftButtonClick();

      // that should bring us to the third point
      Assert.AreEqual("ThirdPoint", factory.StateMachine.State);
      Assert.AreEqual(2, changeCount);

      // now click outside any triangle will create a new node immediately after 
      // the third point has been entered
      sceneEditor.CursorPositionOnViewportWithoutSnap = new Vector2(100, 300);
      // Capture the node before the third click, so the next assert can show that auto reset
      // replaced it with a fresh node.
      var created = factory.EditedNode; // node which will be finished
      sceneEditor.OnSceneViewerMouseLeftButtonClick();
      // must have created a new node now
      Assert.AreNotEqual(created, factory.EditedNode);
      Assert.AreEqual(ObservableWithStateMachine<Vector3>.BeginState, factory.StateMachine.State);
      Assert.IsTrue(factory.IsEnabled);

      // Each click raises PropertyChanged once, giving 1 and then 2. The third click raises it
      // twice, once for the end state and once for the automatic return to the begin state, so the
      // count jumps from 2 to 4.
      Assert.AreEqual(4, changeCount);

      // and there should be 2 child nodes in Scene now
      Assert.AreEqual(2, sceneManager.Scene.Children.Count);
    }

    [TestMethod]
    public void TriangleNodeFactoryRemovePoint()
    {
      var factory = new TriangleNodeFactory();
      var node = new Triangle(
        new Vector3(0, 0, 0),
        new Vector3(1, 0, 0),
        new Vector3(1, 1, 0));
      Helper.AssertRemovePointIsNotSupported(
        factory,
        node);
    }

    [TestMethod]
    public void TriangleNodeFactoryAddPoint()
    {
      Helper.InitSceneEditor3D(
        out SceneManager sceneManager,
        out SceneEditorHost sceneEditor,
        out var _);

      var factory = new TriangleNodeFactory();
      // AddManipulationNodes needs a template to copy handles from. With no template set, there
      // would be no handles to find.
      factory.ManipulationNodeTemplate = new SceneNode<Vector3>();
      // activate factory
      Assert.IsTrue(factory.Subscribe(sceneEditor));

      // create example triangle node
      var exampleNode = new Triangle(
        new Vector3(0, 0, 0),
        new Vector3(1, 0, 0),
        new Vector3(1, 1, 0)).Node3D();

      // use factory to create manipulation nodes for example triangle
      Assert.IsTrue(factory.AddManipulationNodes(exampleNode));

      // get manipulation nodes belonging to node
      var manipulationNodes = sceneManager.Root.Children.Where(
        n => LorsaRa.Modelling.Scene.Helper.IsFactoryManipulationNode(n)).ToArray();

      // adding corners is not supported
      Assert.IsFalse(factory.AddPoint(exampleNode, null));
      // The call must also fail for a node that is neither a triangle nor a handle of the factory.
      Assert.IsFalse(factory.AddPoint(new SceneNode<Vector3>(), null));
      // A manipulation handle is not a point that can be inserted, so the call is rejected here as
      // well.
      Assert.IsFalse(factory.AddPoint(manipulationNodes[1], null));
    }

    [TestMethod]
    public void TriangleNodeFactoryManipulationNodeMoved()
    {
      Helper.InitSceneEditor3D(
        out SceneManager sceneManager,
        out SceneEditorHost sceneEditor,
        out var _);

      var factory = new TriangleNodeFactory();
      var sm = factory.StateMachine;
      var states = sm.States;
      factory.ManipulationNodeTemplate = new SceneNode<Vector3>();
      // activate factory
      Assert.IsTrue(factory.Subscribe(sceneEditor));

      // create example polygon
      var triangle = new Triangle(
        new Vector3(0, 0, 0),
        new Vector3(1, 0, 0),
        new Vector3(1, 1, 0));
      var exampleNode = triangle.Node3D();

      // move the triangle with a transformation
      exampleNode.Transform(MatrixD3.Translation(1, 2, 0));

      // use factory to create manipulation nodes for example triangle
      Assert.IsTrue(factory.AddManipulationNodes(exampleNode));

      // get manipulation nodes belonging to node
      var manipulationNodes = sceneManager.Root.Children.Where(
        n => LorsaRa.Modelling.Scene.Helper.IsFactoryManipulationNode(n)).ToArray();

      // assert that there are 3 manipulation nodes
      Assert.AreEqual(3, manipulationNodes.Length);

      // move first point of polygon
      manipulationNodes[0].Transform(MatrixD3.Translation(-0.01, -0.01, 0));

      // check polygon
      Math.LinearAlgebra.Helper.AssertAreEqual(new Vector3(-0.01, -0.01, 0), triangle.BorderCorners[0], 1E-6);
      Math.LinearAlgebra.Helper.AssertAreEqual(new Vector3(1, 0, 0), triangle.BorderCorners[1], 1E-6);
      Math.LinearAlgebra.Helper.AssertAreEqual(new Vector3(1, 1, 0), triangle.BorderCorners[2], 1E-6);

      // move second point of polygon
      manipulationNodes[1].Transform(MatrixD3.Translation(0.01, -0.01, 0));

      // check polygon
      Math.LinearAlgebra.Helper.AssertAreEqual(new Vector3(-0.01, -0.01, 0), triangle.BorderCorners[0], 1E-6);
      Math.LinearAlgebra.Helper.AssertAreEqual(new Vector3(1.01, -0.01, 0), triangle.BorderCorners[1], 1E-6);
      Math.LinearAlgebra.Helper.AssertAreEqual(new Vector3(1, 1, 0), triangle.BorderCorners[2], 1E-6);

      // move third  point of polygon
      manipulationNodes[2].Transform(MatrixD3.Translation(0, 0.02, 0));

      // check polygon
      Math.LinearAlgebra.Helper.AssertAreEqual(new Vector3(-0.01, -0.01, 0), triangle.BorderCorners[0], 1E-6);
      Math.LinearAlgebra.Helper.AssertAreEqual(new Vector3(1.01, -0.01, 0), triangle.BorderCorners[1], 1E-6);
      Math.LinearAlgebra.Helper.AssertAreEqual(new Vector3(1, 1.02, 0), triangle.BorderCorners[2], 1E-6);
    }

    [TestMethod]
    public void CloneGeometryOnManipulationNodeMove()
    {
        // The third corner lies at (1,0,1), so this triangle sits in the XZ plane, unlike the XY
        // triangles in the other tests.
        Helper.AssertCloneGeometryOnManipulationNodeMove(
            new TriangleNodeFactory(),
            new Triangle(
                new Vector3(0, 0, 0),
                new Vector3(1, 0, 0),
                new Vector3(1, 0, 1)));
    }

    [TestInitialize]
    public void Init()
    {
      // Resources are static. Clearing and adding them again before each test keeps lookups the
      // same whatever order the tests run in.
      LorsaRa.Common.Collections.ResourceValue<string>.ClearResources();
      LorsaRa.Common.Collections.ResourceValue<string>.AddResourceSet(Modelling.Properties.Resources.ResourceManager);
      LorsaRa.Common.Collections.ResourceValue<string>.AddResourceSet(Math.Properties.Resources.ResourceManager);
    }
  }
}
