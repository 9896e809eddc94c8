/*
 * Unit tests drive ExtrudedGeometryVectorNodeFactory through a 3D scene editor built by
 * Helper.InitSceneEditor3D, covering both interactive creation and editing of existing extrusions.
 * Creation tests subscribe the factory and a Snapper to one SceneEditorHost and simulate viewport
 * clicks. They check that the state machine passes from BeginState through "Points" and "Height"
 * to EndState, or back to BeginState when AutoReset is set. Editing tests build an
 * ExtrudedGeometryVector around a Rectangle, Polygon or Ellipse and call AddManipulationNodes.
 * They then move, add or remove the resulting handle nodes and assert how the shared base
 * geometry, the height and the transformations change. Each editing test that expects success
 * first subscribes a factory for the base's shape type to the same host and sets
 * ManipulationNodeTemplate on both factories.
 */
using System.Linq;

using LorsaRa.Common.Collections;
using LorsaRa.Math.LinearAlgebra;
using LorsaRa.Math.LinearAlgebra.Geometry;
using LorsaRa.Math.LinearAlgebra.Geometry.D3;
using LorsaRa.Modelling.Scene;
using LorsaRa.Modelling.Scene.D3;
using LorsaRa.Modelling.Scene.D3.Factories;
using LorsaRa.Modelling.Scene.Factories;
using LorsaRa.Modelling.Scene.Nodes;

using Microsoft.VisualStudio.TestTools.UnitTesting;

using CommonResources = LorsaRa.Common.Properties.Resources;
using MathResources = LorsaRa.Math.Properties.Resources;
using TestResources = LorsaRa.Modelling.Properties.Resources;
using MathHelper = LorsaRa.Math.LinearAlgebra.Helper;
using SceneHelper = LorsaRa.Modelling.Scene.Helper;

namespace LorsaRa.Modelling.Tests.Scene.D3.Factories;

/// <summary>
/// Every test builds its own scene, host and factories, so the only state shared between tests is
/// the resource registration made in InitResources.
/// </summary>
[TestClass]
public class ExtrudedGeometryVectorNodeFactoryTests : TestBase
{
    /// <summary>
    /// Runs once before the tests of this class and adds three resource managers to the static
    /// ResourceValue&lt;string&gt; sets; this registration outlives each single test.
    /// </summary>
    [ClassInitialize]
    public static void InitResources( TestContext context )
    {
        LorsaRa.Common.Collections.ResourceValue<string>.AddResourceSet( CommonResources.ResourceManager );
        LorsaRa.Common.Collections.ResourceValue<string>.AddResourceSet( MathResources.ResourceManager );
        LorsaRa.Common.Collections.ResourceValue<string>.AddResourceSet( TestResources.ResourceManager );
    }

    /// <summary>
    /// A freshly constructed factory must report its default values and sit in EndState, idle until
    /// enabled; the two integers are handed to the shared helper's checks as they are.
    /// </summary>
    [TestMethod]
    public void Initialization()
    {
        Helper.AssertDefaultFactoryValues<ExtrudedGeometryVector, Vector3>( new ExtrudedGeometryVectorNodeFactory(), ObservableWithStateMachine<Vector3>.EndState, 4, 1 );
    }

    /// <summary>
    /// Walks one full interactive creation without AutoReset, checking the state and OnCanFinish
    /// after every step, and then inspects the node committed to the scene.
    /// </summary>
    [TestMethod]
    public void StateMachine()
    {
        // Of the three outputs, only the scene and the host are used; the scene is read at the end
        // to find the committed node.
        Helper.InitSceneEditor3D( out SceneManager scene, out SceneEditorHost viewerHost, out _ );

        var sut = new ExtrudedGeometryVectorNodeFactory();
        // Subscribe must succeed before enabling, because the clicks below reach the factory only
        // through viewerHost.
        Assert.IsTrue( sut.Subscribe( viewerHost ) );
        Assert.IsNotNull( sut.Observable );

        // The snapper is attached to the same host as the factory and is enabled before it.
        var snapper = new Snapper();
        snapper.Subscribe( viewerHost );

        snapper.IsEnabled = true;
        sut.IsEnabled = true;
        // Enabling alone moves the state machine from EndState to BeginState; no point exists yet.
        Assert.AreEqual( ObservableWithStateMachine<Vector3>.BeginState, sut.StateMachine.State );

        // The value is discarded. The chained casts throw a NullReferenceException if EditedNode
        // is not an IGeometryNode<Vector3> holding an ExtrudedGeometryVector, so this line checks
        // that enabling created the node being edited.
        _ = ((sut.EditedNode as IGeometryNode<Vector3>).Geometry as ExtrudedGeometryVector).Base;

        // With no points the factory cannot finish.
        Assert.IsFalse( sut.OnCanFinish() );

        // The first click leaves BeginState for Points; CursorPositionOnViewportWithoutSnap is
        // given in viewport pixels, not world units.
        viewerHost.CursorPositionOnViewportWithoutSnap = new Vector2( 100, 100 );
        viewerHost.OnSceneViewerMouseLeftButtonClick();
        Assert.AreEqual( "Points", sut.StateMachine.State );

        // A second point keeps the state in Points, and two points are still not enough to finish.
        viewerHost.CursorPositionOnViewportWithoutSnap = new Vector2( 200, 200 );
        viewerHost.OnSceneViewerMouseLeftButtonClick();
        Assert.AreEqual( "Points", sut.StateMachine.State );
        Assert.IsFalse( sut.OnCanFinish() );

        // OnCanFinish turns true only after the third point, so three is the smallest base
        // accepted during creation.
        viewerHost.CursorPositionOnViewportWithoutSnap = new Vector2( 100, 300 );
        viewerHost.OnSceneViewerMouseLeftButtonClick();
        Assert.AreEqual( "Points", sut.StateMachine.State );
        Assert.IsTrue( sut.OnCanFinish() );

        // A click without moving the cursor ends point entry and enters Height; the final count of
        // 3 shows this click leaves no extra point. In Height the factory cannot finish until a
        // height is set.
        viewerHost.OnSceneViewerMouseLeftButtonClick();
        Assert.AreEqual( "Height", sut.StateMachine.State );
        Assert.IsFalse( sut.OnCanFinish() );

        // Setting EditorData.Height to 1 is what makes OnCanFinish true in Height.
        sut.EditorData.Height = 1;
        Assert.IsTrue( sut.OnCanFinish() );

        // Without AutoReset, OnEnter commits the node, moves to EndState and disables the factory.
        sut.OnEnter();
        Assert.AreEqual( ObservableWithStateMachine<Vector3>.EndState, sut.StateMachine.State );
        Assert.IsFalse( sut.IsEnabled );

        // The committed extrusion is found among scene.Scene.Children by its geometry type; First
        // throws if none was added.
        var r1 = (scene.Scene.Children
                       .Where( n => (n as IGeometryNode<Vector3>)?.Geometry is ExtrudedGeometryVector )
                       .First() as IGeometryNode<Vector3>);
        Assert.IsNotNull( r1 );
        // The null-forgiving use of poly below depends on the base having been built as a Polygon.
        var poly = (r1.Geometry as ExtrudedGeometryVector)?.Base as Polygon;

        // The first point is compared in world coordinates with tolerance 1e-12, so it reflects
        // how the host turns the clicked pixel (100, 100) into a world position, not the pixel
        // values themselves.
        MathHelper.AssertAreEqual( new Vector3( 0, 0, 1.7 ), poly!.Points[ 0 ], 1e-12 );
        Assert.AreEqual( 3, poly.Points.Count );
    }

