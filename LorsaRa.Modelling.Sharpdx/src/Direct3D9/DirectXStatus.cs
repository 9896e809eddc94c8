namespace LorsaRa.Modelling.Sharpdx.Direct3D9;

/// <summary>
/// This enum is used to indicate the status of DirectX on the client/user machine.
/// </summary>
public enum DirectXStatus
{
    /// <summary>
    /// The first member, and therefore the default value, reports that DirectX is usable.
    /// </summary>
    Available,

    Unavailable_RemoteSession,

    Unavailable_LowTier,

    Unavailable_MissingDirectX,

    Unavailable_Unknown
}
