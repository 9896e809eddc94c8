/*
 * Tests the 2D Snapper against the scene viewer built by Helper.InitSceneViewer. Each test
 * subscribes a Snapper to the SceneEditorHost, writes a raw viewport cursor position, then checks
 * the snapped viewport position, the world position and the scene manager's highlighted nodes. The
 * asserts show viewport (600, 400) mapping to the world origin at 120 pixels per world unit, with
 * y pointing up in the world, so (1200, 400) is world (5, 0). The tests cover working-plane
 * rounding, snapping to a line endpoint, nodes listed in IgnoredNodes, and choosing between
 * coincident nodes through SceneNodeIndexGetter.
 */
using LorsaRa.Math.LinearAlgebra;
using LorsaRa.Math.LinearAlgebra.Geometry;
using LorsaRa.Math.LinearAlgebra.Geometry.D2;
using LorsaRa.Modelling.Scene;
using LorsaRa.Modelling.Scene.D2;
using LorsaRa.Modelling.Scene.Nodes;
using LorsaRa.Modelling.Scene.Nodes.D2;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using static LorsaRa.Modelling.Scene.Nodes.Helper;
using MathHelper = LorsaRa.Math.LinearAlgebra.Helper;

namespace LorsaRa.Modelling.Tests.Scene.D2
{
	[TestClass]
	public class SnapperTests : TestBase
	{
		/// <summary>
		/// Runs with SnapToWorkingPlane left at its default, which the asserts show rounds world
		/// positions to steps of 0.1 units.
		/// </summary>
		[TestMethod]
		public void SnapperD2()
		{
			Helper.InitSceneViewer(out SceneManager d2SceneManager, out SceneEditorHost host, out RenderWindow<Vector2> renderWindow);

			// Subscribe connects the snapper to the host whose cursor properties are read below,
			// and IsEnabled switches snapping on.
			Snapper d2Snapper = new Snapper();
			d2Snapper.Subscribe(host);
			d2Snapper.IsEnabled = true;

			// Setting the raw position drives snapping: CursorPositionOnViewport and
			// CursorPositionInWorld return the snapped results, while the raw property keeps the
			// value that was written.
			host.CursorPositionOnViewportWithoutSnap = new Vector2(600, 400);
			MathHelper.AssertAreEqual(new Vector2(0, 0), host.CursorPositionInWorld, 1e-12);
			MathHelper.AssertAreEqual(new Vector2(600, 400), host.CursorPositionOnViewport, 1e-12);
			MathHelper.AssertAreEqual(new Vector2(600, 400), host.CursorPositionOnViewportWithoutSnap, 1e-12);

			// A 2 px offset is 2/120 of a unit, well under half the 0.1 step, so the cursor snaps
			// back to the origin.
			host.CursorPositionOnViewportWithoutSnap = new Vector2(600, 402);
			MathHelper.AssertAreEqual(new Vector2(0, 0), host.CursorPositionInWorld, 1e-12);
			MathHelper.AssertAreEqual(new Vector2(600, 400), host.CursorPositionOnViewport, 1e-12);
			MathHelper.AssertAreEqual(new Vector2(600, 402), host.CursorPositionOnViewportWithoutSnap, 1e-12);

			// 6 px is exactly 0.05 units, half a step, and still snaps back to 400.
			host.CursorPositionOnViewportWithoutSnap = new Vector2(600, 406);
			MathHelper.AssertAreEqual(new Vector2(0, 0), host.CursorPositionInWorld, 1e-12);
			MathHelper.AssertAreEqual(new Vector2(600, 400), host.CursorPositionOnViewport, 1e-12);
			MathHelper.AssertAreEqual(new Vector2(600, 406), host.CursorPositionOnViewportWithoutSnap, 1e-12);

			// 7 px is about 0.058 units and rounds to world y -0.1, which is viewport y 400 + 0.1
			// * 120 = 412, because screen y grows downward.
			host.CursorPositionOnViewportWithoutSnap = new Vector2(600, 407);
			MathHelper.AssertAreEqual(new Vector2(0, -0.1), host.CursorPositionInWorld, 1e-12);
			MathHelper.AssertAreEqual(new Vector2(600, 412), host.CursorPositionOnViewport, 1e-12);
			MathHelper.AssertAreEqual(new Vector2(600, 407), host.CursorPositionOnViewportWithoutSnap, 1e-12);

			// 600 px to the right is exactly 5 units, a grid point, so neither position moves.
			host.CursorPositionOnViewportWithoutSnap = new Vector2(1200, 400);
			MathHelper.AssertAreEqual(new Vector2(5, 0), host.CursorPositionInWorld, 1e-12);
			MathHelper.AssertAreEqual(new Vector2(1200, 400), host.CursorPositionOnViewport, 1e-12);
			MathHelper.AssertAreEqual(new Vector2(1200, 400), host.CursorPositionOnViewportWithoutSnap, 1e-12);

			// The corner maps to world (-5, 400/120 ≈ 3.333). The y value rounds to 3.3, which
			// maps back to viewport y 400 - 3.3 * 120 = 4.
			host.CursorPositionOnViewportWithoutSnap = new Vector2(0, 0);
			MathHelper.AssertAreEqual(new Vector2(-5, 3.3), host.CursorPositionInWorld, 1e-12);
			MathHelper.AssertAreEqual(new Vector2(0, 4), host.CursorPositionOnViewport, 1e-12);
			MathHelper.AssertAreEqual(new Vector2(0, 0), host.CursorPositionOnViewportWithoutSnap, 1e-12);

			// Assigning a new scene and adding the line as a child is what the next assert relies
			// on to find the node in SnapData.
			d2SceneManager.Scene = new LorsaRa.Modelling.Scene.Nodes.SceneNode<Vector2>();
			GeometryNode<Line> node = Helper.Node2D(new Line(new Vector2(-2, -3), new Vector2(3, 2)));
			d2SceneManager.Scene.Children.Add(node);
			Assert.IsTrue(d2SceneManager.SnapData.ContainsKey(node));
			// The transform gives the endpoint's viewport position, (600 - 2 * 120, 400 + 3 * 120)
			// = (360, 760).
			Vector2 nodeStart = renderWindow.SceneViewer.WorldToViewport.TransformPoint(new Vector2(-2, -3));
			host.CursorPositionOnViewportWithoutSnap = new Vector2(nodeStart.X1, nodeStart.X2);
			MathHelper.AssertAreEqual(new Vector2(-2, -3), host.CursorPositionInWorld, 1e-12);
			MathHelper.AssertAreEqual(new Vector2(360, 760), host.CursorPositionOnViewport, 1e-12);
			MathHelper.AssertAreEqual(new Vector2(360, 760), host.CursorPositionOnViewportWithoutSnap, 1e-12);
			// Offsets of 5 px in x and 2 px in y both give back exactly the endpoint, while the
			// raw property keeps the offset.
			host.CursorPositionOnViewportWithoutSnap = new Vector2(nodeStart.X1 + 5, nodeStart.X2);
			MathHelper.AssertAreEqual(new Vector2(-2, -3), host.CursorPositionInWorld, 1e-12);
			MathHelper.AssertAreEqual(new Vector2(360, 760), host.CursorPositionOnViewport, 1e-12);
			MathHelper.AssertAreEqual(new Vector2(365, 760), host.CursorPositionOnViewportWithoutSnap, 1e-12);
			host.CursorPositionOnViewportWithoutSnap = new Vector2(nodeStart.X1, nodeStart.X2 - 2);
			MathHelper.AssertAreEqual(new Vector2(-2, -3), host.CursorPositionInWorld, 1e-12);
			MathHelper.AssertAreEqual(new Vector2(360, 760), host.CursorPositionOnViewport, 1e-12);
			MathHelper.AssertAreEqual(new Vector2(360, 758), host.CursorPositionOnViewportWithoutSnap, 1e-12);
			// Snapping to the line highlights its node. Moving the cursor to the far corner
			// removes the highlight.
			Assert.IsTrue(d2SceneManager.HighlightedNodes.Contains(node));
			host.CursorPositionOnViewportWithoutSnap = new Vector2(0, 0);
			Assert.IsFalse(d2SceneManager.HighlightedNodes.Contains(node));
		}