    /// <summary>
    /// Disabling in the middle of point entry aborts construction: the state machine goes to
    /// EndState and EditedNode becomes null, so no half-built node stays referenced.
    /// </summary>
    [TestMethod]
    public void DisablingFactoryClearsEditedNode()
    {
        Helper.InitSceneEditor3D( out _, out SceneEditorHost viewerHost, out _ );

        var sut = new ExtrudedGeometryVectorNodeFactory();
        Assert.IsTrue( sut.Subscribe( viewerHost ) );
        Assert.IsNotNull( sut.Observable );

        var snapper = new Snapper();
        snapper.Subscribe( viewerHost );

        snapper.IsEnabled = true;
        sut.IsEnabled = true;
        Assert.AreEqual( ObservableWithStateMachine<Vector3>.BeginState, sut.StateMachine.State );

        viewerHost.CursorPositionOnViewportWithoutSnap = new Vector2( 100, 100 );
        viewerHost.OnSceneViewerMouseLeftButtonClick();
        Assert.AreEqual( "Points", sut.StateMachine.State );

        // Turning IsEnabled off after a single point is the abort path, as opposed to OnEnter,
        // which commits.
        sut.IsEnabled = false;
        Assert.AreEqual( ObservableWithStateMachine<Vector3>.EndState, sut.StateMachine.State );
        Assert.IsNull( sut.EditedNode );
    }

    /// <summary>
    /// The same abort as DisablingFactoryClearsEditedNode, but with AutoReset on. Disabling still
    /// ends in EndState with no edited node instead of restarting at BeginState.
    /// </summary>
    [TestMethod]
    public void DisablingWithAutoResetFactoryClearsEditedNode()
    {
        Helper.InitSceneEditor3D( out _, out SceneEditorHost viewerHost, out _ );

        var sut = new ExtrudedGeometryVectorNodeFactory { AutoReset = true };
        Assert.IsTrue( sut.Subscribe( viewerHost ) );
        Assert.IsNotNull( sut.Observable );

        var snapper = new Snapper();
        snapper.Subscribe( viewerHost );

        snapper.IsEnabled = true;
        sut.IsEnabled = true;
        Assert.AreEqual( ObservableWithStateMachine<Vector3>.BeginState, sut.StateMachine.State );

        viewerHost.CursorPositionOnViewportWithoutSnap = new Vector2( 100, 100 );
        viewerHost.OnSceneViewerMouseLeftButtonClick();
        Assert.AreEqual( "Points", sut.StateMachine.State );

        sut.IsEnabled = false;
        Assert.AreEqual( ObservableWithStateMachine<Vector3>.EndState, sut.StateMachine.State );
        Assert.IsNull( sut.EditedNode );
    }

    /// <summary>
    /// With AutoReset, committing starts a new node at once: the factory stays enabled, returns to
    /// BeginState and holds a different EditedNode.
    /// </summary>
    [TestMethod]
    public void StateMachineWithAutoReset()
    {
        Helper.InitSceneEditor3D( out SceneManager scene, out SceneEditorHost viewerHost, out _ );

        var sut = new ExtrudedGeometryVectorNodeFactory { AutoReset = true };
        Assert.IsTrue( sut.Subscribe( viewerHost ) );
        Assert.IsNotNull( sut.Observable );

        var snapper = new Snapper();
        snapper.Subscribe( viewerHost );

        snapper.IsEnabled = true;
        sut.IsEnabled = true;
        // Before any click the scene already has one child; the committed extrusion later raises
        // this to 2.
        Assert.AreEqual( 1, scene.Scene.Children.Count );

        var changeCount = 0;
        // Counts the state machine's PropertyChanged events from here on; the move into BeginState
        // caused by enabling happened earlier and is not counted.
        sut.StateMachine.PropertyChanged += ( _, _ ) => changeCount++;
        Assert.AreEqual( ObservableWithStateMachine<Vector3>.BeginState, sut.StateMachine.State );

        viewerHost.CursorPositionOnViewportWithoutSnap = new Vector2( 100, 100 );
        viewerHost.OnSceneViewerMouseLeftButtonClick();
        Assert.AreEqual( "Points", sut.StateMachine.State );
        // Entering Points raises exactly one notification.
        Assert.AreEqual( 1, changeCount );

        viewerHost.CursorPositionOnViewportWithoutSnap = new Vector2( 200, 200 );
        viewerHost.OnSceneViewerMouseLeftButtonClick();
        Assert.AreEqual( "Points", sut.StateMachine.State );
        // Adding points while staying in Points raises no notification, so the count stays at 1.
        Assert.AreEqual( 1, changeCount );

        viewerHost.CursorPositionOnViewportWithoutSnap = new Vector2( 100, 300 );
        viewerHost.OnSceneViewerMouseLeftButtonClick();
        Assert.AreEqual( "Points", sut.StateMachine.State );
        Assert.AreEqual( 1, changeCount );

        // This click moves to Height; its notification is counted but only checked after OnEnter.
        viewerHost.OnSceneViewerMouseLeftButtonClick();
        Assert.AreEqual( "Height", sut.StateMachine.State );

        sut.EditorData.Height = 1;

        // The node is captured to prove that OnEnter replaces it rather than reusing it.
        var nodeBefore = sut.EditedNode;
        sut.OnEnter();
        Assert.AreNotEqual( nodeBefore, sut.EditedNode );
        Assert.AreEqual( ObservableWithStateMachine<Vector3>.BeginState, sut.StateMachine.State );
        Assert.IsTrue( sut.IsEnabled );
        // A total of 4 means three notifications arrive after the first one, covering the move
        // into Height and the commit with its reset to BeginState.
        Assert.AreEqual( 4, changeCount );
        // Only the committed node is added, raising the count from 1 to 2; the new EditedNode
        // created by the reset does not raise it further.
        Assert.AreEqual( 2, scene.Scene.Children.Count );
    }

    /// <summary>
    /// Edits an existing extrusion: a point of its triangle base is removed through a handle node
    /// the factory created.
    /// </summary>
    [TestMethod]
    public void RemovePoint()
    {
        Helper.InitSceneEditor3D( out SceneManager scene, out SceneEditorHost viewerHost, out _ );

        // A PolygonNodeFactory subscribed to the same host stands beside the extrusion factory.
        // AddPointWithoutBaseNode shows AddManipulationNodes failing when neither such a factory
        // nor EdgeMidPointTemplate is set up.
        var polyFactory = new PolygonNodeFactory();
        // The polygon factory gets both templates and is subscribed before the extrusion factory
        // is created.
        polyFactory.ManipulationNodeTemplate = new SceneNode<Vector3>();
        polyFactory.EdgeMidPointTemplate = new SceneNode<Vector3>();
        Assert.IsTrue( polyFactory.Subscribe( viewerHost ) );

        var factory = new ExtrudedGeometryVectorNodeFactory();
        factory.ManipulationNodeTemplate = new SceneNode<Vector3>();
        factory.EdgeMidPointTemplate = new SceneNode<Vector3>();
        Assert.IsTrue( factory.Subscribe( viewerHost ) );

        // The same Polygon instance is kept in geometry and passed into the extrusion, so edits
        // made through the factory show up directly in geometry.Points.
        var geometry = new Polygon( [ new Vector3( 0, 0, 0 ), new Vector3( 1, 0, 0 ), new Vector3( 1, 1, 0 ) ] );
        var node = new ExtrudedGeometryVector( geometry, 1, false ).Node3D();
        // Handle nodes are added as children of the scene root, where IsFactoryManipulationNode
        // finds them below.
        Assert.IsTrue( factory.AddManipulationNodes( node ) );

        // For this triangle, manipulationNodes[1] is the handle of the second point (1, 0, 0), as
        // the points left after removal show.
        var manipulationNodes = scene.Root.Children.Where( n => SceneHelper.IsFactoryManipulationNode( n ) ).ToArray();
        // A node that the factory did not create is rejected, and nothing is removed.
        Assert.IsFalse( factory.RemovePoint( new SceneNode<Vector3>() ) );
        Assert.IsTrue( factory.RemovePoint( manipulationNodes[ 1 ] ) );

        // Removing index 1 leaves (0, 0, 0) and (1, 1, 0) in their original order, so the base
        // keeps two points.
        Assert.AreEqual( 2, geometry.Points.Count );
        MathHelper.AssertAreEqual( new Vector3( 0, 0, 0 ), geometry.Points[ 0 ], 1e-12 );
        MathHelper.AssertAreEqual( new Vector3( 1, 1, 0 ), geometry.Points[ 1 ], 1e-12 );
    }

