using System;
using System.Collections.Generic;
using System.Linq;
using LorsaRa.Common.Collections;
using LorsaRa.Math.LinearAlgebra;
using LorsaRa.Common.XML;
using LorsaRa.Common;
using LorsaRa.Math.LinearAlgebra.Geometry;
using LorsaRa.Math.LinearAlgebra.Geometry.D2;
using System.ComponentModel;
using MathGeometry = LorsaRa.Math.LinearAlgebra.Geometry;

namespace LorsaRa.Modelling.Geometry.D2
{
    /// <summary>
    /// Representa una malla de polígonos cerrados 2D.
    /// </summary>
    public class PolylineMesh : GeometryWithTransformation<MathGeometry.D2.PolylineMesh, Vector2>, IMesh<Vector2>, ICurve<Vector2>
    {

        #region Construction

        /// <summary>
        /// Both lists are created with the same false flag, so an empty mesh starts with no points
        /// and no polylines and no external owner of its lists.
        /// </summary>
        public PolylineMesh() : this(new NotifyChangeList<Vector2>(false), new NotifyChangeList<IndexPolyline>(false)) { }
        /// <summary>
        /// The lists passed in become the storage of the wrapped math mesh, so edits made to them
        /// directly from outside still raise the handlers the protected constructor subscribes.
        /// </summary>
        public PolylineMesh(INotifyChangeList<Vector2> points, INotifyChangeList<IndexPolyline> polylines) : this(new MathGeometry.D2.PolylineMesh(points, polylines)) { }
        /// <summary>
        /// This constructor subscribes to the lists where they report changes, so a mesh built
        /// through it (as the Activator does on load) reacts to list edits through the handlers
        /// below.
        /// </summary>
        protected PolylineMesh(MathGeometry.D2.PolylineMesh polylineMesh) : base(polylineMesh)
        {
            if (Points != null)
                Points.PropertyChanged += new PropertyChangedEventHandler(OnPointsChanged);
            if (ChildrenIndexes != null)
                ChildrenIndexes.PropertyChanged += new PropertyChangedEventHandler(OnPolygonsChanged);
        }
        #endregion

        #region IMesh

        /// <summary>
        /// Lista de puntos
        /// </summary>
        public INotifyChangeList<Vector2> Points
        {
            // The cast yields null if the wrapped mesh holds a plain list that does not report
            // changes; callers of this property must allow for that.
            get { return MathGeometry.Points as INotifyChangeList<Vector2>; }
        }
        IList<Vector2> IMesh<Vector2>.Points
        {
            get { return Points; }
        }

        public IChannelAccess<string> PointsChannels
        {
            get { return MathGeometry.PointsChannels; }
        }

        /// <summary>
        /// Lista de polígonos
        /// </summary>
        public INotifyChangeList<IndexPolyline> ChildrenIndexes
        {
            // Like Points, this is null when the wrapped mesh's index list does not report
            // changes.
            get { return MathGeometry.ChildrenIndexes as INotifyChangeList<IndexPolyline>; }
        }
        IEnumerable<IIndexes> IMesh<Vector2>.ChildrenIndexes
        {
            // Each access builds a new lazy sequence over the live list, so enumerating it while
            // the list is edited can fail.
            get { return ChildrenIndexes.Cast<IIndexes>(); }
        }

        /// <summary>
        /// Propiedades de los elementos de la malla.
        /// </summary>
        public IChannelAccess<string> ChildrenChannels
        {
            get { return MathGeometry.ChildrenChannels; }
        }
        #endregion

        #region Group Members

        /// <summary>
        /// Indica si se puede aplicar una transformación lineal sobre el grupo.
        /// Solo las mallas vacías permiten aplicar una transformación lineal.
        /// </summary>
        public bool CanApplyTransformation
        {
            get { return MathGeometry.CanApplyTransformation; }
        }

        /// <summary>
        /// Lista de geometrías almacenadas en el grupo.
        /// </summary>
        public IEnumerable<IGeometry<Vector2>> Children
        {
            get { return MathGeometry.Children; }
        }
        #endregion

