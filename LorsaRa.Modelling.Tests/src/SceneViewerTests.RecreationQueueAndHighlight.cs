/*
 * Tests a 2D scene viewer in two ways: queued view work for a node is dropped once the node leaves
 * its parent, and highlight and selection set on the scene manager reach the views built for a
 * node. Each test builds a view mode with a curve material, a text material and one geometry
 * viewer. It then attaches a scene manager and scene, and calls CreateRootView then RecreateViews
 * before inspecting views. The highlight tests add nodes to HighlightedNodes and SelectedNodes
 * only after views exist.
 */
#region Using Directives

using LorsaRa.Common;
using LorsaRa.Common.Collections;
using LorsaRa.Modelling.Materials;
using LorsaRa.Modelling.Scene;
using LorsaRa.Modelling.Scene.D2;
using LorsaRa.Modelling.Scene.Materials;
using LorsaRa.Modelling.Scene.Nodes;
using LorsaRa.Modelling.Scene.Viewers;
using LorsaRa.Modelling.Scene.Views;
using LorsaRa.Math.LinearAlgebra;
using LorsaRa.Math.LinearAlgebra.Geometry;
using LorsaRa.Math.LinearAlgebra.Geometry.D2;

using D2 = LorsaRa.Modelling.Scene.Nodes.D2;

using Microsoft.VisualStudio.TestTools.UnitTesting;
#endregion

namespace LorsaRa.Modelling.Tests {
	public partial class SceneViewerTests
	{
		/// <summary>
		/// Checks that removing a node from its parent empties the viewer's pending work for it,
		/// while resetting the node's own children does not.
		/// </summary>
		[TestMethod]
		public void SceneViewerClearingParentChildrenWillRemoveThoseChildrenFromViewRecreationQueue() {
			var n1 = Modelling.Scene.Nodes.Helper.Node2D(new Rectangle(2),null);
			var sceneViewModeDefault2D = new SceneViewMode<Vector2>(Materials.Helper.CreateCurveMaterial2D(),
				                                                     new TextMaterial<Vector2>());
			sceneViewModeDefault2D.SetViewers(new ISceneNodeViewer<Vector2>[] { new GeometryNodeViewer() }, null);

			var sceneViewer = new UnitTestSceneViewer2D(sceneViewModeDefault2D);
			sceneViewer.SceneManager             = new SceneManager();
			sceneViewer.SceneManager.Scene       = new SceneNode<Vector2>(n1);

			// UpdateViews runs after the first build so the pending-work check below starts from
			// an empty queue.
			sceneViewer.CreateRootView();
			sceneViewer.RecreateViews();
			sceneViewer.UpdateViews();
			Assert.IsFalse(sceneViewer.HasViewsToUpdate());

			// Queueing n1 for both recreation and update makes work pending, and the test expects
			// the viewer to hold no node views at that point.
			sceneViewer.EnqueViewRecreation(n1);
			sceneViewer.EnqueViewUpdate(n1);
			Assert.IsTrue(sceneViewer.HasViewsToUpdate());
			Assert.IsTrue(sceneViewer.AllSceneNodeViews.IsNullOrEmpty());

			// Resetting n1's own child list is expected to leave n1's queued work in place.
			n1.Children.OnItemsReset();
			Assert.IsTrue(sceneViewer.HasViewsToUpdate());

			// n1.Parent is the scene node created above, so clearing its children detaches n1, and
			// the queued recreation and update for n1 are expected to be dropped.
			n1.Parent.Children.Clear();
			Assert.IsFalse(sceneViewer.HasViewsToUpdate());
		}

		/// <summary>
		/// Checks that a node added directly under the root gets a single view that reflects
		/// highlight and selection set after the views were built.
		/// </summary>
		[TestMethod]
		public void ViewerRootNodeViewIsHighlighted() {
			var n1 = Modelling.Scene.Nodes.Helper.Node2D(new Rectangle(2),null);
			var sceneViewModeDefault2D = new SceneViewMode<Vector2>(Materials.Helper.CreateCurveMaterial2D(),
				                                                     new TextMaterial<Vector2>());
			sceneViewModeDefault2D.SetViewers(new ISceneNodeViewer<Vector2>[] { new GeometryNodeViewer() }, null);

			var sceneViewer = new UnitTestSceneViewer2D(sceneViewModeDefault2D);
			sceneViewer.SceneManager       = new SceneManager();
			sceneViewer.SceneManager.Scene = new SceneNode<Vector2>();
			sceneViewer.SceneManager.Root.Children.Add(n1);

			sceneViewer.CreateRootView();
			sceneViewer.RecreateViews();

			sceneViewer.SceneManager.HighlightedNodes.Add(n1);
			sceneViewer.SceneManager.SelectedNodes.Add(n1);
			ISceneNodeView<Vector2>[] generatedNodeViews = sceneViewer.FindViews(n1);
			Assert.AreEqual(1,generatedNodeViews.Length);

			foreach (var v in generatedNodeViews) {
				Assert.IsTrue(v.IsHighlighted);
				Assert.IsTrue(v.IsSelected);
			}
		}