    /// <summary>
    /// Adds a point to an existing triangle base by starting an add-point operation and clicking at
    /// a world position.
    /// </summary>
    [TestMethod]
    public void AddPoint()
    {
        Helper.InitSceneEditor3D( out SceneManager scene, out SceneEditorHost viewerHost, out _ );

        var polyFactory = new PolygonNodeFactory();
        polyFactory.ManipulationNodeTemplate = new SceneNode<Vector3>();
        polyFactory.EdgeMidPointTemplate = new SceneNode<Vector3>();
        Assert.IsTrue( polyFactory.Subscribe( viewerHost ) );

        var factory = new ExtrudedGeometryVectorNodeFactory();
        // The state list is captured before subscribing so that the checks after the click can
        // show that adding a point leaves the set of states unchanged.
        var states = factory.StateMachine.States;
        factory.ManipulationNodeTemplate = new SceneNode<Vector3>();
        factory.EdgeMidPointTemplate = new SceneNode<Vector3>();
        Assert.IsTrue( factory.Subscribe( viewerHost ) );

        var geometry = new Polygon( [ new Vector3( 0, 0, 0 ), new Vector3( 1, 0, 0 ), new Vector3( 1, 1, 0 ) ] );
        var node = new ExtrudedGeometryVector( geometry, 1, false ).Node3D();
        Assert.IsTrue( factory.AddManipulationNodes( node ) );

        _ = scene.Root.Children.Where( n => SceneHelper.IsFactoryManipulationNode( n ) ).ToArray();

        // A freshly made node the factory does not know makes AddPoint return false.
        Assert.IsFalse( factory.AddPoint( new SceneNode<Vector3>() ) );
        // The shared helper starts the add-point operation on node; the following click is
        // positioned through CursorPositionInWorld rather than viewport pixels.
        Helper.AssertAddPointStart< ExtrudedGeometryVector, Vector3>( factory, node );
        viewerHost.CursorPositionInWorld = new Vector3( 0.6, 0.7, 0 );
        viewerHost.OnSceneViewerMouseLeftButtonClick();

        // The click completes the operation: the factory disables itself and ends in EndState, the
        // last entry of its state list.
        Assert.IsFalse( factory.IsEnabled );
        Assert.AreEqual( states, factory.StateMachine.States );
        Assert.AreEqual( states.Last(), factory.StateMachine.State );
        Assert.AreEqual( ObservableWithStateMachine<Vector3>.EndState, factory.StateMachine.State );
        // The new point is appended at index 3, after (1, 1, 0), on the closing edge back to (0,
        // 0, 0). Its value (0.65, 0.65, 0) equals the cursor (0.6, 0.7, 0) projected onto that
        // edge's line y = x: both coordinates become (0.6 + 0.7) / 2.
        Assert.AreEqual( 4, geometry.Points.Count );
        MathHelper.AssertAreEqual( new Vector3( 0, 0, 0 ), geometry.Points[ 0 ], 1e-12 );
        MathHelper.AssertAreEqual( new Vector3( 1, 0, 0 ), geometry.Points[ 1 ], 1e-12 );
        MathHelper.AssertAreEqual( new Vector3( 1, 1, 0 ), geometry.Points[ 2 ], 1e-12 );
        MathHelper.AssertAreEqual( new Vector3( 0.65, 0.65, 0 ), geometry.Points[ 3 ], 1e-12 );
    }

    /// <summary>
    /// With no base factory subscribed and no EdgeMidPointTemplate set, AddManipulationNodes
    /// returns false even for a valid triangle extrusion.
    /// </summary>
    [TestMethod]
    public void AddPointWithoutBaseNode()
    {
        Helper.InitSceneEditor3D( out _, out SceneEditorHost viewerHost, out _ );

        var factory = new ExtrudedGeometryVectorNodeFactory();
        _ = factory.StateMachine.States;
        factory.ManipulationNodeTemplate = new SceneNode<Vector3>();
        Assert.IsTrue( factory.Subscribe( viewerHost ) );

        var node = new ExtrudedGeometryVector( new Polygon( [ new Vector3( 0, 0, 0 ), new Vector3( 1, 0, 0 ), new Vector3( 1, 1, 0 ) ] ), 1, false ).Node3D();
        Assert.IsFalse( factory.AddManipulationNodes( node ) );
    }

    /// <summary>
    /// The shared helper checks that a point node begun on the extrusion is removed again when the
    /// operation is canceled.
    /// </summary>
    [TestMethod]
    public void NewPointNodeIsRemovedWhenCanceled()
    {
        var geometry = new Polygon( [ new Vector3( 0, 0, 0 ), new Vector3( 1, 0, 0 ), new Vector3( 1, 1, 0 ) ] );

        var factory = new PolygonNodeFactory();
        // The PolygonNodeFactory is passed to the helper along with the triangle extrusion.
        Helper.AssertNewPointNodeIsRemovedWhenCanceled( new ExtrudedGeometryVectorNodeFactory(), new ExtrudedGeometryVector( geometry, 1, false ), factory );
    }

