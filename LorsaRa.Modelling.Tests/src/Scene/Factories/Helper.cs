/*
 * Lets factory tests in this namespace call Helper.AssertRemovePointIsNotSupported for 2D geometry
 * node factories by passing both arguments unchanged to the shared Tests.Helper method.
 */
namespace LorsaRa.Modelling.Tests.Scene.Factories
{
    using LorsaRa.Math.LinearAlgebra;
    using LorsaRa.Math.LinearAlgebra.Geometry;
    using LorsaRa.Modelling.Scene.Factories;

    public static class Helper
    {
        /// <summary>
        /// G must be a class geometry over Vector2, matching the factory's own type argument.
        /// </summary>
        public static void AssertRemovePointIsNotSupported<G>(GeometryNodeFactory<G, Vector2> factory, G geometry)
            where G : class, IModellingGeometry<Vector2>
            => Tests.Helper.AssertRemovePointIsNotSupported(factory, geometry);
    }
}