		/// <summary>
		/// Uses the same line as SnapperD2, but lists it in IgnoredNodes and turns off
		/// working-plane rounding, so the asserts show the raw, unsnapped mapping.
		/// </summary>
		[TestMethod]
		public void SnapperD2IgnoredNodes()
		{
			Helper.InitSceneViewer(out SceneManager d2SceneManager, out SceneEditorHost host, out RenderWindow<Vector2> renderWindow);

			Snapper d2Snapper = new Snapper();
			d2Snapper.Subscribe(host);
			d2Snapper.IsEnabled = true;
			d2Snapper.Settings.SnapToWorkingPlane = false;

			d2SceneManager.Scene = new LorsaRa.Modelling.Scene.Nodes.SceneNode<Vector2>();
			GeometryNode<Line> node = Helper.Node2D(new Line(new Vector2(-2, -3), new Vector2(3, 2)));
			d2SceneManager.Scene.Children.Add(node);
			// Listing the node as ignored does not remove it from SnapData, as the next assert
			// shows, yet none of the later asserts find a snap to it or a highlight.
			d2Snapper.Settings.IgnoredNodes.Add(node);
			Assert.IsTrue(d2SceneManager.SnapData.ContainsKey(node));
			Vector2 nodeStart = renderWindow.SceneViewer.WorldToViewport.TransformPoint(new Vector2(-2, -3));
			// The world position is exactly (-2, -3) here only because the raw cursor already lies
			// on the endpoint.
			host.CursorPositionOnViewportWithoutSnap = new Vector2(nodeStart.X1, nodeStart.X2);
			MathHelper.AssertAreEqual(new Vector2(-2, -3), host.CursorPositionInWorld, 1e-12);
			MathHelper.AssertAreEqual(new Vector2(360, 760), host.CursorPositionOnViewport, 1e-12);
			MathHelper.AssertAreEqual(new Vector2(360, 760), host.CursorPositionOnViewportWithoutSnap, 1e-12);
			Assert.IsFalse(d2SceneManager.HighlightedNodes.Contains(node));

			// With no snapping, the world x follows the raw pixel: (365 - 600) / 120 = -1.958333…
			host.CursorPositionOnViewportWithoutSnap = new Vector2(nodeStart.X1 + 5, nodeStart.X2);
			MathHelper.AssertAreEqual(new Vector2(-1.95833333333333, -3), host.CursorPositionInWorld, 1e-12);
			MathHelper.AssertAreEqual(new Vector2(365, 760), host.CursorPositionOnViewport, 1e-12);
			MathHelper.AssertAreEqual(new Vector2(365, 760), host.CursorPositionOnViewportWithoutSnap, 1e-12);
			Assert.IsFalse(d2SceneManager.HighlightedNodes.Contains(node));

			// In the same way, y = (400 - 758) / 120 = -2.98333…, and the snapped viewport equals
			// the raw one.
			host.CursorPositionOnViewportWithoutSnap = new Vector2(nodeStart.X1, nodeStart.X2 - 2);
			MathHelper.AssertAreEqual(new Vector2(-2, -2.9833333333333343), host.CursorPositionInWorld, 1e-12);
			MathHelper.AssertAreEqual(new Vector2(360, 758), host.CursorPositionOnViewport, 1e-12);
			MathHelper.AssertAreEqual(new Vector2(360, 758), host.CursorPositionOnViewportWithoutSnap, 1e-12);
			Assert.IsFalse(d2SceneManager.HighlightedNodes.Contains(node));
			host.CursorPositionOnViewportWithoutSnap = new Vector2(0, 0);
			Assert.IsFalse(d2SceneManager.HighlightedNodes.Contains(node));
		}