    /// <summary>
    /// Checks the position of every handle created for a rectangle-based extrusion of height 2.
    /// </summary>
    [TestMethod]
    public void AddManipulationNodesWithRectangleBase()
    {
        Helper.InitSceneEditor3D( out var scene, out SceneEditorHost viewerHost, out _ );

        var factory = new ExtrudedGeometryVectorNodeFactory();
        factory.ManipulationNodeTemplate = new SceneNode<Vector3>();
        factory.EdgeMidPointTemplate = new SceneNode<Vector3>();
        factory.Subscribe( viewerHost );

        // A RectangleNodeFactory, matching the base's type, is subscribed to the same host as the
        // extrusion factory.
        var factoryOpen = new RectangleNodeFactory();
        factoryOpen.ManipulationNodeTemplate = new SceneNode<Vector3>();
        factoryOpen.EdgeMidPointTemplate = new SceneNode<Vector3>();
        factoryOpen.Subscribe( viewerHost );

        var rec = new Rectangle( new Size2( 1, 2 ), OriginLocation.Center );
        rec.OriginLocation = OriginLocation.LeftBottom;
        #pragma warning disable S3220
        // rectBase refers to the same object as rec, so both transforms below change the one
        // rectangle that becomes the extrusion's base.
        var rectBase = rec;
        #pragma warning restore S3220

        // The inverse of XYToXZ lays the rectangle in a plane of constant y, with its 1 by 2
        // extent along x and z, as the handle positions below show. The translation then lifts it
        // to y = 1.
        rectBase.Transform( MatrixD3.XYToXZ.Inverse );
        rec.Transform( MatrixD3.Translation( 0, 1, 0 ) );

        // The extrusion and then its scene node are each translated by (1, 2, 3), so the handles
        // carry a combined offset of (2, 4, 6).
        var base3 = new ExtrudedGeometryVector( rec, 2, false );
        base3.Transform( MatrixD3.Translation( 1, 2, 3 ) );
        var node = base3.Node3D();
        node.Transform( MatrixD3.Translation( 1, 2, 3 ) );

        // This succeeds because the base has corners to build handles from; the empty polygon case
        // returns false.
        Assert.IsTrue( factory.AddManipulationNodes( node ) );

        var nodes = scene.Root.Children.Where( n => SceneHelper.IsFactoryManipulationNode( n ) ).ToArray();
        // Nine handles: four corners, four edge midpoints and one height handle.
        Assert.AreEqual( 9, nodes.Length );

        // Corners come first, in order around the rectangle. y = 5 is the rectangle's 1 plus 2
        // from each translation; x spans 2 to 3 (width 1) and z spans 4 to 6 (length 2).
        MathHelper.AssertAreEqual( new Vector3( 2, 5, 4 ), nodes[ 0 ].GlobalTransformation.ToMatrixD3().Offset );
        MathHelper.AssertAreEqual( new Vector3( 2, 5, 6 ), nodes[ 1 ].GlobalTransformation.ToMatrixD3().Offset );
        MathHelper.AssertAreEqual( new Vector3( 3, 5, 6 ), nodes[ 2 ].GlobalTransformation.ToMatrixD3().Offset );
        MathHelper.AssertAreEqual( new Vector3( 3, 5, 4 ), nodes[ 3 ].GlobalTransformation.ToMatrixD3().Offset );
        // Edge midpoints follow, each halfway from corner i to corner i + 1, wrapping from corner
        // 3 back to corner 0; for example, corners (2, 5, 4) and (2, 5, 6) give (2, 5, 5).
        MathHelper.AssertAreEqual( new Vector3( 2, 5, 5 ), nodes[ 4 ].GlobalTransformation.ToMatrixD3().Offset );
        MathHelper.AssertAreEqual( new Vector3( 2.5, 5, 6 ), nodes[ 5 ].GlobalTransformation.ToMatrixD3().Offset );
        MathHelper.AssertAreEqual( new Vector3( 3, 5, 5 ), nodes[ 6 ].GlobalTransformation.ToMatrixD3().Offset );
        MathHelper.AssertAreEqual( new Vector3( 2.5, 5, 4 ), nodes[ 7 ].GlobalTransformation.ToMatrixD3().Offset );
        // The height handle comes last, over the base centre (x 2.5, z 5), raised by the height 2
        // from y 5 to 7.
        MathHelper.AssertAreEqual( new Vector3( 2.5, 7, 5 ), nodes[ 8 ].GlobalTransformation.ToMatrixD3().Offset );
    }

    /// <summary>
    /// Same rectangle setup as AddManipulationNodesWithRectangleBase, with the third constructor
    /// argument set to true.
    /// </summary>
    [TestMethod]
    public void AddManipulationNodesWithRectangleBaseBidirectional()
    {
        Helper.InitSceneEditor3D( out var scene, out SceneEditorHost viewerHost, out _ );

        var factory = new ExtrudedGeometryVectorNodeFactory();
        factory.ManipulationNodeTemplate = new SceneNode<Vector3>();
        factory.EdgeMidPointTemplate = new SceneNode<Vector3>();
        factory.Subscribe( viewerHost );

        var factoryOpen = new RectangleNodeFactory();
        factoryOpen.ManipulationNodeTemplate = new SceneNode<Vector3>();
        factoryOpen.EdgeMidPointTemplate = new SceneNode<Vector3>();
        factoryOpen.Subscribe( viewerHost );

        var rec = new Rectangle( new Size2( 1, 2 ), OriginLocation.Center );
        rec.OriginLocation = OriginLocation.LeftBottom;
        #pragma warning disable S3220
        var rectBase = rec;
        #pragma warning restore S3220

        rectBase.Transform( MatrixD3.XYToXZ.Inverse );
        rec.Transform( MatrixD3.Translation( 0, 1, 0 ) );

        var base3 = new ExtrudedGeometryVector( rec, 2, true );
        base3.Transform( MatrixD3.Translation( 1, 2, 3 ) );
        var node = base3.Node3D();
        node.Transform( MatrixD3.Translation( 1, 2, 3 ) );

        Assert.IsTrue( factory.AddManipulationNodes( node ) );

        var nodes = scene.Root.Children.Where( n => SceneHelper.IsFactoryManipulationNode( n ) ).ToArray();
        Assert.AreEqual( 9, nodes.Length );

        // Every handle sits one unit lower than in the one-directional case (base y 4 instead of
        // 5, height handle 6 instead of 7), a shift of half the height 2.
        MathHelper.AssertAreEqual( new Vector3( 2, 4, 4 ), nodes[ 0 ].GlobalTransformation.ToMatrixD3().Offset );
        MathHelper.AssertAreEqual( new Vector3( 2, 4, 6 ), nodes[ 1 ].GlobalTransformation.ToMatrixD3().Offset );
        MathHelper.AssertAreEqual( new Vector3( 3, 4, 6 ), nodes[ 2 ].GlobalTransformation.ToMatrixD3().Offset );
        MathHelper.AssertAreEqual( new Vector3( 3, 4, 4 ), nodes[ 3 ].GlobalTransformation.ToMatrixD3().Offset );
        MathHelper.AssertAreEqual( new Vector3( 2, 4, 5 ), nodes[ 4 ].GlobalTransformation.ToMatrixD3().Offset );
        MathHelper.AssertAreEqual( new Vector3( 2.5, 4, 6 ), nodes[ 5 ].GlobalTransformation.ToMatrixD3().Offset );
        MathHelper.AssertAreEqual( new Vector3( 3, 4, 5 ), nodes[ 6 ].GlobalTransformation.ToMatrixD3().Offset );
        MathHelper.AssertAreEqual( new Vector3( 2.5, 4, 4 ), nodes[ 7 ].GlobalTransformation.ToMatrixD3().Offset );
        MathHelper.AssertAreEqual( new Vector3( 2.5, 6, 5 ), nodes[ 8 ].GlobalTransformation.ToMatrixD3().Offset );
    }

    /// <summary>
    /// An extrusion whose polygon base has lost all its points must be refused.
    /// </summary>
    [TestMethod]
    public void AddManipulationNodesWithEmptyPolygonBase()
    {
        Helper.InitSceneEditor3D( out _, out SceneEditorHost viewerHost, out _ );

        var factory = new ExtrudedGeometryVectorNodeFactory();
        factory.ManipulationNodeTemplate = new SceneNode<Vector3>();
        factory.EdgeMidPointTemplate = new SceneNode<Vector3>();
        factory.Subscribe( viewerHost );

        var factoryOpen = new PolygonNodeFactory();
        factoryOpen.ManipulationNodeTemplate = new SceneNode<Vector3>();
        factoryOpen.EdgeMidPointTemplate = new SceneNode<Vector3>();
        factoryOpen.Subscribe( viewerHost );

        var rec = new Rectangle( new Size2( 1, 2 ), OriginLocation.Center );
        rec.OriginLocation = OriginLocation.LeftBottom;
        var polyBase = new Polygon( rec.Corners );

        #pragma warning disable S3220
        var polyBase2 = polyBase;
        #pragma warning restore S3220

        polyBase2.Transform( MatrixD3.XYToXZ.Inverse );

        var base3 = new ExtrudedGeometryVector( polyBase, 2, false );
        base3.Transform( MatrixD3.Translation( 1, 2, 3 ) );

        // The points are cleared after the extrusion was built around polyBase; since the
        // extrusion holds this same Polygon, its base is now empty.
        polyBase.Points.Clear();
        var node = base3.Node3D();
        node.Transform( MatrixD3.Translation( 1, 2, 3 ) );

        // With no base points there is nothing to attach handles to, and AddManipulationNodes
        // returns false rather than throwing.
        Assert.IsFalse( factory.AddManipulationNodes( node ) );
    }

