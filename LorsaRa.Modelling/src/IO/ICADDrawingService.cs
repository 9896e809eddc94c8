/*
 * Declares a service that imports a CAD drawing file into a scene node under a transformation,
 * reports a node's drawing units, starts and clears DXF file watching, and raises a string-valued
 * change event.
 */
using System;
using LorsaRa.Common.Events;
using LorsaRa.Math.LinearAlgebra;
using LorsaRa.Modelling.Scene.Nodes;
using WW.Cad.Model;

namespace LorsaRa.Modelling.IO;
public interface ICADDrawingService
{
    event EventHandler<ValueEventArgs<string>> CADDrawingChanged;

    void ClearDxfWatchers();
    DrawingUnits GetDrawingUnit(ISceneNode<Vector3> node);
    ISceneNode<Vector3> ImportCADDrawing(string path, ITransformation<Vector3, double> transformation,
        LorsaRa.Modelling.IO.WWCAD.IColorFactory colorFactory = null, DrawingUnits units = default);
    void StartObservingDxfFile(ISceneNode<Vector3> dxfNode);
}
