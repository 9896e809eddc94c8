/*
 * Checks box selection in the 2D scene viewer when the line nodes inside two translated groups are
 * flagged as generated. Each drag is driven through the editor host by moving the cursor and then
 * pressing and releasing the left button. The asserts read the selector's mode during the drag and
 * the manager's selected nodes after release. They expect the individual lines, not their group
 * nodes, listed in child order, and each new drag replaces the previous selection.
 */
using Microsoft.VisualStudio.TestTools.UnitTesting;
using LorsaRa.Math;
using LorsaRa.Math.LinearAlgebra;
using LorsaRa.Math.LinearAlgebra.Geometry.D2;
using LorsaRa.Modelling.Scene;
using LorsaRa.Modelling.Scene.D2;
using LorsaRa.Modelling.Scene.Materials;
using LorsaRa.Modelling.Scene.Nodes;
using LorsaRa.Modelling.Scene.Nodes.D2;
using D2Helper = LorsaRa.Modelling.Scene.Nodes.Helper;
using SceneHelper = LorsaRa.Modelling.Scene.Helper;

namespace LorsaRa.Modelling.Tests.Scene.D2
{
	public partial class SelectorTests : TestBase
	{
		[TestMethod]
		public void BoxSelectionWithGeneratedNodes()
		{
			Helper.InitSceneViewer( out SceneManager manager, out SceneEditorHost host,
				out RenderWindow<Vector2> renderWindow );
			Snapper snapper = new Snapper();
			snapper.Subscribe( host );
			snapper.IsEnabled = true;
			IMaterial<Vector2> material = SceneHelper.CreateDefaultSceneViewMode2D().DefaultMaterial;
			Selector selector = new Selector( material, material );
			// A near-zero tolerance keeps hit testing close to the exact line geometry, so the box
			// bounds decide which lines are hit.
			selector.HitTestTolerance = 1e-12;
			selector.Subscribe( host );
			selector.IsEnabled = true;

			manager.Scene = new SceneNode<Vector2>();

			GeometryNode<Line> l1 = D2Helper.Node2D<Line>( new Line( new Vector2( 0, 0 ), new Vector2( 1, 0 ) ) );
			l1.SetIsGenerated(true);
			GeometryNode<Line> l2 = D2Helper.Node2D<Line>( new Line( new Vector2( 0, 0 ), new Vector2( 0, 1 ) ) );
			l2.SetIsGenerated(true);
			SceneNode<Vector2> l12 = new SceneNode<Vector2>( l1, l2 );
			GeometryNode<Line> l3 = D2Helper.Node2D<Line>( new Line( new Vector2( 0, 0 ), new Vector2( 1, 0 ) ) );
			l3.SetIsGenerated(true);
			GeometryNode<Line> l4 = D2Helper.Node2D<Line>( new Line( new Vector2( 0, 0 ), new Vector2( 0, 1 ) ) );
			l4.SetIsGenerated(true);
			SceneNode<Vector2> l34 = new SceneNode<Vector2>( l3, l4 );

			// After these shifts, l1 runs (-3,0)-(-2,0), l2 runs (-3,0)-(-3,1), l3 runs
			// (3,0)-(4,0) and l4 runs (3,0)-(3,1) in scene coordinates.
			l12.Transformation = MatrixD2.Translation( -3, 0 );
			l34.Transformation = MatrixD2.Translation( 3, 0 );

			manager.Scene.Children.Add( l12 );
			manager.Scene.Children.Add( l34 );
			
			// Dragging left to right, from (-4,-1) to (-1,1), gives Overlap mode, and the box x
			// -4..-1, y -1..1 holds only the left group's lines.
			Helper.MoveCursor( host, new Vector2( -4, -1 ) );
			host.OnSceneViewerMouseLeftButtonDown();
			Helper.MoveCursor( host, new Vector2( -1, 1 ) );
			Assert.AreEqual( BoxSelectionMode.Overlap, selector.BoxSelectionState );
			host.OnSceneViewerMouseLeftButtonUp();
			Assert.AreEqual( 2, manager.SelectedNodes.Count );
			Assert.AreEqual( l1, manager.SelectedNodes[0] );
			Assert.AreEqual( l2, manager.SelectedNodes[1] );

			// The box x -4..4, y -1..1 holds all four lines.
			Helper.MoveCursor( host, new Vector2( -4, -1 ) );
			host.OnSceneViewerMouseLeftButtonDown();
			Helper.MoveCursor( host, new Vector2( 4, 1 ) );
			Assert.AreEqual( BoxSelectionMode.Overlap, selector.BoxSelectionState );
			host.OnSceneViewerMouseLeftButtonUp();
			Assert.AreEqual( 4, manager.SelectedNodes.Count );
			Assert.AreEqual( l1, manager.SelectedNodes[0] );
			Assert.AreEqual( l2, manager.SelectedNodes[1] );
			Assert.AreEqual( l3, manager.SelectedNodes[2] );
			Assert.AreEqual( l4, manager.SelectedNodes[3] );

			// Dragging right to left gives Intersect mode, and the same left box crosses l1 and l2
			// only.
			Helper.MoveCursor( host, new Vector2( -1, 1 ) );
			host.OnSceneViewerMouseLeftButtonDown();
			Helper.MoveCursor( host, new Vector2( -4, -1 ) );
			Assert.AreEqual( BoxSelectionMode.Intersect, selector.BoxSelectionState );
			host.OnSceneViewerMouseLeftButtonUp();
			Assert.AreEqual( 2, manager.SelectedNodes.Count );
			Assert.AreEqual( l1, manager.SelectedNodes[0] );
			Assert.AreEqual( l2, manager.SelectedNodes[1] );

			// The box x 3.2..3.5, y -0.5..0.5 crosses l3 at y 0, while l4 at x 3 lies outside it.
			Helper.MoveCursor( host, new Vector2( 3.5, 0.5 ) );
			host.OnSceneViewerMouseLeftButtonDown();
			Helper.MoveCursor( host, new Vector2( 3.2, -0.5 ) );
			Assert.AreEqual( BoxSelectionMode.Intersect, selector.BoxSelectionState );
			host.OnSceneViewerMouseLeftButtonUp();
			Assert.AreEqual( 1, manager.SelectedNodes.Count );
			Assert.AreEqual( l3, manager.SelectedNodes[0] );

			// The box x -1.2..2.5 lies between the two groups and touches none of the lines, so
			// the selection ends empty.
			Helper.MoveCursor( host, new Vector2( 2.5, 0.5 ) );
			host.OnSceneViewerMouseLeftButtonDown();
			Helper.MoveCursor( host, new Vector2( -1.2, -0.5 ) );
			Assert.AreEqual( BoxSelectionMode.Intersect, selector.BoxSelectionState );
			host.OnSceneViewerMouseLeftButtonUp();
			Assert.AreEqual( 0, manager.SelectedNodes.Count );
		}
	}
}
