/*
 * Builds and shows a 3D model of a switchgear's cabinets together with the floor, walls and
 * neighbouring blocks that its placement implies. Setting SwitchgearItem or CabinetPlacement goes
 * through SetValue, and DoOnPropertyChanged rebuilds the whole scene when either property change
 * is reported. RecreateScene lines the cabinets up one after another, then sizes the floor, back
 * wall and neighbour blocks from their combined bounding box. AutoZoom frames only the nodes
 * tagged "Cabinet", so the larger floor and walls do not widen the view.
 */
using System;
using System.Linq;
using LorsaRa.Common;
using LorsaRa.Common.Colors;
using LorsaRa.Math;
using LorsaRa.Math.LinearAlgebra;
using LorsaRa.Math.LinearAlgebra.Geometry;
using LorsaRa.Math.LinearAlgebra.Geometry.Channels;
using LorsaRa.Math.LinearAlgebra.Geometry.D3;
using LorsaRa.Modelling.Materials;
using LorsaRa.Modelling.Scene;
using LorsaRa.Modelling.Scene.D3;
using LorsaRa.Modelling.Scene.Materials;
using LorsaRa.Products;
using CalreLor.Core.Project;
using LorsaRa.Modelling.Scene.Nodes.D3;
using LorsaRa.Modelling.Scene.Nodes;

namespace CalreLor.Core.TemperatureCalculations
{
  public class SceneViewer : SceneViewerHost
  {
    /// <summary>
    /// Materials are built once in the constructor and shared by every scene rebuild: translucent
    /// blocks for neighbours, gray for floor and back wall, and a see-through door panel.
    /// </summary>
    private readonly SurfaceMaterial<Vector3> _cabinetMaterial;
    private readonly SurfaceMaterial<Vector3> _floorMaterial;
    private readonly SurfaceMaterial<Vector3> _doorMaterial;
    private SwitchgearItem _switchgearItem;
    private CalculationData.PlacementType _cabinetPlacement;

    public SceneViewer() : base(new SceneManager())
    {
      ContentViewMode = ContentViewMode.AutoZoom;

      var curveParameters = new CurveMeshParameters<Vector3>(SimpleMesher.FixedCount(25, 1d),
        new ChannelSetDeclaration<Vector3>(CommonChannelsD3.Position),
        100);
      // Cabinet-block colour, built from three parsed byte components.
      var refLineColor = new ColorSRGB(byte.Parse("212"), byte.Parse("181"), byte.Parse("39"));
      var floorMaterial = new CurveMaterial<Vector3>(1.0, new ColorBrush(Colors.LightGray), null, curveParameters);
      var transparentCurveMaterial = new CurveMaterial<Vector3>(1.0, new ColorBrush(Colors.LightGray, 0.75, true), null, curveParameters);
      var defaultMaterial = CalreLor.Core.Helper.CreateDefaultMaterial3D().MeshParameters;

      // Each surface material pairs a fill brush with a curve material for its wire outline, since
      // all three use FilledWithWires.
      _cabinetMaterial = new SurfaceMaterial<Vector3>(SurfaceModes.FilledWithWires, new ColorBrush(refLineColor, 0.75, true), defaultMaterial, transparentCurveMaterial);


      _floorMaterial = new SurfaceMaterial<Vector3>(SurfaceModes.FilledWithWires, new ColorBrush(Colors.LightGray), defaultMaterial, floorMaterial);
      _doorMaterial = new SurfaceMaterial<Vector3>(SurfaceModes.FilledWithWires, new ColorBrush(Colors.LightGray, 0.25, true), defaultMaterial, floorMaterial);
    }

    public SwitchgearItem SwitchgearItem
    {
      get { return _switchgearItem; }
      set
      {
        SetValue(nameof(SwitchgearItem), _switchgearItem != value, value, ref _switchgearItem);
      }
    }

    public CalculationData.PlacementType CabinetPlacement
    {
      get { return _cabinetPlacement; }
      set
      {
        SetValue(nameof(CabinetPlacement), _cabinetPlacement != value, value, ref _cabinetPlacement);
      }
    }

    public override RenderWindow<Vector3> CreateRenderWindow()
    {
      var result = base.CreateRenderWindow();
      if (!result.IsNull())
      {
        result.Host.BackgroundColor = Colors.White;
        // Sets a perspective camera with E2 as the up axis, which matches the floor lying at the
        // lowest X2 of the model; AutoZoom later fits this camera to the cabinets.
        result.SceneViewer.Camera = new PerspectiveCameraNode(Vector3.Zero, new Vector3(-0.55, -0.4, -1.0),
          Vector3.E2, 45.0, 0.125, 1000.0);
      }
      return result;
    }

    protected override ISceneNode<Vector2> CreateDefaultCursorNode()
    {
      // Returning null supplies no default cursor node for this viewer.
      return null;
    }

