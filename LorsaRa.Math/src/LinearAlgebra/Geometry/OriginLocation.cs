using System;

using LorsaRa.Common;


namespace LorsaRa.Math.LinearAlgebra.Geometry
{
  /// <summary>
  ///   Defines the current orign of a local coordinate system in a geometry in relation to the
  ///   geometry boundaries.
  /// </summary>
  [Serializable]
  public enum OriginLocation : byte {
    /// <summary>
    /// Values are explicit and the type is serializable, so changing a number alters how stored
    /// values read back.
    /// </summary>
    Center     = 0,
    LeftBottom = 1,
    RightBottom = 2,
    RightTop   = 3,
    LeftTop    = 4,
    /// <summary>
    /// The corner a rectangle was drawn from, which its positive size extends away from.
    /// </summary>
    FirstCorner = LeftBottom
  }
  
  [Serializable]
  public enum OriginLocation3D : byte {
    Center         = 0,
    LeftFrontBottom,
    /// <summary>
    /// At the minimum X and Y corner, on the reference plane at the maximum Z: the same origin as
    /// LeftFrontBottom (see Cuboid.NonTransformMiddle).
    /// </summary>
    SidesCenterOnReferencePlane = LeftFrontBottom,
  }
  
  [FlagsAttribute]
  public enum SnapPointType {
    None               = 0,

    /// <summary>
    /// Each flag owns one bit so categories can be combined and tested with bitwise AND; a new flag
    /// needs the next unused bit.
    /// </summary>
    AlwaysSnap         = 0b1,

    WorkingPlaneEdge   = 0b10,
    Center             = 0b100,
    Edge               = 0b1000,
    WorkingPlanePoint  = 0b10000,

    EdgePoint          = 0b100000,
    EdgeCenter         = 0b1000000,

    Intersection       = 0b10000000,

    Corner             = 0b100000000,

    /// <summary>
    /// 0b1000_000000 is 512, the bit directly above Corner (256).
    /// </summary>
    ManipulationPoint  = 0b1000_000000,
    /// <summary>
    /// ~0 sets every bit, including bits no named flag uses yet, so All also matches any flag added
    /// later.
    /// </summary>
    All                = ~0,

    /// <summary>
    /// Kinds found only while snapping in the scene: polar (angle) steps, a line, the view border,
    /// a parallel.
    /// </summary>
    Polar              = 0b10000_000000,
    IncompletePolar    = 0b100000_000000,
    Line               = 0b1000000_000000,
    ViewBorder         = 0b10000000_000000,
    Parallel           = 0b100000000_000000,

    /// <summary>
    /// The names the scene code uses for the kinds above.
    /// </summary>
    ALL                = All,
    Point              = WorkingPlanePoint,
    GridNode           = WorkingPlanePoint,
    InsertionPoint     = WorkingPlanePoint,
    WPCorner           = WorkingPlanePoint,
    WorkingPlane       = WorkingPlanePoint,
    Grid               = WorkingPlaneEdge,
    Anchor             = WorkingPlaneEdge,
    EndPoint           = WorkingPlaneEdge,
    SceneNodeCenter    = Center,
    SceneNodeCorner    = Corner,
    SceneNodeEdge      = EdgePoint,
    SceneNodeEdgeOnParallel = Edge,
    IntersectionPoint  = Intersection,
    Manipulator        = ManipulationPoint,
    IsWorkingPlane     = WorkingPlaneEdge | WorkingPlanePoint,
    IsSceneNode        = Center | Edge | EdgePoint | EdgeCenter | Intersection | Corner
  }
}
