/*
 * Builds the 3D scene viewer that keeps Direct3D copies of the view and projection matrices in
 * step with the scene's own matrices. Property-change and rendering-offset hooks recompute
 * SharpDXView and SharpDXProjection, which the geometry viewers later upload to their effects. The
 * viewer also sizes the current view from the scene bounds and orders meshes by their transformed
 * depth.
 */
using LorsaRa.Math.LinearAlgebra;
using LorsaRa.Modelling.Scene;
using LorsaRa.Modelling.Sharpdx.Direct3D9.Views;
using SDX = SharpDX;
using System.Collections.Generic;

namespace LorsaRa.Modelling.Sharpdx.Direct3D9.Viewers.D3;

public class SceneViewer : SceneViewer<Vector3>
{

    public SceneViewer(ISceneViewMode<Vector3> sceneViewMode) : base(sceneViewMode)
    {
        // Both Direct3D matrices start as identity and stay so until View or Projection first
        // changes.
        SharpDXView = Sharpdx.Helper.RawMatrixIdentity;
        SharpDXProjection = Sharpdx.Helper.RawMatrixIdentity;
        MeterToPixel = MatrixD3.Scaling(Common.Helper.MeterToWPFPoint);
        PixelToMeter = MatrixD3.Scaling(Common.Helper.WPFPointToMeter);
    }

    public override Size2 GetSizeOfCurrentView()
    {
        var box = SceneBoundingBox;
        // A missing camera, missing bounds or a zero-sized box yields an empty size instead of a
        // division by zero below.
        if (Camera is null || box is null || box.Size.IsZero)
            return Size2.Zero;

        box.Transform(Camera.View);
        // The aspect ratio comes from the view-space box; for example, a 4 by 2 box gives 2, and
        // the resulting metric size is scaled to WPF points.
        var res = Camera.GetViewportSize(box.Size.X1 / box.Size.X2) * Common.Helper.MeterToWPFPoint;
        if (double.IsNaN(res.Width) || double.IsNaN(res.Height))
            res = Size2.Zero;
        return res;
    }

    protected override void DoOnPropertyChanged(string propertyName, object? newValue = null, object? oldValue = null)
    {
        // The base class runs first, so View and Projection already hold their new values when
        // they are converted.
        base.DoOnPropertyChanged(propertyName, newValue, oldValue);

        switch (propertyName)
        {
            case nameof(View):
                UpadteSharpdxView();
                break;
            case nameof(Projection):
                SharpDXProjection = Sharpdx.Helper.ToSharpDXMatrix(Projection);
                break;
        }
    }

    protected override ITransformation<Vector3, double> CreateHomogeneousToViewport()
    {
        return MatrixD3.HomogenousToViewport(RenderWindowHost.Size);
    }

    protected override ITransformation<Vector3, double> CreateDefaultTransformation()
    {
        return MatrixD3.Identity;
    }

    protected override void DoOnRenderingOffsetChanged()
    {
        // The Direct3D view folds in the rendering offset, so it must be rebuilt whenever the
        // offset moves.
        base.DoOnRenderingOffsetChanged();
        UpadteSharpdxView();
    }

    protected override void SortEffects(List<Mesh<Vector3>> meshes)
    {
        meshes.Sort((x, y) =>
        {
            var bx = x.SceneNodeView?.SceneNode?.GlobalBoundingBox;
            var by = y.SceneNodeView?.SceneNode?.GlobalBoundingBox;

            if (bx is null && by is null)
                return 0;
            // A mesh without a bounding box sorts before one that has a box, in either argument
            // order.
            if ((bx is null) ^ (by is null))
                return bx is null ? -1 : 1;

            // Both boxes are non-null here, because the null cases have already returned.
            var xp = bx.Position;
            var yp = by.Position;

            if (WorldToViewport is not null)
            {
                WorldToViewport.TransformPoint(ref xp);
                WorldToViewport.TransformPoint(ref yp);
            }
            // The arguments are reversed, so the order is descending by transformed X3; for
            // example, X3 values 2 and 5 put the 5 mesh first.
            return yp.X3.CompareTo(xp.X3);
        });
    }

    /// <summary>
    /// Called from both the View change and the offset change, so SharpDXView always reflects the
    /// latest View and RenderingOffset together.
    /// </summary>
    private void UpadteSharpdxView()
    {
        var cameraMatrix = View
            .AppendIfNotNull(MatrixD3.Translation(-RenderingOffset));
        SharpDXView = Sharpdx.Helper.ToSharpDXMatrix(cameraMatrix);
    }
}