    protected override void AutoZoom(RenderWindow<Vector3> renderWindow)
    {
      var n = Scene;
      if (n.IsNull())
      {
        return;
      }

      // Only main cabinets carry the "Cabinet" tag, so floor, back wall and neighbour blocks are
      // left out of the framed box.
      var boundingBox = LorsaRa.Math.LinearAlgebra.Geometry.Helper.Merge(n.Children.Where(x => Equals(x.Tag, "Cabinet")).Select(x => x.GlobalBoundingBox));
      var aspectRatio = renderWindow.Host.AspectRatio;
      renderWindow.SceneViewer.Camera.Zoom(boundingBox, new Vector3(0.2, 0.2, 0.2),
        SizeModes3D.WidthHeight, aspectRatio);
    }

    protected override void DoOnPropertyChanged(string propertyName, object newValue = null, object oldValue = null)
    {
      base.DoOnPropertyChanged(propertyName, newValue, oldValue);
      // Any other property change leaves the current scene untouched.
      if (propertyName == nameof(SwitchgearItem) || propertyName == nameof(CabinetPlacement))
      {
        RecreateScene();
      }
    }
    
    private void RecreateScene()
    {
      var switchgear = SwitchgearItem;
      // With no switchgear the scene is cleared, so the viewer shows nothing.
      if (switchgear.IsNull())
      {
        Scene = null;
        return;
      }


      var placement = CabinetPlacement;

      var nodes = new SceneNode<Vector3>();
      ISceneNode<Vector3> previousNode = null;

      foreach (Product cabinet in switchgear.Cabinets)
      {
        double width, height, depth;
        // Default cabinets get a fixed 1.0 × 1.5 × 0.75 size instead of the product's own
        // dimensions.
        if (Helper.IsDefaultCabinet(cabinet))
        {
          width = 1.0;
          height = 1.5;
          depth = .75;
        }
        else
        {
          width = cabinet.Width();
          height = cabinet.Height();
          depth = cabinet.Depth();
        }
        var mainCabinet = CreateMainCabinet(width, height, depth);
        // The first cabinet keeps its untransformed position; each later one is placed relative to
        // the cabinet built just before it.
        if (previousNode != null)
        {
          mainCabinet.Transformation = GetTransformation(mainCabinet.GlobalBoundingBox, previousNode, switchgear.CabinetOrientation);
        }

        nodes.Children.Add(mainCabinet);
        previousNode = mainCabinet;
      }
      // Taken before floor and walls are added, so these helpers size themselves from the cabinets
      // alone.
      var swGearBouding = nodes.GlobalBoundingBox;
      nodes.Children.Add(CreateFloor(swGearBouding));

      // The four placements with a wall at the back get a back wall; every other placement gets
      // the floor only, plus any side or top blocks below.
      if (placement == CalculationData.PlacementType.NextToWallFromBack
          || placement == CalculationData.PlacementType.NextToWallFromBackAndBothSides
          || placement == CalculationData.PlacementType.NextToWallFromBackAndBothSidesWithCoveredTop
          || placement == CalculationData.PlacementType.NextToWallFromBackAndOneSide)
      {
        nodes.Children.Add(CreateBackWall(swGearBouding));
      }


      // One-side placements put the neighbour block on the negative X1 side only.
      if (placement == CalculationData.PlacementType.NextToWallFromBackAndOneSide
          || placement == CalculationData.PlacementType.NextToWallFromOneSide)
      {
        nodes.Children.Add(this.CreateCabinet(swGearBouding, Vector3.E1Negated));
      }

      if (placement == CalculationData.PlacementType.NextToWallFromBackAndBothSides
          || placement == CalculationData.PlacementType.NextToWallFromBackAndBothSidesWithCoveredTop
          || placement == CalculationData.PlacementType.NextToWallFromBothSides)
      {
        nodes.Children.Add(this.CreateCabinet(swGearBouding, Vector3.E1Negated));
        nodes.Children.Add(this.CreateCabinet(swGearBouding, Vector3.E1));
      }

      // The covered-top placement adds a block on top in addition to the two side blocks added
      // above.
      if (placement == CalculationData.PlacementType.NextToWallFromBackAndBothSidesWithCoveredTop)
      {
        nodes.Children.Add(this.CreateCabinet(swGearBouding, Vector3.E2));
      }


      Scene = nodes;
    }

    private ISceneNode<Vector3> CreateBackWall(IBoundingBox<Vector3> cabinetBounding)
    {
      var pos = cabinetBounding.Position;
      var mins = cabinetBounding.HalfSize;

      // The wall is 10.5 half-widths wide and 6 half-heights tall, so 5.25 times the switchgear
      // width and 3 times its height.
      var rect = LorsaRa.Modelling.Scene.Nodes.Helper.Node3D(new Rectangle(mins.X1 * 10.5, mins.X2 * 6.0), _floorMaterial);
      // Placed at the switchgear's X1 centre, at floor height and on its back face (lowest X3).
      rect.Transform(MatrixD3.Translation(pos.X1, cabinetBounding.MinCorner.X2 , cabinetBounding.MinCorner.X3));

      return rect;
    }