    /// <summary>
    /// Checks the handle positions for a polygon base built from the corners of a 1 by 2 rectangle.
    /// </summary>
    [TestMethod]
    public void AddManipulationNodesWithPolygonBase()
    {
        Helper.InitSceneEditor3D( out SceneManager scene, out SceneEditorHost viewerHost, out _ );

        var factory = new ExtrudedGeometryVectorNodeFactory();
        factory.ManipulationNodeTemplate = new SceneNode<Vector3>();
        factory.EdgeMidPointTemplate = new SceneNode<Vector3>();
        factory.Subscribe( viewerHost );

        var factoryOpen = new PolygonNodeFactory();
        factoryOpen.ManipulationNodeTemplate = new SceneNode<Vector3>();
        factoryOpen.EdgeMidPointTemplate = new SceneNode<Vector3>();
        factoryOpen.Subscribe( viewerHost );

        var rec = new Rectangle( new Size2( 1, 2 ), OriginLocation.Center );
        rec.OriginLocation = OriginLocation.LeftBottom;
        // The polygon takes the LeftBottom rectangle's corners and is moved into the constant-y
        // plane, but unlike the rectangle tests it gets no (0, 1, 0) lift.
        var polyBase = new Polygon( rec.Corners );

        #pragma warning disable S3220
        var rectBase = polyBase;
        #pragma warning restore S3220

        rectBase.Transform( MatrixD3.XYToXZ.Inverse );

        var base3 = new ExtrudedGeometryVector( polyBase, 2, false );
        base3.Transform( MatrixD3.Translation( 1, 2, 3 ) );
        var node = base3.Node3D();
        node.Transform( MatrixD3.Translation( 1, 2, 3 ) );

        Assert.IsTrue( factory.AddManipulationNodes( node ) );

        var nodes = scene.Root.Children.Where( n => SceneHelper.IsFactoryManipulationNode( n ) ).ToArray();
        Assert.AreEqual( 9, nodes.Length );

        // The layout matches the rectangle case with y one lower: 4 = 0 + 2 + 2, since this base
        // starts at y 0.
        MathHelper.AssertAreEqual( new Vector3( 2, 4, 4 ), nodes[ 0 ].GlobalTransformation.ToMatrixD3().Offset );
        MathHelper.AssertAreEqual( new Vector3( 2, 4, 6 ), nodes[ 1 ].GlobalTransformation.ToMatrixD3().Offset );
        MathHelper.AssertAreEqual( new Vector3( 3, 4, 6 ), nodes[ 2 ].GlobalTransformation.ToMatrixD3().Offset );
        MathHelper.AssertAreEqual( new Vector3( 3, 4, 4 ), nodes[ 3 ].GlobalTransformation.ToMatrixD3().Offset );
        MathHelper.AssertAreEqual( new Vector3( 2, 4, 5 ), nodes[ 4 ].GlobalTransformation.ToMatrixD3().Offset );
        MathHelper.AssertAreEqual( new Vector3( 2.5, 4, 6 ), nodes[ 5 ].GlobalTransformation.ToMatrixD3().Offset );
        MathHelper.AssertAreEqual( new Vector3( 3, 4, 5 ), nodes[ 6 ].GlobalTransformation.ToMatrixD3().Offset );
        MathHelper.AssertAreEqual( new Vector3( 2.5, 4, 4 ), nodes[ 7 ].GlobalTransformation.ToMatrixD3().Offset );
        // The height handle is at y 4 + 2 = 6.
        MathHelper.AssertAreEqual( new Vector3( 2.5, 6, 5 ), nodes[ 8 ].GlobalTransformation.ToMatrixD3().Offset );
    }

    /// <summary>
    /// Same polygon setup as AddManipulationNodesWithPolygonBase, with the third constructor
    /// argument set to true.
    /// </summary>
    [TestMethod]
    public void AddManipulationNodesWithPolygonBaseBidirectional()
    {
        Helper.InitSceneEditor3D( out SceneManager scene, out SceneEditorHost viewerHost, out _ );

        var factory = new ExtrudedGeometryVectorNodeFactory();
        factory.ManipulationNodeTemplate = new SceneNode<Vector3>();
        factory.EdgeMidPointTemplate = new SceneNode<Vector3>();
        factory.Subscribe( viewerHost );

        var factoryOpen = new PolygonNodeFactory();
        factoryOpen.ManipulationNodeTemplate = new SceneNode<Vector3>();
        factoryOpen.EdgeMidPointTemplate = new SceneNode<Vector3>();
        factoryOpen.Subscribe( viewerHost );

        var rec = new Rectangle( new Size2( 1, 2 ), OriginLocation.Center );
        rec.OriginLocation = OriginLocation.LeftBottom;
        var polyBase = new Polygon( rec.Corners );

        #pragma warning disable S3220
        var rectBase = polyBase;
        #pragma warning restore S3220

        rectBase.Transform( MatrixD3.XYToXZ.Inverse );

        var base3 = new ExtrudedGeometryVector( polyBase, 2, true );
        base3.Transform( MatrixD3.Translation( 1, 2, 3 ) );
        var node = base3.Node3D();
        node.Transform( MatrixD3.Translation( 1, 2, 3 ) );

        Assert.IsTrue( factory.AddManipulationNodes( node ) );

        var nodes = scene.Root.Children.Where( n => SceneHelper.IsFactoryManipulationNode( n ) ).ToArray();
        Assert.AreEqual( 9, nodes.Length );

        // All handles move one more unit down, to base y 3, half the height 2; the height handle
        // is at 3 + 2 = 5.
        MathHelper.AssertAreEqual( new Vector3( 2, 3, 4 ), nodes[ 0 ].GlobalTransformation.ToMatrixD3().Offset );
        MathHelper.AssertAreEqual( new Vector3( 2, 3, 6 ), nodes[ 1 ].GlobalTransformation.ToMatrixD3().Offset );
        MathHelper.AssertAreEqual( new Vector3( 3, 3, 6 ), nodes[ 2 ].GlobalTransformation.ToMatrixD3().Offset );
        MathHelper.AssertAreEqual( new Vector3( 3, 3, 4 ), nodes[ 3 ].GlobalTransformation.ToMatrixD3().Offset );
        MathHelper.AssertAreEqual( new Vector3( 2, 3, 5 ), nodes[ 4 ].GlobalTransformation.ToMatrixD3().Offset );
        MathHelper.AssertAreEqual( new Vector3( 2.5, 3, 6 ), nodes[ 5 ].GlobalTransformation.ToMatrixD3().Offset );
        MathHelper.AssertAreEqual( new Vector3( 3, 3, 5 ), nodes[ 6 ].GlobalTransformation.ToMatrixD3().Offset );
        MathHelper.AssertAreEqual( new Vector3( 2.5, 3, 4 ), nodes[ 7 ].GlobalTransformation.ToMatrixD3().Offset );
        MathHelper.AssertAreEqual( new Vector3( 2.5, 5, 5 ), nodes[ 8 ].GlobalTransformation.ToMatrixD3().Offset );
    }

