namespace LorsaRa.Math.LinearAlgebra.Geometry
{
    /// <summary>
    /// Names of the common mesh channels.
    /// </summary>
    public static class MeshChannel
    {
        public const string Normals = "Normals";
        public const string TextureCoordinates = "TextureCoordinates";
    }
}