		/// <summary>
		/// Repeats the ignored-node checks for a line added under Root and registered through
		/// AddRootSnapNode, and expects the same results as for a scene child.
		/// </summary>
		[TestMethod]
		public void SnapperD2IgnoredRootNodes()
		{
			Helper.InitSceneViewer(out SceneManager d2SceneManager, out SceneEditorHost host, out RenderWindow<Vector2> renderWindow);

			Snapper d2Snapper = new Snapper();
			d2Snapper.Subscribe(host);
			d2Snapper.IsEnabled = true;
			d2Snapper.Settings.SnapToWorkingPlane = false;

			d2SceneManager.Scene = new LorsaRa.Modelling.Scene.Nodes.SceneNode<Vector2>();
			GeometryNode<Line> node = Helper.Node2D(new Line(new Vector2(-2, -3), new Vector2(3, 2)));
			d2SceneManager.Root.Children.Add(node);
			d2SceneManager.AddRootSnapNode(node);
			d2Snapper.Settings.IgnoredNodes.Add(node);
			Assert.IsTrue(d2SceneManager.SnapData.ContainsKey(node));
			Vector2 nodeStart = renderWindow.SceneViewer.WorldToViewport.TransformPoint(new Vector2(-2, -3));
			host.CursorPositionOnViewportWithoutSnap = new Vector2(nodeStart.X1, nodeStart.X2);
			MathHelper.AssertAreEqual(new Vector2(-2, -3), host.CursorPositionInWorld, 1e-12);
			MathHelper.AssertAreEqual(new Vector2(360, 760), host.CursorPositionOnViewport, 1e-12);
			MathHelper.AssertAreEqual(new Vector2(360, 760), host.CursorPositionOnViewportWithoutSnap, 1e-12);
			Assert.IsFalse(d2SceneManager.HighlightedNodes.Contains(node));

			host.CursorPositionOnViewportWithoutSnap = new Vector2(nodeStart.X1 + 5, nodeStart.X2);
			MathHelper.AssertAreEqual(new Vector2(-1.95833333333333, -3), host.CursorPositionInWorld, 1e-12);
			MathHelper.AssertAreEqual(new Vector2(365, 760), host.CursorPositionOnViewport, 1e-12);
			MathHelper.AssertAreEqual(new Vector2(365, 760), host.CursorPositionOnViewportWithoutSnap, 1e-12);
			Assert.IsFalse(d2SceneManager.HighlightedNodes.Contains(node));

			host.CursorPositionOnViewportWithoutSnap = new Vector2(nodeStart.X1, nodeStart.X2 - 2);
			MathHelper.AssertAreEqual(new Vector2(-2, -2.9833333333333343), host.CursorPositionInWorld, 1e-12);
			MathHelper.AssertAreEqual(new Vector2(360, 758), host.CursorPositionOnViewport, 1e-12);
			MathHelper.AssertAreEqual(new Vector2(360, 758), host.CursorPositionOnViewportWithoutSnap, 1e-12);
			Assert.IsFalse(d2SceneManager.HighlightedNodes.Contains(node));
			host.CursorPositionOnViewportWithoutSnap = new Vector2(0, 0);
			Assert.IsFalse(d2SceneManager.HighlightedNodes.Contains(node));
		}