    private ISceneNode<Vector3> CreateMainCabinet(double cabinetWidth, double cabinetHeight, double cabinetDepth)
    {
      var body = new Cuboid(cabinetWidth, cabinetHeight, cabinetDepth);

      // A door-sized slab, 90% of the width and height and 5% of the depth, is moved onto the
      // front face and subtracted from the body to cut a recess.
      var door = new Cuboid(cabinetWidth * 0.9, cabinetHeight * 0.9, cabinetDepth * 0.05);
      door.Transform(MatrixD3.Translation(0.0, 0.0, z: cabinetDepth * 0.5));
      var body1 = LorsaRa.Modelling.Scene.Nodes.Helper.Node3D(new CSGeometry(body, door, CSGOperation.Subtract));

      // The door panel, centred and pushed to the front face, sits in the recess with the
      // see-through door material.
      var rect1 = LorsaRa.Modelling.Scene.Nodes.Helper.Node3D(new Rectangle(cabinetWidth * 0.9, cabinetHeight * 0.9) { OriginLocation = OriginLocation.Center }, _doorMaterial);
      rect1.Transform(MatrixD3.Translation(0.0, 0.0, cabinetDepth / 2.0));

      var group = new SceneNode<Vector3>();
      group.Children.Add(body1);
      group.Children.Add(rect1);
      // AutoZoom relies on this tag to find cabinets.
      group.Tag = "Cabinet";

      return group;
      
    }

    private ISceneNode<Vector3> CreateCabinet(IBoundingBox<Vector3> switchgearBounding, Vector3 direction)
    {
      var pos = switchgearBounding.Position;
      var dim = switchgearBounding.Size;

      var body = LorsaRa.Modelling.Scene.Nodes.Helper.Node3D(new Cuboid(dim.X1, dim.X2, dim.X3), _cabinetMaterial);
      // Shifts a box the size of the whole switchgear by one full size along direction; for
      // example, a box 3 wide centred at X1 = 1 moves to X1 = -2 for E1Negated.
      body.Transform(MatrixD3.Translation(pos.X1 + dim.X1 * direction.X1, pos.X2 + dim.X2 * direction.X2, pos.X3 + dim.X3 * direction.X3));

      return body;
    }

    private ISceneNode<Vector3> CreateFloor(IBoundingBox<Vector3> cabinetBounding)
    {
      var pos = cabinetBounding.Position;
      // The square side is 10.5 times the larger of half-width and half-depth; a box 2.0 wide and
      // 0.75 deep gives 10.5 × 1.0 = 10.5.
      var l = 10.5 * Math.Max(cabinetBounding.HalfSize.X1, cabinetBounding.HalfSize.X3);
      
      var rect = LorsaRa.Modelling.Scene.Nodes.Helper.Node3D(new Rectangle(l, l), _floorMaterial);
      // Turns the rectangle from the XY plane into the XZ plane before moving it to the bottom of
      // the switchgear.
      var mtx = MatrixD3.XYToXZ.Inverse;
      mtx.Append(MatrixD3.Translation(pos.X1, cabinetBounding.MinCorner.X2, pos.X2));
      rect.Transform(mtx);
      return rect;
    }

    private static ITransformation<Vector3, double> GetTransformation(
     IBoundingBox<Vector3> nodeBoundingBox,
     ISceneNode<Vector3> lastModedNode,
     CabinetOrientation cabinetOrientation
    )
    {
      var lastNodeBounding = lastModedNode.GlobalBoundingBox;
      if (lastNodeBounding.IsNull() || nodeBoundingBox.IsNull())
      {
        // Without a bounding box nothing can be aligned, and the caller then assigns a null
        // transformation.
        return null;
      }

      var mat = lastModedNode.Transformation;

      Vector3 offset;
      if (cabinetOrientation == CabinetOrientation.Horizontal)
      {
        // Horizontal rows put cabinets side by side along X1: the shift is the sum of both
        // half-widths, so a 1.0-wide cabinet followed by a 0.8-wide one moves by 0.5 + 0.4 = 0.9.
        offset = new Vector3(lastNodeBounding.HalfSize.X1 + nodeBoundingBox.HalfSize.X1, lastNodeBounding.Position.X2 - nodeBoundingBox.Position.X2, lastNodeBounding.Position.X3 - nodeBoundingBox.Position.X3);
      }
      else
      {
        // Other orientations stack cabinets along X2 using the sum of the half-heights.
        offset = new Vector3(lastNodeBounding.Position.X1 - nodeBoundingBox.Position.X1,
          lastNodeBounding.HalfSize.X2 + nodeBoundingBox.HalfSize.X2,
          lastNodeBounding.Position.X3 - nodeBoundingBox.Position.X3);
      }


      if (mat == null)
      {
        mat = MatrixD3.Translation(offset);
      }
      else
      {
        // Appending to the previous cabinet's transformation builds each position on top of the
        // one before, chaining the whole row.
        mat = mat.Append(MatrixD3.Translation(offset));
      }

      return mat;
    }
  }
}
