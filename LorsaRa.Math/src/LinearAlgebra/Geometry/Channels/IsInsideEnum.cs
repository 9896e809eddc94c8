/*
 * A three-valued byte result for an inside test: In, Out or Unknown.
 */
using System;

namespace LorsaRa.Math.LinearAlgebra.Geometry.Channels {
  [Serializable]
  public enum IsInsideEnum: byte {
    In      = 0,
    Out     = 1,
    Unknown = 2
  }
}
