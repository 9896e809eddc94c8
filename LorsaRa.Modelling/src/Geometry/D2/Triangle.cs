using System;
using System.Collections.Generic;
using System.Linq;
using LorsaRa.Math.LinearAlgebra;
using LorsaRa.Math.LinearAlgebra.Geometry;
using LorsaRa.Math.LinearAlgebra.Geometry.D2;
using LorsaRa.Common.XML;
using LorsaRa.Common.Containments;
using MathGeometry = LorsaRa.Math.LinearAlgebra.Geometry;

namespace LorsaRa.Modelling.Geometry.D2
{
    /// <summary>
    /// Representa un triangulo 2D.
    /// </summary>
    public class Triangle : Geometry<MathGeometry.D2.Triangle, Vector2>, IParametricCurve<Vector2>, ISurface<Vector2>
    {
        #region Construction

        /// <summary>
        /// The three points are kept in the given order; that order sets the orientation, which
        /// Flip reverses.
        /// </summary>
        public Triangle(Vector2 p1, Vector2 p2, Vector2 p3) : base(new MathGeometry.D2.Triangle(p1, p2, p3)) { }
        public Triangle() : base(new MathGeometry.D2.Triangle()) { }
        protected Triangle(MathGeometry.D2.Triangle triangle) : base(triangle) { }
        #endregion

        #region Properties
        /// <summary>
        /// Primer punto base del triangulo.
        /// </summary>
        public Vector2 Point1
        {
            get { return MathGeometry.Point1; }
            set
            {
                // SetValue receives the old value together with an action that writes the new one,
                // so the change can be reported under the name "Point1", which DidMeshChanged
                // checks.
                this.SetValue("Point1", value, MathGeometry.Point1, () => MathGeometry.Point1 = value);
            }
        }
        /// <summary>
        /// Segundo punto base del triangulo.
        /// </summary>
        public Vector2 Point2
        {
            get { return MathGeometry.Point2; }
            set
            {
                // The name "Point2" must match the one tested in DidMeshChanged, or changes to
                // this point will not rebuild the mesh.
                this.SetValue("Point2", value, MathGeometry.Point2, () => MathGeometry.Point2 = value);
            }
        }
        /// <summary>
        /// Tercer punto base del triangulo.
        /// </summary>
        public Vector2 Point3
        {
            get { return MathGeometry.Point3; }
            set
            {
                // The name "Point3" must match the one tested in DidMeshChanged, or changes to
                // this point will not rebuild the mesh.
                this.SetValue("Point3", value, MathGeometry.Point3, () => MathGeometry.Point3 = value);
            }
        }
        /// <summary>
        /// Calcula y devuelve el centro geométrico de la figura.
        /// </summary>
        public Vector2 Center
        {
            // Computed again on every call from the three current points; for (0,0), (3,0) and
            // (0,3) the result is (1,1).
            get { return Points.GeometricCenter(); }
        }
        /// <summary>
        /// Devuelve las tres arístas que forman el triángulo.
        /// </summary>
        public IEnumerable<MathGeometry.D2.Line> Segments
        {
            get { return MathGeometry.Segments; }
        }

        public bool IsValidCurve
        {
            get { return MathGeometry.IsValidCurve; }
        }
        public bool IsValidSurface
        {
            // The cast selects the surface validity check, which is a separate check from the
            // curve validity exposed by IsValidCurve.
            get { return ((ISurface<Vector2>)MathGeometry).IsValid; }
        }
        /// <summary>
        /// Modo de uso
        /// </summary>
        public GeometryWithBorderModes Mode
        {
            get { return MathGeometry.Mode; }
            // Writes straight to the math triangle without SetValue, so a mode change raises no
            // property notification and does not trigger a mesh rebuild.
            set { MathGeometry.Mode = value; }
        }
        #endregion

        #region ICurve
        /// <summary>
        /// The curve and surface interfaces each define IsValid, HasBorder, Border, ClosestPointTo
        /// and Contains, so each is implemented explicitly and routed through a cast to pick the
        /// matching behaviour of the math triangle.
        /// </summary>
        bool ICurve<Vector2>.IsValid
        {
            get { return ((ICurve<Vector2>)MathGeometry).IsValid; }
        }

        /// <summary>
        /// The curve border is made of points, while the surface border further below is made of
        /// curves.
        /// </summary>
        bool IGeometryWithBorder<IPoint<Vector2>, Vector2>.HasBorder
        {
            get { return ((IGeometryWithBorder<IPoint<Vector2>, Vector2>)MathGeometry).HasBorder; }
        }
        IEnumerable<IPoint<Vector2>> IGeometryWithBorder<IPoint<Vector2>, Vector2>.Border
        {
            get { return ((IGeometryWithBorder<IPoint<Vector2>, Vector2>)MathGeometry).Border; }
        }

        Vector2 ICurve<Vector2>.ClosestPointTo(Vector2 point)
        {
            return ((ICurve<Vector2>)MathGeometry).ClosestPointTo(point);
        }
        bool ICurve<Vector2>.Contains(Vector2 point, double tolerance)
        {
            return ((ICurve<Vector2>)MathGeometry).Contains(point, tolerance);
        }
        #endregion

        #region IParamtricCurve

        bool IParametricCurve<Vector2>.IsClosed
        {
            get { return ((IParametricCurve<Vector2>)MathGeometry).IsClosed; }
        }
        IInterval<double> IParametricCurve<Vector2>.TInterval
        {
            get { return ((IParametricCurve<Vector2>)MathGeometry).TInterval; }
        }

