/*
 * Vertex element usages, numbered from 0 (Position) to 13 (Sample). Inserting a member shifts
 * every later value.
 */
namespace LorsaRa.Modelling.Scene.Viewers
{
    public enum ElementUsage
    {
        Position            = 0,
        BlendWeight,
        BlendIndices,
        Normal,
        PointSize,
        TextureCoordinate,
        Tangent,
        Binormal,
        TessellateFactor,
        PositionTransformed,
        Color,
        Fog,
        Depth,
        Sample
    }
}
