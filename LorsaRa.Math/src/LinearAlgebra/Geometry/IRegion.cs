namespace LorsaRa.Math.LinearAlgebra.Geometry
{
    /// <summary>
    /// A planar shape that bounds an area, such as the opening of a connection port.
    /// </summary>
    public interface IRegion : IArea
    {
    }
}
