/*
 * Exercises the 3D selector through a scene view handler. Each test builds a scene of two parallel
 * lines at z = -3 and z = +3, projects world points to viewport coordinates and places the cursor
 * there. It then fires mouse events on the handler and checks the scene manager's selected nodes
 * and the selector's box-selection state. The first test covers single clicks with and without the
 * left Ctrl key, and the second covers drag boxes whose direction picks overlap or intersect mode.
 * Key state comes from replacing the navigation service's key-down implementation.
 */
using LorsaRa.Common.MVVM;
using LorsaRa.Math.LinearAlgebra;
using LorsaRa.Math.LinearAlgebra.Geometry.D3;
using LorsaRa.Modelling.Scene;
using LorsaRa.Modelling.Scene.Nodes;
using LorsaRa.Modelling.Scene.Nodes.D3;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using System;

namespace LorsaRa.Modelling.Tests.Scene.D3
{
	[TestClass]
	public class SelectorD3Tests : TestBase
	{
		[TestMethod]
		public void SelectorD3Selection()
		{
			// InitSceneViewer3D supplies the scene manager sm, the handler svh and the window sw,
			// whose WorldToViewport later maps world points to cursor positions.
			Helper.InitSceneViewer3D(out var sm, out var svh, out var sw);
			//
			var snapper = new Modelling.Scene.D3.Snapper(new Modelling.Scene.D3.SnapperSettings());
			// The snapper and the selector subscribe to the same handler svh, so each simulated
			// mouse event on svh reaches both.
			snapper.Subscribe(svh);
			snapper.IsEnabled = true;
			//
			var material = Modelling.Scene.Helper.CreateDefaultSceneViewMode2D().DefaultMaterial;
			// A tolerance of 1E-12 leaves almost no slack, so clicks are placed exactly on
			// projected line endpoints. The same material is passed for both constructor
			// arguments.
			var selector = new Modelling.Scene.D3.Selector(material, material) { HitTestTolerance = 1E-12 };
			selector.Subscribe(svh);
			selector.IsEnabled = true;
			//
			sm.Scene = new SceneNode<Vector3>();
			var node1 = Modelling.Scene.Nodes.Helper.Node3D(new Line(new Vector3(-2, 0, -3), new Vector3(2, 0, -3)), null);
			var node2 = Modelling.Scene.Nodes.Helper.Node3D(new Line(new Vector3(-2, 0, 3), new Vector3(2, 0, 3)), null);
			sm.Scene.Children.Add(node1);
			sm.Scene.Children.Add(node2);
			// vp1 and vp2 are node1's projected endpoints, and vp3 and vp4 are node2's; only vp1
			// and vp3 serve as click targets.
			var vp1 = sw.SceneViewer.WorldToViewport.TransformPoint(new Vector3(-2, 0, -3));
			var vp2 = sw.SceneViewer.WorldToViewport.TransformPoint(new Vector3(+2, 0, -3));
			var vp3 = sw.SceneViewer.WorldToViewport.TransformPoint(new Vector3(-2, 0, 3));
			var vp4 = sw.SceneViewer.WorldToViewport.TransformPoint(new Vector3(+2, 0, 3));
			//
			svh.CursorPositionOnViewportWithoutSnap = new Vector2(vp1.X1, vp1.X2);
			// A plain click on node1's endpoint selects node1 alone, and a click leaves the box
			// state at None.
			svh.OnSceneViewerMouseLeftButtonClick();
			Assert.AreEqual(1, sm.SelectedNodes.Count);
			Assert.IsTrue(sm.SelectedNodes.Contains(node1));
			Assert.AreEqual(BoxSelectionMode.None, selector.BoxSelectionState);
			//
			svh.CursorPositionOnViewportWithoutSnap = new Vector2(vp3.X1, vp3.X2);
			// Without a modifier a click replaces the selection, so node1 is dropped and only
			// node2 remains.
			svh.OnSceneViewerMouseLeftButtonClick();
			Assert.AreEqual(1, sm.SelectedNodes.Count);
			Assert.IsTrue(sm.SelectedNodes.Contains(node2));
			Assert.AreEqual(BoxSelectionMode.None, selector.BoxSelectionState);
			//
			svh.OnSceneViewerMouseLeftButtonClick();
			Assert.AreEqual(1, sm.SelectedNodes.Count);
			Assert.IsTrue(sm.SelectedNodes.Contains(node2));
			Assert.AreEqual(BoxSelectionMode.None, selector.BoxSelectionState);
			//
			(NavigationService.Current as NavigationService).IsKeyDownImplementation = key => key == MVVMKey.LeftCtrl;
			svh.OnSceneViewerMouseLeftButtonClick();
			Assert.AreEqual(0, sm.SelectedNodes.Count);
			Assert.AreEqual(BoxSelectionMode.None, selector.BoxSelectionState);
			//			
			svh.OnSceneViewerMouseLeftButtonClick();
			Assert.AreEqual(1, sm.SelectedNodes.Count);
			Assert.IsTrue(sm.SelectedNodes.Contains(node2));
			Assert.AreEqual(BoxSelectionMode.None, selector.BoxSelectionState);
			//
			svh.CursorPositionOnViewportWithoutSnap = new Vector2(vp1.X1, vp1.X2);
			// A Ctrl-click on node1 adds it to the selection instead of replacing it.
			svh.OnSceneViewerMouseLeftButtonClick();
			Assert.AreEqual(2, sm.SelectedNodes.Count);
			Assert.IsTrue(sm.SelectedNodes.Contains(node1));
			Assert.IsTrue(sm.SelectedNodes.Contains(node2));
			Assert.AreEqual(BoxSelectionMode.None, selector.BoxSelectionState);
			//
			svh.CursorPositionOnViewportWithoutSnap = new Vector2(0, 0);
			// The asserts expect the viewport origin to hit neither line, and with Ctrl held the
			// empty click keeps both nodes selected.
			svh.OnSceneViewerMouseLeftButtonClick();
			Assert.AreEqual(2, sm.SelectedNodes.Count);
			Assert.IsTrue(sm.SelectedNodes.Contains(node1));
			Assert.IsTrue(sm.SelectedNodes.Contains(node2));
			Assert.AreEqual(BoxSelectionMode.None, selector.BoxSelectionState);
			//
			(NavigationService.Current as NavigationService).IsKeyDownImplementation = key => false;
			// With no key reported as pressed, the same empty click clears the selection.
			svh.OnSceneViewerMouseLeftButtonClick();
			Assert.AreEqual(0, sm.SelectedNodes.Count);
			Assert.AreEqual(BoxSelectionMode.None, selector.BoxSelectionState);
		}
		[TestMethod]
		public void SelectorD3BoxSelection()
		{
			Helper.InitSceneViewer3D(out var sm, out var svh, out var sw);
			//
			var snapper = new Modelling.Scene.D3.Snapper(new Modelling.Scene.D3.SnapperSettings());
			snapper.Subscribe(svh);
			snapper.IsEnabled = true;
			//
			var material = Modelling.Scene.Helper.CreateDefaultSceneViewMode2D().DefaultMaterial;
			var selector = new Modelling.Scene.D3.Selector(material, material) { HitTestTolerance = 1E-12 };
			selector.Subscribe(svh);
			selector.IsEnabled = true;
			//
			sm.Scene = new SceneNode<Vector3>();
			var node1 = Modelling.Scene.Nodes.Helper.Node3D(new Line(new Vector3(-2, 0, -3), new Vector3(2, 0, -3)), null);
			var node2 = Modelling.Scene.Nodes.Helper.Node3D(new Line(new Vector3(-2, 0, 3), new Vector3(2, 0, 3)), null);
			sm.Scene.Children.Add(node1);
			sm.Scene.Children.Add(node2);
			// In world terms vp5 and vp6 span x -1..1 and z -4..4, crossing both lines only in
			// their middle. vp7 and vp8 span x -3..3 and z -4..4, enclosing both lines (x -2..2, z
			// ±3).
			var vp5 = sw.SceneViewer.WorldToViewport.TransformPoint(new Vector3(-1, 0, -4));
			var vp6 = sw.SceneViewer.WorldToViewport.TransformPoint(new Vector3(+1, 0, +4));
			var vp7 = sw.SceneViewer.WorldToViewport.TransformPoint(new Vector3(-3, 0, -4));
			var vp8 = sw.SceneViewer.WorldToViewport.TransformPoint(new Vector3(+3, 0, +4));
			//
			svh.CursorPositionOnViewportWithoutSnap = new Vector2(vp7.X1, vp7.X2);
			// The mode is checked after the cursor moves and before release. Dragging from vp7 to
			// vp8 gives Overlap, and both enclosed lines are selected.
			svh.OnSceneViewerMouseLeftButtonDown();
			svh.CursorPositionOnViewportWithoutSnap = new Vector2(vp8.X1, vp8.X2);
			Assert.AreEqual(BoxSelectionMode.Overlap, selector.BoxSelectionState);
			svh.OnSceneViewerMouseLeftButtonUp();
			Assert.AreEqual(2, sm.SelectedNodes.Count);
			Assert.IsTrue(sm.SelectedNodes.Contains(node1));
			Assert.IsTrue(sm.SelectedNodes.Contains(node2));
			//
			svh.CursorPositionOnViewportWithoutSnap = new Vector2(vp8.X1, vp8.X2);
			// Dragging the same box in reverse gives Intersect, and both lines still qualify.
			svh.OnSceneViewerMouseLeftButtonDown();
			svh.CursorPositionOnViewportWithoutSnap = new Vector2(vp7.X1, vp7.X2);
			Assert.AreEqual(BoxSelectionMode.Intersect, selector.BoxSelectionState);
			svh.OnSceneViewerMouseLeftButtonUp();
			Assert.AreEqual(2, sm.SelectedNodes.Count);
			Assert.IsTrue(sm.SelectedNodes.Contains(node1));
			Assert.IsTrue(sm.SelectedNodes.Contains(node2));
			//
			svh.CursorPositionOnViewportWithoutSnap = new Vector2(vp5.X1, vp5.X2);
			// Overlap with the narrow box selects nothing, since neither line lies wholly inside
			// it. The release also clears the earlier two-node selection.
			svh.OnSceneViewerMouseLeftButtonDown();
			svh.CursorPositionOnViewportWithoutSnap = new Vector2(vp6.X1, vp6.X2);
			Assert.AreEqual(BoxSelectionMode.Overlap, selector.BoxSelectionState);
			svh.OnSceneViewerMouseLeftButtonUp();
			Assert.AreEqual(0, sm.SelectedNodes.Count);
			//
			svh.CursorPositionOnViewportWithoutSnap = new Vector2(vp6.X1, vp6.X2);
			// Intersect with the narrow box selects both lines, because the box crosses each of
			// them.
			svh.OnSceneViewerMouseLeftButtonDown();
			svh.CursorPositionOnViewportWithoutSnap = new Vector2(vp5.X1, vp5.X2);
			Assert.AreEqual(BoxSelectionMode.Intersect, selector.BoxSelectionState);
			svh.OnSceneViewerMouseLeftButtonUp();
			Assert.AreEqual(2, sm.SelectedNodes.Count);
			Assert.IsTrue(sm.SelectedNodes.Contains(node1));
			Assert.IsTrue(sm.SelectedNodes.Contains(node2));
		}
	}
}