		/// <summary>
		/// Two lines with identical endpoints offer the same snap points, and the test checks that
		/// exactly one of them is highlighted.
		/// </summary>
		[TestMethod]
		public void SnapperD2SortIndex()
		{
			Helper.InitSceneViewer(out SceneManager d2SceneManager, out SceneEditorHost host, out RenderWindow<Vector2> renderWindow);

			Snapper d2Snapper = new Snapper();
			d2Snapper.Subscribe(host);
			d2Snapper.IsEnabled = true;

			d2SceneManager.Scene = new LorsaRa.Modelling.Scene.Nodes.SceneNode<Vector2>();

			GeometryNode<Line> firstNode = Helper.Node2D(new Line(new Vector2(0, 0), new Vector2(1, 0)));
			GeometryNode<Line> secondNode = Helper.Node2D(new Line(new Vector2(0, 0), new Vector2(1, 0)));
			d2SceneManager.Scene.Children.Add(firstNode);
			d2SceneManager.Scene.Children.Add(secondNode);

			// Set before the cursor moves. With firstNode at index 0, only firstNode is
			// highlighted at the shared start point.
			d2Snapper.SceneNodeIndexGetter = (ISceneNode<Vector2> n) => n == firstNode ? 0 : 1;
			Vector2 nodeStart = renderWindow.SceneViewer.WorldToViewport.TransformPoint(new Vector2(0, 0));
			host.CursorPositionOnViewportWithoutSnap = new Vector2(nodeStart.X1, nodeStart.X2);
			Assert.AreEqual(1, d2SceneManager.HighlightedNodes.Count);
			Assert.IsTrue(d2SceneManager.HighlightedNodes.Contains(firstNode));

			// With the indices swapped, the cursor moves to the shared end (1, 0), which is
			// viewport (720, 400), and now only secondNode is highlighted. The choice therefore
			// follows the index and not the insertion order.
			d2Snapper.SceneNodeIndexGetter = (ISceneNode<Vector2> n) => n == firstNode ? 1 : 0;
			nodeStart = renderWindow.SceneViewer.WorldToViewport.TransformPoint(new Vector2(1, 0));
			host.CursorPositionOnViewportWithoutSnap = new Vector2(nodeStart.X1, nodeStart.X2);
			Assert.AreEqual(1, d2SceneManager.HighlightedNodes.Count);
			Assert.IsTrue(d2SceneManager.HighlightedNodes.Contains(secondNode));
		}
	}
}