    /// <summary>
    /// An ellipse base yields only point handles and a height handle, with no edge midpoints.
    /// </summary>
    [TestMethod]
    public void AddManipulationNodesWithEllipseBase()
    {
        Helper.InitSceneEditor3D( out SceneManager scene, out SceneEditorHost viewerHost, out _ );

        var factory = new ExtrudedGeometryVectorNodeFactory();
        factory.ManipulationNodeTemplate = new SceneNode<Vector3>();
        // Only ManipulationNodeTemplate is set on either factory here.
        factory.Subscribe( viewerHost );

        var factoryOpen = new EllipseNodeFactory();
        factoryOpen.ManipulationNodeTemplate = new SceneNode<Vector3>();
        factoryOpen.Subscribe( viewerHost );

        // Ellipse(1, 2) is not remapped; the two (1, 2, 3) translations put its centre at (2, 4,
        // 6), and the height is 1.
        var base3 = new ExtrudedGeometryVector( new Ellipse( 1, 2 ), 1, false );
        base3.Transform( MatrixD3.Translation( 1, 2, 3 ) );
        var node = base3.Node3D();
        node.Transform( MatrixD3.Translation( 1, 2, 3 ) );

        Assert.IsTrue( factory.AddManipulationNodes( node ) );

        // The four base handles lie 0.5 from the centre along x and 1 along y, in the order +y,
        // +x, -y, -x. The fifth, at z 6 + 1 = 7, is the height handle, the only one paired with
        // Vector3.E3 in the second array.
        Helper.AssertManipulationNodes( scene.Root.Children.Where( n => SceneHelper.IsFactoryManipulationNode( n ) ).ToArray(),
            new[] { new Vector3( 2, 5, 6 ), new Vector3( 2.5, 4, 6 ), new Vector3( 2, 3, 6 ), new Vector3( 1.5, 4, 6 ), new Vector3( 2, 4, 7 ) },
            new[] { Vector3.Zero, Vector3.Zero, Vector3.Zero, Vector3.Zero, Vector3.E3 }, MatrixD3.Identity );
    }

    /// <summary>
    /// Moves each of the nine handles of a rectangle-based extrusion in turn and tracks the
    /// rectangle's HalfSize, the height and three offsets after every move.
    /// </summary>
    [TestMethod]
    public void ManipulationNodeMovedWithRectangleBase()
    {
        Helper.InitSceneEditor3D( out SceneManager scene, out SceneEditorHost viewerHost, out _ );

        var factory = new ExtrudedGeometryVectorNodeFactory();
        _ = factory.StateMachine.States;
        factory.ManipulationNodeTemplate = new SceneNode<Vector3>();
        factory.EdgeMidPointTemplate = new SceneNode<Vector3>();
        Assert.IsTrue( factory.Subscribe( viewerHost ) );

        var factoryOpen = new RectangleNodeFactory();
        factoryOpen.ManipulationNodeTemplate = new SceneNode<Vector3>();
        factoryOpen.EdgeMidPointTemplate = new SceneNode<Vector3>();
        Assert.IsTrue( factoryOpen.Subscribe( viewerHost ) );

        var rec = new Rectangle( new Size2( 1, 2 ), OriginLocation.Center );
        rec.OriginLocation = OriginLocation.LeftBottom;
        // rectBase is again the same object as rec.
        var rectBase = rec;

        rectBase.Transform( MatrixD3.XYToXZ.Inverse );
        rec.Transform( MatrixD3.Translation( 0, 1, 0 ) );

        // Height is 3 this time; positions and offsets otherwise match
        // AddManipulationNodesWithRectangleBase.
        var base3 = new ExtrudedGeometryVector( rec, 3, false );
        base3.Transform( MatrixD3.Translation( 1, 2, 3 ) );
        var node = base3.Node3D();
        node.Transform( MatrixD3.Translation( 1, 2, 3 ) );

        Assert.IsTrue( factory.AddManipulationNodes( node ) );
        // HalfSize (0.5, 1) is half of the 1 by 2 size.
        MathHelper.AssertAreEqual( new Size2( 0.5, 1 ), rec.HalfSize );

        var nodes = scene.Root.Children.Where( n => SceneHelper.IsFactoryManipulationNode( n ) ).ToArray();
        Assert.AreEqual( 9, nodes.Length );

        // Moving corner 0 outward by 0.01 on both axes grows the width to 1.01 and the length to
        // 2.01, so HalfSize becomes (0.505, 1.005). The rectangle and the extrusion keep their
        // transformations; only the node's x offset shifts by -0.01, while its z offset stays 3.
        nodes[ 0 ].Transform( MatrixD3.Translation( -0.01, 0, -0.01 ) );
        MathHelper.AssertAreEqual( new Size2( 0.505, 1.005 ), rec.HalfSize );
        MathHelper.AssertAreEqual( new Vector3( 1, 2, 3 ), base3.Transformation.ToMatrixD3().Offset );
        MathHelper.AssertAreEqual( new Vector3( 0, 1, 0 ), rec.Transformation.ToMatrixD3().Offset );
        MathHelper.AssertAreEqual( new Vector3( 0.99, 2, 3 ), node.Transformation.ToMatrixD3().Offset );

        // Corner 1 moved by (0.01, 0, -0.01) undoes that growth, back to (0.5, 1); this time the
        // node's z offset takes the change, to 2.99, and its x returns to 1.
        nodes[ 1 ].Transform( MatrixD3.Translation( 0.01, 0, -0.01 ) );
        MathHelper.AssertAreEqual( new Size2( 0.5, 1 ), rec.HalfSize );
        MathHelper.AssertAreEqual( new Vector3( 1, 2, 3 ), base3.Transformation.ToMatrixD3().Offset );
        MathHelper.AssertAreEqual( new Vector3( 0, 1, 0 ), rec.Transformation.ToMatrixD3().Offset );
        MathHelper.AssertAreEqual( new Vector3( 1, 2, 2.99 ), node.Transformation.ToMatrixD3().Offset );

        // Corner 2 grows the size again to (0.505, 1.005), and the node offset returns to (1, 2,
        // 3).
        nodes[ 2 ].Transform( MatrixD3.Translation( 0.01, 0, 0.01 ) );
        MathHelper.AssertAreEqual( new Size2( 0.505, 1.005 ), rec.HalfSize );
        MathHelper.AssertAreEqual( new Vector3( 1, 2, 3 ), base3.Transformation.ToMatrixD3().Offset );
        MathHelper.AssertAreEqual( new Vector3( 0, 1, 0 ), rec.Transformation.ToMatrixD3().Offset );
        MathHelper.AssertAreEqual( new Vector3( 1, 2, 3 ), node.Transformation.ToMatrixD3().Offset );

        // Corner 3 moved by (-0.02, 0, -0.03) gives width 1.01 - 0.02 = 0.99 and length 2.01 +
        // 0.03 = 2.04, so HalfSize becomes (0.495, 1.02); the node offset stays.
        nodes[ 3 ].Transform( MatrixD3.Translation( -0.02, 0, -0.03 ) );
        MathHelper.AssertAreEqual( new Size2( 0.495, 1.02 ), rec.HalfSize );
        MathHelper.AssertAreEqual( new Vector3( 1, 2, 3 ), base3.Transformation.ToMatrixD3().Offset );
        MathHelper.AssertAreEqual( new Vector3( 0, 1, 0 ), rec.Transformation.ToMatrixD3().Offset );
        MathHelper.AssertAreEqual( new Vector3( 1, 2, 3 ), node.Transformation.ToMatrixD3().Offset );

        // Edge midpoint 4 changes only the width: 0.99 + 0.01 = 1.0, so HalfSize becomes (0.5,
        // 1.02), and the 0.03 in z leaves the length alone.
        nodes[ 4 ].Transform( MatrixD3.Translation( -0.01, 0, 0.03 ) );
        MathHelper.AssertAreEqual( new Size2( 0.5, 1.02 ), rec.HalfSize );
        MathHelper.AssertAreEqual( new Vector3( 1, 2, 3 ), base3.Transformation.ToMatrixD3().Offset );
        MathHelper.AssertAreEqual( new Vector3( 0, 1, 0 ), rec.Transformation.ToMatrixD3().Offset );
        MathHelper.AssertAreEqual( new Vector3( 0.99, 2, 3 ), node.Transformation.ToMatrixD3().Offset );

        // Midpoint 5 changes only the length: 2.04 + 0.01 = 2.05, so HalfSize y becomes 1.025, and
        // the node's z offset moves to 3.01.
        nodes[ 5 ].Transform( MatrixD3.Translation( 0.03, 0, 0.01 ) );
        MathHelper.AssertAreEqual( new Size2( 0.5, 1.025 ), rec.HalfSize );
        MathHelper.AssertAreEqual( new Vector3( 1, 2, 3 ), base3.Transformation.ToMatrixD3().Offset );
        MathHelper.AssertAreEqual( new Vector3( 0, 1, 0 ), rec.Transformation.ToMatrixD3().Offset );
        MathHelper.AssertAreEqual( new Vector3( 0.99, 2, 3.01 ), node.Transformation.ToMatrixD3().Offset );

        // Midpoint 6: width 1.0 + 0.01 = 1.01, so HalfSize x becomes 0.505; the node offset is
        // unchanged.
        nodes[ 6 ].Transform( MatrixD3.Translation( 0.01, 0, -0.03 ) );
        MathHelper.AssertAreEqual( new Size2( 0.505, 1.025 ), rec.HalfSize );
        MathHelper.AssertAreEqual( new Vector3( 1, 2, 3 ), base3.Transformation.ToMatrixD3().Offset );
        MathHelper.AssertAreEqual( new Vector3( 0, 1, 0 ), rec.Transformation.ToMatrixD3().Offset );
        MathHelper.AssertAreEqual( new Vector3( 0.99, 2, 3.01 ), node.Transformation.ToMatrixD3().Offset );

        // Midpoint 7: length 2.05 - 0.01 = 2.04, so HalfSize y returns to 1.02.
        nodes[ 7 ].Transform( MatrixD3.Translation( -0.03, 0, 0.01 ) );
        MathHelper.AssertAreEqual( new Size2( 0.505, 1.02 ), rec.HalfSize );
        MathHelper.AssertAreEqual( new Vector3( 1, 2, 3 ), base3.Transformation.ToMatrixD3().Offset );
        MathHelper.AssertAreEqual( new Vector3( 0, 1, 0 ), rec.Transformation.ToMatrixD3().Offset );
        MathHelper.AssertAreEqual( new Vector3( 0.99, 2, 3.01 ), node.Transformation.ToMatrixD3().Offset );

        // The height handle uses only the y part of its move: height 3 + 0.03 = 3.03, with
        // HalfSize and every offset unchanged.
        nodes[ 8 ].Transform( MatrixD3.Translation( -0.01, 0.03, -0.01 ) );
        MathHelper.AssertAreEqual( new Size2( 0.505, 1.02 ), rec.HalfSize );
        Assert.AreEqual( 3.03, base3.Height, 0.0001 );
        MathHelper.AssertAreEqual( new Vector3( 1, 2, 3 ), base3.Transformation.ToMatrixD3().Offset );
        MathHelper.AssertAreEqual( new Vector3( 0, 1, 0 ), rec.Transformation.ToMatrixD3().Offset );
        MathHelper.AssertAreEqual( new Vector3( 0.99, 2, 3.01 ), node.Transformation.ToMatrixD3().Offset );
    }

