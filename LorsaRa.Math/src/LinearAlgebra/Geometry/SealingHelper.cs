namespace LorsaRa.Math.LinearAlgebra.Geometry
{
    /// <summary>
    /// Seals shared geometries so that nobody transforms them by mistake.
    /// </summary>
    public static class SealingHelper
    {
        public static void Seal(object geometry)
        {
            if (geometry is Geometry<Vector3> g3)
                g3.Seal();
            else if (geometry is Geometry<Vector2> g2)
                g2.Seal();
        }
    }
}
