/*
 * Acts as a wireframe graphics sink for the WW.Cad drawing pipeline. The base factory calls its
 * Create methods while entities are drawn, and each call appends the produced geometry to the
 * Polylines list as point arrays. Lines become two-point arrays, paths and shapes are split into
 * their polylines, and dots are dropped. The list only grows, so one instance gathers everything
 * drawn through it until a caller reads Polylines.
 */
using LorsaRa.Common;
using LorsaRa.Math;
using System;
using System.Collections.Generic;
using WW.Cad.Drawing;
using WW.Cad.Model.Entities;
using WW.Drawing;
using WW.Math;
using WW.Math.Geometry;

namespace LorsaRa.Modelling.IO.WWCAD
{
    /// <summary>
    /// Collects the coordinates of given entities as polylines.
    /// </summary>
    class CoordinatesCollector : BaseWireframeGraphicsFactory
    {
        #region Constructor

        public CoordinatesCollector() : base()
        {
            this.Polylines = new List<WW.Math.Point3D[]>();
        }
        #endregion Constructor

        /// <summary>
        /// Collected polylines.
        /// </summary>
        public List<WW.Math.Point3D[]> Polylines { get; }

        #region create Graphics Methods

        /// <summary>
        /// Dots carry no extent, so they add nothing to the collected coordinates.
        /// </summary>
        public override void CreateDot(DxfEntity entity, DrawContext.Wireframe drawContext, ArgbColor color, bool forText, Vector4D position)
        { }

        public override void CreateLine(DxfEntity entity, DrawContext.Wireframe drawContext, ArgbColor color, bool forText, Vector4D start, Vector4D end)
        {
            // Both 4D endpoints are cast down to Point3D, giving one two-point array per line
            // segment.
            Polylines.Add(new WW.Math.Point3D[] { (WW.Math.Point3D)start, (WW.Math.Point3D)end });
        }

        public override void CreatePath(DxfEntity entity, DrawContext.Wireframe drawContext, ArgbColor color, bool forText, IList<Polyline4D> polylines, bool fill, bool correctForBackgroundColor)
        {
            WritePolylines(polylines);
        }

        public override void CreatePathAsOne(DxfEntity entity, DrawContext.Wireframe drawContext, ArgbColor color, bool forText, IList<Polyline4D> polylines, bool fill, bool correctForBackgroundColor)
        {
            WritePolylines(polylines);
        }

        public override void CreateShape(DxfEntity entity, DrawContext.Wireframe drawContext, ArgbColor color, bool forText, IShape4D shape)
        {
            var p = shape.ToPolylines4D(-0.01);
            WritePolylines(p);
        }

        private void WritePolylines(IList<Polyline4D> polylines)
        {
            // A batch of more than 25000 polylines is logged and skipped as a whole, so nothing
            // from that call reaches Polylines; exactly 25000 is still kept.
            if (polylines.Count > 25000)
            {
                ApplicationLog.Instance.AddEntry("Ignoring geometry, to many generated polylines.");
                return;
            }

            foreach (var p in polylines)
            {
                var points = new WW.Math.Point3D[p.Count];
                for (int i = 0; i < p.Count; i++)
                {
                    // Vertices are cast in order, so each input polyline maps to one array of the
                    // same length.
                    points[i] = (WW.Math.Point3D)p[i];
                }
                this.Polylines.Add(points);
            }
        }
        #endregion create Graphics Methods
    }
}