        #region Border
        /// <summary>
        /// Indica si la geometría tiene información de borde.
        /// </summary>
        public bool HasBorder
        {
            get { return this.MathGeometry.HasBorder; }
        }
        /// <summary>
        /// Borde de la geometría
        /// </summary>
        public IEnumerable<IPoint<Vector2>> Border
        {
            get { return this.MathGeometry.Border; }
        }
        #endregion

        #region Channels

        public Channel<string, TData> PointsChannel<TData>(string id)
        {
            return MathGeometry.PointsChannel<TData>(id);
        }
        public Channel<string, TData> ChildrenChannel<TData>(string id)
        {
            return MathGeometry.ChildrenChannel<TData>(id);
        }
        public IChannel<string> PointsChannel(string id)
        {
            return MathGeometry.PointsChannel(id);
        }
        public IChannel<string> ChildrenChannel(string id)
        {
            return MathGeometry.ChildrenChannel(id);
        }
        #endregion

        #region Mesh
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

        #region Mesh
        /// <summary>
        /// Crea una nueva geometría o actualiza la existente utilizando los índices de los puntos indicados.
        /// Devuelve siempre un array de índices, pudiendo estar vacío si no se ha creado ninguna geometría nueva.
        /// El orden de los índices devueltos, se corresponde con el orden de los puntos procesados.
        /// </summary>
        /// <param name="returnElementIndexes">Indica si se deben devolver los índices de los elementos o no.</param>
        /// <param name="pointIndexes">Índices de los puntos pertenecientes a las geometrías a crear.</param>
        public int[] Add(bool returnElementIndexes, params int[] pointIndexes)
        {
            return this.MathGeometry.Add(returnElementIndexes, pointIndexes);
        }
        /// <summary>
        /// Las líneas formadas por parejas de puntos de la lista se añaden como nuevas cadenas de líneas a la malla.
        /// </summary>
        /// <param name="points">Puntos de la geometría.</param>
        public void Add(IList<Vector2> points)
        {
            this.MathGeometry.Add(points);
        }

        /// <summary>
        /// Una malla tiene les siguientes opciones predeterminadas de optimización:
        /// * No combina aristas coincidentes.
        /// * No separa los triángulos por vértices coincidentes.
        /// * Colapsa triángulos de área insignificante a una linea.
        /// 
        /// El colapso de triángulos de área insignificante no tiene efecto si la opción de combinar aristas coincidentes está desactivada.
        /// * El colapso de triángulos a una sola arista, "seca" la malla eliminando los vértices que se queden fuera.
        /// * El colapso de triángulos a un vértice, separar triángulos por vértices coincidentes mejorará los resultados.
        /// 
        /// Las opciones anteriores también se pueden aplicar sobre mallas de dimension 3.
        /// </summary>
        /// <param name="parameters">Parametros de optimizacion.</param>
        /// <returns>En caso de éxito, devuelve true.</returns>
        public bool Optimize(IMeshOptimizationParameters parameters)
        {
            return this.MathGeometry.Optimize(parameters);
        }

        /// <summary>
        /// Elimina una geometría de la malla.
        /// Consulta la documentación del tipo de la geometría para saber las implicaciones de eliminar geometrías en cada tipo.
        /// </summary>
        /// <param name="index">Índice de la geometría a eliminar.</param>
        public void RemoveChild(int index)
        {
            this.MathGeometry.RemoveChild(index);
        }
        /// <summary>
        /// Elimina un punto no utilizado de la malla.
        /// </summary>
        /// <param name="index">Índice del punto a eliminar.</param>
        public void RemovePoint(int index)
        {
            this.MathGeometry.RemovePoint(index);
        }
        #endregion

        #region Transformation

        /// <summary>
        /// Aplica la transformación lineal sobre las geometrías del grupo que las necesiten para actualizar su esquema.
        /// Generalmente afectará solo a geometrías cuya definición no es paramétrica.
        /// </summary>
        public void ApplyTransformation()
        {
            this.MathGeometry.ApplyTransformation();
        }
        #endregion

        #region Composite Members

