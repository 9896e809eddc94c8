/*
 * Requires implementers to expose a read-only SharpDX Direct3D 9 device.
 */
using SharpDX.Direct3D9;
namespace LorsaRa.Modelling.Sharpdx.Scene
{
  public interface IMeshCacheKey
  {
    Device Device { get; }
  }
}
