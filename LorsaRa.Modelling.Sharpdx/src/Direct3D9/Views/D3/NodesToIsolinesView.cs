/*
 * Builds isoline polylines lazily for a 3D geometry node view. A subclass supplies a triangle
 * mesh; on the next view update, if no geometry exists yet and iso values are set, that mesh is
 * cut into polylines at each iso value and installed as the geometry. Assigning a different iso
 * value array, or calling InvalidateGeometry, clears the geometry so that the following
 * DoUpdateViews rebuilds it. The value getter is only stored here and exposed to subclasses.
 */
using System.Windows.Media.Media3D;
using LorsaRa.Common;
using LorsaRa.Math.LinearAlgebra;
using LorsaRa.Math.LinearAlgebra.Geometry;
using LorsaRa.Math.LinearAlgebra.Geometry.Channels;
using LorsaRa.Math.LinearAlgebra.Geometry.D3;
using System;
using System.Collections.Generic;
using LorsaRa.Modelling.Scene.Materials;
using LorsaRa.Modelling.Scene.Nodes;
using LorsaRa.Modelling.Scene.Viewers;
using GeometryHelper = LorsaRa.Math.LinearAlgebra.Geometry.D3.Helper;

namespace LorsaRa.Modelling.Sharpdx.Direct3D9.Views.D3;

/// <summary>
/// Provides abstract isoline chart geometry at layer.
/// </summary>
public abstract class NodesToIsolinesView
    : GeometryNodeView<Vector3>
{
    public NodesToIsolinesView(
        ISceneNode<Vector3> sceneNode,
        IMaterial<Vector3> material,
        Func<IList<ISceneNode<Vector3>>, IList<double>> valueGetter,
        double[] isoValues,
        ISceneNodeViewer<Vector3> sceneNodeViewer,
        ISceneViewer<Vector3> sceneViewer)
        : base (sceneNode, null, material, sceneNodeViewer, sceneViewer)
    {
        _valueGetter = valueGetter;
        IsoValues = isoValues;
    }

    /// <summary>
    /// Static and shared by every instance, so any change to these settings affects all isoline
    /// views at once.
    /// </summary>
    private static CurveMeshParameters<Vector3> _curveMeshParameters = 
        new CurveMeshParameters<Vector3>(
            new UniformParametricCurveMesher(1),
            new ChannelSetDeclaration<Vector3>(
                CommonChannelsD3.Position,
                CommonChannelsD3.IsoValues),
                100);

    /// <summary>
    /// Settings telling how to create base curve from isoline.
    /// </summary>
    public static CurveMeshParameters<Vector3> CurveMeshParameters
    {
        get => _curveMeshParameters;
    }

    private double[] _isoValues;

    /// <summary>
    /// Values of isolines to be created.
    /// </summary>
    public double[] IsoValues
    {
        get => _isoValues;
        protected set
        {
            // Compared by reference, so assigning the same array instance keeps the geometry,
            // while a new array with equal contents still invalidates it; editing the current
            // array in place triggers no rebuild.
            if (_isoValues == value)
            {
                return;
            }
            _isoValues = value;
            OnIsoValuesChanged();
        }
    }

    protected override void DoUpdateViews()
    {
        // Geometry is built only while it is null. With IsoValues null nothing is built, and the
        // base update runs without geometry; if CreateTriangleMesh returns null, InitGeometry
        // receives null.
        if (Geometry == null)
        {   // geometry hasn't been initialized yet
            if (IsoValues != null)
            {   // isoValues set
                InitGeometry(CreatePolylines());
            }
        }
        base.DoUpdateViews();
    }

    private Func<IList<ISceneNode<Vector3>>, IList<double>> _valueGetter;

    protected Func<IList<ISceneNode<Vector3>>, IList<double>> ValueGetter
    {
        get => _valueGetter;
    }

    protected void InvalidateGeometry()
    {
        // Only clears the geometry; the rebuild waits for the next DoUpdateViews, which sees the
        // null and calls CreatePolylines.
        Geometry = null;
    }

    protected virtual IGeometry<Vector3> CreatePolylines()
    {
        // A null triangle mesh yields null geometry. Otherwise a polyline mesh is created with the
        // shared parameters and filled from the triangle mesh's channel named "Values" at the
        // current iso values.
        var triangleMesh = CreateTriangleMesh();
        if (triangleMesh == null)
        {
            return null;
        }
        var polylines = GeometryHelper.CreatePolylineMesh(CurveMeshParameters, 0, 0);
        GeometryHelper.FromDoubleChannelIsolines(polylines, triangleMesh, CurveMeshParameters, "Values", _isoValues);
        return (polylines);
    }

    /// <summary>
    /// Subclasses supply the surface whose "Values" channel is contoured; returning null means no
    /// isolines are produced.
    /// </summary>
    protected abstract TriangleMesh CreateTriangleMesh();

    private void OnIsoValuesChanged()
    {
        InvalidateGeometry();
    }

}
