using LorsaRa.Math.LinearAlgebra.Geometry;
using LorsaRa.Math.LinearAlgebra.Geometry.D3;
using Vector3 = LorsaRa.Math.LinearAlgebra.Vector3;

namespace LorsaRa.Modelling.Sharpdx.Scene.D3.Viewers
{
    /// <summary>
    /// Визуализатор полилинейной моделив виде каркаса.
    /// </summary>
    public class IsolinesViewer<T> : WireGeometryViewer
    {
        #region Поля

        /// <summary>
        /// Имя канала из которого берутся данные.
        /// </summary>
        public string ChannelName;

        /// <summary>
        /// Функция конвертации значения в double.
        /// </summary>
        public System.Func<T, double> Conversion;


        /// <summary>
        /// Значения.
        /// </summary>
        public double[] IsoValues;

        #endregion

        #region Конструкторы.

        /// <summary>
        /// Конструктор.
        /// </summary>
        /// <param name="channelName">Имя канала из которого берутся данные для построения.</param>
        /// <param name="conversion">Функция конвертации значения в double.</param>
        /// <param name="isoValues">Значения.</param>
        public IsolinesViewer(string channelName, System.Func<T, double> conversion, params  double[] isoValues)
        {
            // IsoValues may be empty, because it comes from a params argument.
            ChannelName = channelName;
            Conversion = conversion;
            IsoValues = isoValues;
        }

        #endregion

        #region Методы

        /// <summary>
        /// Создать меш.
        /// </summary>
        /// <param name="geometry">Геометрия</param>
        /// <param name="meshParameters">Параметры меша.</param>
        protected override IMesh<Vector3> DoCreate(IGeometry<Vector3> geometry, IMeshParameters<Vector3> meshParameters)
        {
            // The same parameter object is read both as curve and as surface parameters. Surface
            // parameters drive the triangulation, and curve parameters drive the polylines.
            var meshable = geometry as IMeshable<ISurfaceMeshParameters<Vector3>, Vector3>;
            var parameters = meshParameters as ICurveMeshParameters<Vector3>;
            var surfaceParameters = meshParameters as ISurfaceMeshParameters<Vector3>;
            // Isolines are cut from a triangle mesh of the surface. The values of the named
            // channel are turned into doubles by Conversion and then compared against IsoValues.
            var triangles = CreateTriangleMesh(meshable, surfaceParameters);
            var polylines = LorsaRa.Math.LinearAlgebra.Geometry.D3.Helper.CreatePolylineMesh(parameters);
            LorsaRa.Math.LinearAlgebra.Geometry.D3.Helper.FromChannelIsolines(polylines, triangles, parameters, ChannelName, Conversion, IsoValues);

            return polylines;
        }

        /// <summary>
        /// Override this method to change how the surface is triangulated. The result is
        /// transformed, so the isolines come out in transformed coordinates.
        /// </summary>
        protected virtual TriangleMesh CreateTriangleMesh(IMeshable<ISurfaceMeshParameters<Vector3>, Vector3> meshable,
            ISurfaceMeshParameters<Vector3> meshParameters)
        {
            var mesh =  LorsaRa.Math.LinearAlgebra.Geometry.D3.Helper.ToTriangles(meshable, meshParameters);
            mesh.ApplyTransformation();
            return mesh;
        }

        #endregion
    }
}
