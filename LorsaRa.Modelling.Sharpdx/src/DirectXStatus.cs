/*
 * Reports whether DirectX can be used, and if not, which reason applies.
 */
namespace LorsaRa.Modelling.Sharpdx
{
  public enum DirectXStatus
  {
    Available = 0,
    Unavailable_RemoteSession = 1,
    Unavailable_LowTier = 2,
    Unavailable_MissingDirectX = 3,
    Unavailable_Unknown = 4,
  }
}