    /// <summary>
    /// The polygon counterpart of ManipulationNodeMovedWithRectangleBase: handle moves change the
    /// point coordinates themselves, never the transformations.
    /// </summary>
    [TestMethod]
    public void ManipulationNodeMovedWithPolygonBase()
    {
        Helper.InitSceneEditor3D( out SceneManager scene, out SceneEditorHost viewerHost, out _ );

        var factory = new ExtrudedGeometryVectorNodeFactory();
        _ = factory.StateMachine.States;
        factory.ManipulationNodeTemplate = new SceneNode<Vector3>();
        factory.EdgeMidPointTemplate = new SceneNode<Vector3>();
        Assert.IsTrue( factory.Subscribe( viewerHost ) );

        var factoryOpen = new PolygonNodeFactory();
        factoryOpen.ManipulationNodeTemplate = new SceneNode<Vector3>();
        factoryOpen.EdgeMidPointTemplate = new SceneNode<Vector3>();
        Assert.IsTrue( factoryOpen.Subscribe( viewerHost ) );

        // The rectangle keeps its centred origin here, so the polygon's corners are symmetric
        // about the origin.
        var polyBase = new Polygon( new Rectangle( new Size2( 1, 2 ), OriginLocation.Center ).Corners );
        #pragma warning disable S3220
        var rectBase = polyBase;
        #pragma warning restore S3220

        rectBase.Transform( MatrixD3.XYToXZ.Inverse );

        var base3 = new ExtrudedGeometryVector( polyBase, 3, false );
        base3.Transform( MatrixD3.Translation( 1, 2, 3 ) );
        var node = base3.Node3D();
        node.Transform( MatrixD3.Translation( 1, 2, 3 ) );

        Assert.IsTrue( factory.AddManipulationNodes( node ) );

        // After the mapping into the constant-y plane the corners are (±0.5, 0, ±1), in the order
        // that handles 0 to 3 follow.
        MathHelper.AssertAreEqual( new Vector3( -0.5, 0, -1.0 ), polyBase.Points[ 0 ], 1E-4 );
        MathHelper.AssertAreEqual( new Vector3( -0.5, 0, 1.0 ), polyBase.Points[ 1 ], 1E-4 );
        MathHelper.AssertAreEqual( new Vector3( 0.5, 0, 1.0 ), polyBase.Points[ 2 ], 1E-4 );
        MathHelper.AssertAreEqual( new Vector3( 0.5, 0, -1.0 ), polyBase.Points[ 3 ], 1E-4 );

        var nodes = scene.Root.Children.Where( n => SceneHelper.IsFactoryManipulationNode( n ) ).ToArray();
        Assert.AreEqual( 9, nodes.Length );

        // A corner handle moves only its own point, by exactly the translation: point 0 goes from
        // (-0.5, 0, -1) to (-0.51, 0, -1.01). Unlike the rectangle case, the offsets of the
        // extrusion and its node stay at (1, 2, 3).
        nodes[ 0 ].Transform( MatrixD3.Translation( -0.01, 0, -0.01 ) );
        MathHelper.AssertAreEqual( new Vector3( -0.51, 0, -1.01 ), polyBase.Points[ 0 ], 1E-4 );
        MathHelper.AssertAreEqual( new Vector3( -0.5, 0, 1.0 ), polyBase.Points[ 1 ], 1E-4 );
        MathHelper.AssertAreEqual( new Vector3( 0.5, 0, 1.0 ), polyBase.Points[ 2 ], 1E-4 );
        MathHelper.AssertAreEqual( new Vector3( 0.5, 0, -1.0 ), polyBase.Points[ 3 ], 1E-4 );
        MathHelper.AssertAreEqual( new Vector3( 1, 2, 3 ), base3.Transformation.ToMatrixD3().Offset );
        MathHelper.AssertAreEqual( new Vector3( 1, 2, 3 ), node.Transformation.ToMatrixD3().Offset );

        nodes[ 1 ].Transform( MatrixD3.Translation( 0.01, 0, -0.01 ) );
        MathHelper.AssertAreEqual( new Vector3( -0.51, 0, -1.01 ), polyBase.Points[ 0 ], 1E-4 );
        MathHelper.AssertAreEqual( new Vector3( -0.49, 0, 0.99 ), polyBase.Points[ 1 ], 1E-4 );
        MathHelper.AssertAreEqual( new Vector3( 0.5, 0, 1.0 ), polyBase.Points[ 2 ], 1E-4 );
        MathHelper.AssertAreEqual( new Vector3( 0.5, 0, -1.0 ), polyBase.Points[ 3 ], 1E-4 );
        MathHelper.AssertAreEqual( new Vector3( 1, 2, 3 ), base3.Transformation.ToMatrixD3().Offset );
        MathHelper.AssertAreEqual( new Vector3( 1, 2, 3 ), node.Transformation.ToMatrixD3().Offset );

        nodes[ 2 ].Transform( MatrixD3.Translation( 0.01, 0, 0.01 ) );
        MathHelper.AssertAreEqual( new Vector3( -0.51, 0, -1.01 ), polyBase.Points[ 0 ], 1E-4 );
        MathHelper.AssertAreEqual( new Vector3( -0.49, 0, 0.99 ), polyBase.Points[ 1 ], 1E-4 );
        MathHelper.AssertAreEqual( new Vector3( 0.51, 0, 1.01 ), polyBase.Points[ 2 ], 1E-4 );
        MathHelper.AssertAreEqual( new Vector3( 0.5, 0, -1.0 ), polyBase.Points[ 3 ], 1E-4 );
        MathHelper.AssertAreEqual( new Vector3( 1, 2, 3 ), base3.Transformation.ToMatrixD3().Offset );
        MathHelper.AssertAreEqual( new Vector3( 1, 2, 3 ), node.Transformation.ToMatrixD3().Offset );

        nodes[ 3 ].Transform( MatrixD3.Translation( -0.02, 0, -0.03 ) );
        MathHelper.AssertAreEqual( new Vector3( -0.51, 0, -1.01 ), polyBase.Points[ 0 ], 1E-4 );
        MathHelper.AssertAreEqual( new Vector3( -0.49, 0, 0.99 ), polyBase.Points[ 1 ], 1E-4 );
        MathHelper.AssertAreEqual( new Vector3( 0.51, 0, 1.01 ), polyBase.Points[ 2 ], 1E-4 );
        MathHelper.AssertAreEqual( new Vector3( 0.48, 0, -1.03 ), polyBase.Points[ 3 ], 1E-4 );
        MathHelper.AssertAreEqual( new Vector3( 1, 2, 3 ), base3.Transformation.ToMatrixD3().Offset );
        MathHelper.AssertAreEqual( new Vector3( 1, 2, 3 ), node.Transformation.ToMatrixD3().Offset );

        // Edge midpoint 4 moves both ends of edge 0-1 by (-0.01, 0, 0.03): in x and z, point 0
        // goes from (-0.51, -1.01) to (-0.52, -0.98) and point 1 from (-0.49, 0.99) to (-0.5,
        // 1.02).
        nodes[ 4 ].Transform( MatrixD3.Translation( -0.01, 0, 0.03 ) );
        MathHelper.AssertAreEqual( new Vector3( -0.52, 0, -0.98 ), polyBase.Points[ 0 ], 1E-4 );
        MathHelper.AssertAreEqual( new Vector3( -0.5, 0, 1.02 ), polyBase.Points[ 1 ], 1E-4 );
        MathHelper.AssertAreEqual( new Vector3( 0.51, 0, 1.01 ), polyBase.Points[ 2 ], 1E-4 );
        MathHelper.AssertAreEqual( new Vector3( 0.48, 0, -1.03 ), polyBase.Points[ 3 ], 1E-4 );
        MathHelper.AssertAreEqual( new Vector3( 1, 2, 3 ), base3.Transformation.ToMatrixD3().Offset );
        MathHelper.AssertAreEqual( new Vector3( 1, 2, 3 ), node.Transformation.ToMatrixD3().Offset );

        // Midpoint 5 moves points 1 and 2 by (0.03, 0, 0.01), leaving points 0 and 3.
        nodes[ 5 ].Transform( MatrixD3.Translation( 0.03, 0, 0.01 ) );
        MathHelper.AssertAreEqual( new Vector3( -0.52, 0, -0.98 ), polyBase.Points[ 0 ], 1E-4 );
        MathHelper.AssertAreEqual( new Vector3( -0.47, 0, 1.03 ), polyBase.Points[ 1 ], 1E-4 );
        MathHelper.AssertAreEqual( new Vector3( 0.54, 0, 1.02 ), polyBase.Points[ 2 ], 1E-4 );
        MathHelper.AssertAreEqual( new Vector3( 0.48, 0, -1.03 ), polyBase.Points[ 3 ], 1E-4 );
        MathHelper.AssertAreEqual( new Vector3( 1, 2, 3 ), base3.Transformation.ToMatrixD3().Offset );
        MathHelper.AssertAreEqual( new Vector3( 1, 2, 3 ), node.Transformation.ToMatrixD3().Offset );

        // Midpoint 6 moves points 2 and 3 by (0.01, 0, -0.03).
        nodes[ 6 ].Transform( MatrixD3.Translation( 0.01, 0, -0.03 ) );
        MathHelper.AssertAreEqual( new Vector3( -0.52, 0, -0.98 ), polyBase.Points[ 0 ], 1E-4 );
        MathHelper.AssertAreEqual( new Vector3( -0.47, 0, 1.03 ), polyBase.Points[ 1 ], 1E-4 );
        MathHelper.AssertAreEqual( new Vector3( 0.55, 0, 0.99 ), polyBase.Points[ 2 ], 1E-4 );
        MathHelper.AssertAreEqual( new Vector3( 0.49, 0, -1.06 ), polyBase.Points[ 3 ], 1E-4 );
        MathHelper.AssertAreEqual( new Vector3( 1, 2, 3 ), base3.Transformation.ToMatrixD3().Offset );
        MathHelper.AssertAreEqual( new Vector3( 1, 2, 3 ), node.Transformation.ToMatrixD3().Offset );

        // Midpoint 7 wraps around the polygon, moving point 3 and point 0 by (-0.03, 0, 0.01).
        nodes[ 7 ].Transform( MatrixD3.Translation( -0.03, 0, 0.01 ) );
        MathHelper.AssertAreEqual( new Vector3( -0.55, 0, -0.97 ), polyBase.Points[ 0 ], 1E-4 );
        MathHelper.AssertAreEqual( new Vector3( -0.47, 0, 1.03 ), polyBase.Points[ 1 ], 1E-4 );
        MathHelper.AssertAreEqual( new Vector3( 0.55, 0, 0.99 ), polyBase.Points[ 2 ], 1E-4 );
        MathHelper.AssertAreEqual( new Vector3( 0.46, 0, -1.05 ), polyBase.Points[ 3 ], 1E-4 );
        MathHelper.AssertAreEqual( new Vector3( 1, 2, 3 ), base3.Transformation.ToMatrixD3().Offset );
        MathHelper.AssertAreEqual( new Vector3( 1, 2, 3 ), node.Transformation.ToMatrixD3().Offset );

        // The height handle leaves all four points in place and raises the height from 3 to 3.03.
        nodes[ 8 ].Transform( MatrixD3.Translation( -0.01, 0.03, -0.01 ) );
        MathHelper.AssertAreEqual( new Vector3( -0.55, 0, -0.97 ), polyBase.Points[ 0 ], 1E-4 );
        MathHelper.AssertAreEqual( new Vector3( -0.47, 0, 1.03 ), polyBase.Points[ 1 ], 1E-4 );
        MathHelper.AssertAreEqual( new Vector3( 0.55, 0, 0.99 ), polyBase.Points[ 2 ], 1E-4 );
        MathHelper.AssertAreEqual( new Vector3( 0.46, 0, -1.05 ), polyBase.Points[ 3 ], 1E-4 );
        Assert.AreEqual( 3.03, base3.Height, 0.0001 );
        MathHelper.AssertAreEqual( new Vector3( 1, 2, 3 ), base3.Transformation.ToMatrixD3().Offset );
        MathHelper.AssertAreEqual( new Vector3( 1, 2, 3 ), node.Transformation.ToMatrixD3().Offset );
    }
}