		[TestMethod]
		public void ViewerViewIsHighlightedAndIsSelectedPropagationToGeneratedNodes() {
			// The third call's result is discarded. generatedNode is marked generated and attached
			// under both child 0 and child 6 of n.
			var n = CreateNodeWithFewGeneratedChildren();
			var generatedNode = CreateNodeWithFewGeneratedChildren();
			CreateNodeWithFewGeneratedChildren();
			generatedNode.SetIsGenerated(true);
			n.Children[0].Children.Add(generatedNode);
			n.Children[6].Children.Add(generatedNode);

			var sceneViewModeDefault2D = new SceneViewMode<Vector2>(Materials.Helper.CreateCurveMaterial2D(),
				                                                     new TextMaterial<Vector2>());
			sceneViewModeDefault2D.SetViewers(new ISceneNodeViewer<Vector2>[] { new GeometryNodeViewer() }, null);

			var sceneViewer = new UnitTestSceneViewer2D(sceneViewModeDefault2D);
			sceneViewer.SceneManager       = new SceneManager();
			sceneViewer.SceneManager.Scene = new SceneNode<Vector2>(n);

			sceneViewer.CreateRootView();
			sceneViewer.RecreateViews();
			// Only n itself is highlighted and selected, so every view found for its children must
			// inherit both flags.
			sceneViewer.SceneManager.HighlightedNodes.Add(n);
			sceneViewer.SceneManager.SelectedNodes.Add(n);

			for (int i = 0; i < 5; i++) {
				ISceneNodeView<Vector2>[] generatedNodeViews = sceneViewer.FindViews(n.Children[i]);
				Assert.AreEqual(1,generatedNodeViews.Length);
				foreach (var v in generatedNodeViews) {
					Assert.IsTrue(v.IsHighlighted);
					Assert.IsTrue(v.IsSelected);
				}
			}
			for (int i = 5; i < 10; i++) {
				ISceneNodeView<Vector2>[] generatedNodeViews = sceneViewer.FindViews(n.Children[i]);
				// Child 6 is expected to yield 11 views, while every other child yields one.
				if (i == 6) {
					Assert.AreEqual(11,generatedNodeViews.Length);
				}
				else {
					Assert.AreEqual(1,generatedNodeViews.Length);
				}
				foreach (var v in generatedNodeViews) {
					Assert.IsTrue(v.IsHighlighted);
					Assert.IsTrue(v.IsSelected);
				}
			}

			// Clearing both sets must reset the flags on the same views, and the view counts are
			// expected to stay unchanged.
			sceneViewer.SceneManager.HighlightedNodes.Clear();
			sceneViewer.SceneManager.SelectedNodes.Clear();

			for (int i = 0; i < 5; i++) {
				ISceneNodeView<Vector2>[] generatedNodeViews = sceneViewer.FindViews(n.Children[i]);
				Assert.AreEqual(1,generatedNodeViews.Length);
				foreach (var v in generatedNodeViews) {
					Assert.IsFalse(v.IsHighlighted);
					Assert.IsFalse(v.IsSelected);
				}
			}
			for (int i = 5; i < 10; i++) {
				ISceneNodeView<Vector2>[] generatedNodeViews = sceneViewer.FindViews(n.Children[i]);
				if (i == 6) {
					Assert.AreEqual(11,generatedNodeViews.Length);
				}
				else {
					Assert.AreEqual(1,generatedNodeViews.Length);
				}
				foreach (var v in generatedNodeViews) {
					Assert.IsFalse(v.IsHighlighted);
					Assert.IsFalse(v.IsSelected);
				}
			}
		}
	}
}
