using LorsaRa.Math.LinearAlgebra;

namespace LorsaRa.Modelling.Scene.Nodes.D3
{
    /// <summary>
    /// A 3D geometry node.
    /// </summary>
    public interface IGeometryNode : Nodes.IGeometryNode<Vector3>
    {
    }
}
