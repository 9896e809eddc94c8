/*
 * Names what a channel's values attach to: Point, Vertex and Vertices alias Points, while Value
 * and Polygon alias Children.
 */
using System;

using LorsaRa.Common.Collections;

namespace LorsaRa.Math.LinearAlgebra.Geometry.Channels {
  [Serializable]
  public enum ChannelBind : byte {
    Points   = 0,
    Children = 1,
    Point    = Points,
    Vertex   = Points,
    Vertices = Points,
    Value    = Children,
    Polygon  = Children
  }
}
