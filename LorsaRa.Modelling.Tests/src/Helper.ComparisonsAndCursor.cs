/*
 * Gathers test helpers: AssertAreEqual overloads that pass each pair on to M, or to the color's
 * own AssertAreEqual, with a default tolerance of 1e-12; shortcuts that wrap a geometry in a 2D or
 * 3D scene node; a content-based geometry comparison; and cursor moves and clicks driven through
 * the viewer host. The cursor helpers turn a world position into viewport coordinates before
 * setting the cursor, so tests can name points in scene space.
 */
namespace LorsaRa.Modelling.Tests
{
    using LorsaRa.Common.Colors;
    using LorsaRa.Math.LinearAlgebra;
    using LorsaRa.Math.LinearAlgebra.Geometry;
    using LorsaRa.Modelling.Scene;
    using LorsaRa.Modelling.Scene.Materials;
    using LorsaRa.Modelling.Scene.Nodes;
    using M = LorsaRa.Math.LinearAlgebra.Helper;

    public static partial class Helper
    {
        /// <summary>
        /// Tolerance of the comparisons that name none.
        /// </summary>
        public const double Tolerance = 1e-12;

        public static void AssertAreEqual(Vector2 expected, Vector2 actual, double tolerance = Tolerance) => M.AssertAreEqual(expected, actual, tolerance);
        public static void AssertAreEqual(Vector3 expected, Vector3 actual, double tolerance = Tolerance) => M.AssertAreEqual(expected, actual, tolerance);
        public static void AssertAreEqual(Vector4 expected, Vector4 actual, double tolerance = Tolerance) => M.AssertAreEqual(expected, actual, tolerance);
        public static void AssertAreEqual(MatrixD2 expected, MatrixD2 actual, double tolerance = Tolerance) => M.AssertAreEqual(expected, actual, tolerance);
        public static void AssertAreEqual(MatrixD3 expected, MatrixD3 actual, double tolerance = Tolerance) => M.AssertAreEqual(expected, actual, tolerance);
        public static void AssertAreEqual(Size2 expected, Size2 actual, double tolerance = Tolerance) => M.AssertAreEqual(expected, actual, tolerance);
        public static void AssertAreEqual(Size3 expected, Size3 actual, double tolerance = Tolerance) => M.AssertAreEqual(expected, actual, tolerance);
        public static void AssertAreEqual(ColorScRGB expected, ColorScRGB actual, double tolerance = Tolerance) => expected.AssertAreEqual(actual, tolerance);
        /// <summary>
        /// Both node shortcuts forward to the geometry's own extension method and pass a null
        /// material when none is given.
        /// </summary>
        public static Modelling.Scene.Nodes.D2.GeometryNode<T> Node2D<T>(T geometry, IMaterial<Vector2> material = null) where T : class, IGeometry<Vector2> => geometry.Node2D(material);
        public static Modelling.Scene.Nodes.D3.GeometryNode<T> Node3D<T>(T geometry, IMaterial<Vector3> material = null) where T : class, Math.LinearAlgebra.Geometry.D3.IGeometry => geometry.Node3D(material);
        public static void AssertOffsetsAreEqual(Vector3 expected, ITransformation<Vector3, double> transformation, double tolerance = Tolerance) => M.AssertOffsetsAreEqual(expected, transformation, tolerance);

        /// <summary>
        /// True when both geometries fill the same value hash, so equal content counts, not identity.
        /// </summary>
        public static bool GeometryEqualUsingHash(this IGeometry geometry, IGeometry other)
        {
            // Each side fills its own hash, built from that geometry's runtime type; both hashes
            // must be filled before Equals compares them, and the outcome rests on
            // GeometryValueHash's Equals.
            var hash = new GeometryValueHash(geometry.GetType());
            var otherHash = new GeometryValueHash(other.GetType());
            geometry.FillGeometryHashCode(hash);
            other.FillGeometryHashCode(otherHash);
            return hash.Equals(otherHash);
        }

        /// <summary>
        /// Puts the cursor of the host's current render window over the world position.
        /// </summary>
        public static void MoveCursor<V>(this ISceneViewerHost<V> host, V position)
            where V : struct, IVector<V, double>
        {
            // WorldToViewport maps the world point into the viewport, and only components 0 and 1
            // are kept, so for a Vector3 the third one is dropped before the unsnapped cursor
            // property is set.
            V p = host.CurrentRenderWindow.SceneViewer.WorldToViewport.TransformPoint(position);
            host.CursorPositionOnViewportWithoutSnap = new Vector2(p[0], p[1]);
        }

        public static void MoveCursorAndClick<V>(this ISceneViewerHost<V> host, V position)
            where V : struct, IVector<V, double>
        {
            // The move comes first, so the left click is raised with the cursor already at the
            // position.
            host.MoveCursor(position);
            host.OnSceneViewerMouseLeftButtonClick();
        }
    }
}
