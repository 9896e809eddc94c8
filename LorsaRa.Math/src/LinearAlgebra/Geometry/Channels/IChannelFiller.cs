namespace LorsaRa.Math.LinearAlgebra.Geometry.Channels
{
    /// <summary>
    /// Any channel filler, fast or slow.
    /// </summary>
    public interface IChannelFiller
    {
    }
}
