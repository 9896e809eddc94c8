/*
 * Tests how the scene manager's traversal predicates change which node repeated clicks select.
 * Each test builds a scene viewer and enables a snapper and a selector on the editor host. It then
 * puts line nodes under group nodes and sets one predicate. Finally it clicks the same point
 * several times, asserting after each click that exactly one node is selected and which one it is.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using LorsaRa.Modelling;
using LorsaRa.Modelling.Scene;
using LorsaRa.Modelling.Scene.D2;
using LorsaRa.Modelling.Scene.Nodes;
using LorsaRa.Modelling.Scene.Nodes.D2;
using LorsaRa.Math.LinearAlgebra;
using LorsaRa.Math.LinearAlgebra.Geometry.D2;
using LorsaRa.Modelling.Scene.Materials;
using static LorsaRa.Modelling.Scene.Nodes.Helper;

namespace LorsaRa.Modelling.Tests.Scene.D2
{
	public partial class SelectorTests
		: TestBase
	{
		/// <summary>
		/// With the start predicate rejecting l1, every click on l1 is expected to select its group
		/// g. Clicks on l2, which the predicate accepts, are expected to alternate between l2 and
		/// g.
		/// </summary>
		[TestMethod]
		public void SelectionWithNodeTranversalStartPredicate()
		{
			Helper.InitSceneViewer(out SceneManager sm, 
				out SceneEditorHost sh,
				out RenderWindow<Vector2> rw);

			Snapper s = new Snapper();
			s.Subscribe(sh);
			s.IsEnabled = true;

			IMaterial<Vector2> mtrl = LorsaRa.Modelling.Scene.Helper.CreateDefaultSceneViewMode2D().DefaultMaterial;
			Selector sl = new Selector(mtrl, mtrl);
			// With this near-zero tolerance the clicks below are placed exactly on line endpoints.
			sl.HitTestTolerance = 1E-12;
			sl.Subscribe(sh);
			sl.IsEnabled = true;

			sm.Scene = new SceneNode<Vector2>();
			GeometryNode<Line> l1 = Helper.Node2D(new Line(new Vector2(-2, -3), new Vector2(2, -3)));
			GeometryNode<Line> l2 = Helper.Node2D(new Line(new Vector2(-2, +3), new Vector2(2, +3)));
			// Both lines share the one group g, so a click on either can resolve to g.
			GroupNode g = new GroupNode(l1, l2);
			sm.Scene.Children.Add(g);

			sm.NodeTranversalStartPredicate = n => n != l1;

			Helper.MoveCursorAndClick(sh, new Vector2(-2, -3));
			Assert.AreEqual(1, sm.SelectedNodes.Count);
			Assert.IsTrue(sm.SelectedNodes.Contains(g));

			Helper.MoveCursorAndClick(sh, new Vector2(-2, -3));
			Assert.AreEqual(1, sm.SelectedNodes.Count);
			Assert.IsTrue(sm.SelectedNodes.Contains(g));

			Helper.MoveCursorAndClick(sh, new Vector2(-2, -3));
			Assert.AreEqual(1, sm.SelectedNodes.Count);
			Assert.IsTrue(sm.SelectedNodes.Contains(g));


			// (2, 3) is an endpoint of l2, so the clicks here are expected to give l2, then g,
			// then l2 again.
			Helper.MoveCursorAndClick(sh, new Vector2(2, 3));
			Assert.AreEqual(1, sm.SelectedNodes.Count);
			Assert.IsTrue(sm.SelectedNodes.Contains(l2));

			Helper.MoveCursorAndClick(sh, new Vector2(2, 3));
			Assert.AreEqual(1, sm.SelectedNodes.Count);
			Assert.IsTrue(sm.SelectedNodes.Contains(g));

			Helper.MoveCursorAndClick(sh, new Vector2(2, 3));
			Assert.AreEqual(1, sm.SelectedNodes.Count);
			Assert.IsTrue(sm.SelectedNodes.Contains(l2));
		}

		/// <summary>
		/// With the end predicate true only for g, clicks on l1 are expected to alternate between g
		/// and l1. The outer group g2 is never the asserted selection.
		/// </summary>
		[TestMethod]
		public void SelectionWithNodeTranversalEndPredicate()
		{
			Helper.InitSceneViewer(out SceneManager sm,
				out SceneEditorHost sh,
				out RenderWindow<Vector2> rw);

			Snapper s = new Snapper();
			s.Subscribe(sh);
			s.IsEnabled = true;

			IMaterial<Vector2> mtrl = LorsaRa.Modelling.Scene.Helper.CreateDefaultSceneViewMode2D().DefaultMaterial;
			Selector sl = new Selector(mtrl, mtrl);
			sl.HitTestTolerance = 1E-12;
			sl.Subscribe(sh);
			sl.IsEnabled = true;

			sm.Scene = new SceneNode<Vector2>();
			GeometryNode<Line> l1 = Helper.Node2D(new Line(new Vector2(-2, -3), new Vector2(2, -3)));
			GroupNode g = new GroupNode(l1);
			// The nesting is g2, then g, then l1, so g sits between the outer group and the line.
			GroupNode g2 = new GroupNode(g);
			sm.Scene.Children.Add(g2);

			sm.NodeTranversalEndPredicate = n => n == g;

			Helper.MoveCursorAndClick(sh, new Vector2(-2, -3));
			Assert.AreEqual(1, sm.SelectedNodes.Count);
			Assert.IsTrue(sm.SelectedNodes.Contains(g));

			Helper.MoveCursorAndClick(sh, new Vector2(-2, -3));
			Assert.AreEqual(1, sm.SelectedNodes.Count);
			Assert.IsTrue(sm.SelectedNodes.Contains(l1));

			Helper.MoveCursorAndClick(sh, new Vector2(-2, -3));
			Assert.AreEqual(1, sm.SelectedNodes.Count);
			Assert.IsTrue(sm.SelectedNodes.Contains(g));
		}
	}
}