        /// <summary>
        /// Obtiene la lista de clases de las geometrías contenidas.
        /// </summary>
        /// <param name="validOnly">Indica si se quieren solo geometrías válidas o todas.</param>
        /// <returns>Lista de clases</returns>
        public GeometryClasses ChildrenClasses(bool validOnly)
        {
            return this.MathGeometry.ChildrenClasses(validOnly);
        }
        #endregion

        #region ICurve Members

        /// <summary>
        /// Retorna el punto pertenciente a la geometría más próximo al punto de entrada.
        /// </summary>
        /// <param name="point">Punto a comprobar</param>
        /// <returns>Punto más próximo de la geometría</returns>
        public Vector2 ClosestPointTo(Vector2 point)
        {
            return this.MathGeometry.ClosestPointTo(point);
        }
        /// <summary>
        /// Comprueba si la geometría contiene el punto.
        /// Si la geometría es cerrada o de area comprueba si el punto está dentro de la geometria.
        /// </summary>
        /// <param name="point">Punto a comprobar</param>
        /// <param name="tolerance">Tolerancia y sensibilidad de la prueba.</param>
        /// <returns>true en caso afirmativo, false en caso contrario.</returns> 
        public bool Contains(Vector2 point, double tolerance)
        {
            return this.MathGeometry.Contains(point, tolerance);
        }
        #endregion

        #region ISurface Members

        /// <summary>
        /// Obtiene una malla de la area encerrada por la geometria.
        /// </summary>
        /// <param name="mesh">Malla donde crear la geometria.</param>
        /// <param name="parameters">Parámetros de los algoritmos de mallado.</param>
        public void Mesh(IMesh<Vector2> mesh, ISurfaceMeshParameters<Vector2> parameters)
        {
            this.MathGeometry.Mesh(mesh, parameters);
        }
        #endregion

        #region Snap Points

        /// <summary>
        /// Every stored point is offered as a corner, moved by Transformation when one is set,
        /// including points no polyline uses; an empty mesh offers no snap points.
        /// </summary>
        protected override void DoCreateSnapPoints(IList<Tuple<Vector2, SnapPointType>> snapPoints)
        {
            foreach (var point in this.Points)
            {
                snapPoints.Add(Tuple.Create(Transformation != null ? Transformation.TransformPoint(point) : point, SnapPointType.Corner));
            }
        }
        #endregion

        #region Mesh properties handler

        /// <summary>
        /// Comprueba si una propiedad únicamente afecta a la apariencia de la malla.
        /// Con valor false, indica que la propiedad afecta a la estructura de la malla.
        /// </summary>
        /// <param name="propertyName">Nombre de la propiedad a comprobar si afecta a la malla. 
        /// Una cadena vacía indica que no afecta a la malla.</param>
        /// <returns>True, si afecta a la malla, false en caso contrario.</returns>
        protected override bool DidMeshChanged(string propertyName)
        {
            return false;
        }
        #endregion

        #region Event Handlers

        /// <summary>
        /// Cached values are cleared before the mesh-changed notification so that listeners reading
        /// the geometry in response see fresh values.
        /// </summary>
        void OnPolygonsChanged(object sender, PropertyChangedEventArgs e)
        {
            this.InvalidateCachedValues();
            this.OnMeshChanged();
        }
        /// <summary>
        /// Same order as for polylines: clear caches first, then notify.
        /// </summary>
        void OnPointsChanged(object sender, PropertyChangedEventArgs e)
        {
            this.InvalidateCachedValues();
            this.OnMeshChanged();
        }
        #endregion  

        #region Serialization

        /// <summary>
        /// Loading rebuilds the wrapper around the saved math mesh through the protected
        /// constructor, which attaches the list change handlers.
        /// </summary>
        public class Activator : Geometry<MathGeometry.D2.PolylineMesh, Vector2>.Activator
        {
            public override object CreateObject(IDeserializationData data)
            {
                // The property name must match the name under which the math geometry was saved; a
                // missing or different value fails the cast or yields null.
                return new PolylineMesh((MathGeometry.D2.PolylineMesh)data.GetPropertyValue("MathGeometry"));
            }
        }
        #endregion
    }
}