        Vector2 IParametricCurve<Vector2>.Position(bool transform, double t)
        {
            return ((IParametricCurve<Vector2>)MathGeometry).Position(transform, t);
        }
        Vector2 IParametricCurve<Vector2>.Tangent(bool transform, double t)
        {
            return ((IParametricCurve<Vector2>)MathGeometry).Tangent(transform, t);
        }
        int IParametricCurve<Vector2>.TCount(double step, bool forceSplit)
        {
            return ((IParametricCurve<Vector2>)MathGeometry).TCount(step, forceSplit);
        }
        #endregion

        #region ISurface
        bool ISurface<Vector2>.IsValid
        {
            get { return ((ISurface<Vector2>)MathGeometry).IsValid; }
        }

        bool IGeometryWithBorder<ICurve<Vector2>, Vector2>.HasBorder
        {
            get { return ((IGeometryWithBorder<ICurve<Vector2>, Vector2>)MathGeometry).HasBorder; }
        }
        IEnumerable<ICurve<Vector2>> IGeometryWithBorder<ICurve<Vector2>, Vector2>.Border
        {
            get { return ((IGeometryWithBorder<ICurve<Vector2>, Vector2>)MathGeometry).Border; }
        }

        /// <summary>
        /// The surface version of the nearest-point query can differ from the curve version for
        /// points inside the triangle.
        /// </summary>
        Vector2 ISurface<Vector2>.ClosestPointTo(Vector2 point)
        {
            return ((ISurface<Vector2>)MathGeometry).ClosestPointTo(point);
        }
        bool ISurface<Vector2>.Contains(Vector2 point, double tolerance)
        {
            return ((ISurface<Vector2>)MathGeometry).Contains(point, tolerance);
        }

        #endregion

        #region Curve Members

        /// <summary>
        /// Comprueba si la geometría contiene el punto.
        /// Si la geometría es cerrada o de area comprueba si el punto está dentro de la geometria.
        /// </summary>
        /// <param name="point">Punto a comprobar</param>
        /// <param name="tolerance">Tolerancia y sensibilidad de la prueba.</param>
        /// <returns>true en caso afirmativo, false en caso contrario.</returns>
        public bool SurfaceContains(Vector2 point, double tolerance)
        {
            return this.MathGeometry.SurfaceContains(point, tolerance);
        }

        /// <summary>
        /// Intercambia el orden de los puntos 2 y 3 cambiando la orientación de la figura.
        /// </summary>
        public void Flip()
        {
            // Calls the math triangle directly rather than going through the point setters, so no
            // per-point notification is raised here.
            this.MathGeometry.Flip();
        }
        /// <summary>
        /// Obtiene una malla de contorno de la figura. La malla creada no incluye los puntos intermedios.
        /// </summary>
        /// <param name="mesh">Malla de donde creará el contorno.</param>
        /// <param name="parameters">Parámetros de mallado.</param>
        public void Mesh(IMesh<Vector2> mesh, ICurveMeshParameters<Vector2> parameters)
        {
            this.MathGeometry.Mesh(mesh, parameters);
        }
        #endregion

        #region Surface Members

        /// <summary>
        /// Obtiene una malla de la area encerrada por la figura.
        /// </summary>
        /// <param name="mesh">Malla donde crear el area.</param>
        /// <param name="parameters">Parámetros de los algoritmos de mallado.</param>
        public void Mesh(IMesh<Vector2> mesh, ISurfaceMeshParameters<Vector2> parameters)
        {
            this.MathGeometry.Mesh(mesh, parameters);
        }
        #endregion

        #region Snap Points

        /// <summary>
        /// The three corners are offered first and the center last, so consumers that rely on
        /// position find the center at index 3.
        /// </summary>
        protected override void DoCreateSnapPoints(IList<Tuple<Vector2, SnapPointType>> snapPoints)
        {
            snapPoints.Add(Tuple.Create(Point1, SnapPointType.Corner));
            snapPoints.Add(Tuple.Create(Point2, SnapPointType.Corner));
            snapPoints.Add(Tuple.Create(Point3, SnapPointType.Corner));
            snapPoints.Add(Tuple.Create(Center, SnapPointType.Center));
        }
        #endregion

        #region Mesh update requisites
        /// <summary>
        /// Comprueba si una propiedad únicamente afecta a la apariencia de la malla.
        /// Con valor false, indica que la propiedad afecta a la estructura de la malla.
        /// </summary>
        /// <param name="propertyName">Nombre de la propiedad a comprobar si afecta a la malla. 
        /// Una cadena vacía indica que no afecta a la malla.</param>
        /// <returns>True, si afecta a la malla, false en caso contrario.</returns>
        protected override bool DidMeshChanged(string propertyName)
        {
            // Only the three point names count as structural. Any other name, including an empty
            // string, is treated as affecting appearance only.
            return propertyName == "Point1" || propertyName == "Point2" || propertyName == "Point3";
        }
        #endregion
        #region General

        /// <summary>
        /// Appends the points in order 1, 2, 3 to the end of the list without clearing it first.
        /// </summary>
        private void AddPoints(IList<Vector2> points)
        {
            points.Add(Point1);
            points.Add(Point2);
            points.Add(Point3);
        }
        private Vector2[] Points
        {
            get
            {
                // A new array is built on every call, so changing it does not alter the triangle.
                return new Vector2[] { Point1, Point2, Point3 };
            }
        }
        #endregion

        #region Serialization

        public class Activator : Geometry<MathGeometry.D2.Triangle, Vector2>.Activator
        {
            public override object CreateObject(IDeserializationData data)
            {
                // The cast fails if the saved property holds anything other than a math triangle.
                return new Triangle((MathGeometry.D2.Triangle)data.GetPropertyValue("MathGeometry"));
            }
        }
        #endregion
    }
}
