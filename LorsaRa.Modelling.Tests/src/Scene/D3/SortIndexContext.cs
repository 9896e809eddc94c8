namespace LorsaRa.Modelling.Tests.Scene.D3
{
    using LorsaRa.Math.LinearAlgebra;
    using LorsaRa.Modelling.Scene.Nodes;

    /// <summary>
    /// Sort indices for the snapper: firstNode ahead of every other node, or behind them.
    /// </summary>
    public class SortIndexContext
    {
        public ISceneNode<Vector3> firstNode;

        public int FirstNodeFirst(ISceneNode<Vector3> node) => node == firstNode ? 0 : 1;

        public int FirstNodeLast(ISceneNode<Vector3> node) => node == firstNode ? 1 : 0;
    }
}
