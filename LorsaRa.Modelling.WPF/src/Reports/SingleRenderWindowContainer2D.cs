/*
 * Adds report lifecycle handling to the 2D render window container. It registers with Report when
 * constructed, creates a render window from the factory with its context when the page connects
 * and the host has none, and disposes the host when the page disconnects. Disposing the host
 * raises Disposed, which SceneViewerContainer uses to unhook its handlers.
 */
using LorsaRa.Common.Collections;
using LorsaRa.Common.Events;
using LorsaRa.Math.LinearAlgebra.Geometry;
using LorsaRa.Modelling.Scene;
using LorsaRa.Modelling.Scene.D3;
using LorsaRa.Modelling.Scene.Nodes;
using LorsaRa.Modelling.WPF.Scene;
using LorsaRa.Math.LinearAlgebra;
using LorsaRa.UI.WPF.Reports;

namespace LorsaRa.Modelling.WPF.Reports
{
  public class SingleRenderWindowContainer2D : LorsaRa.Modelling.WPF.Scene.SingleRenderWindowContainer2D, IReportControl
  {
    #region Fields
    private string _renderWindowContext;
    #endregion

    #region Constructor
    public SingleRenderWindowContainer2D(string renderWindowContext)
    {
      _renderWindowContext = renderWindowContext;
      Report.AddReportControl(this);
    }

    public SingleRenderWindowContainer2D() : this("Report")
    {
    }
    #endregion

    #region Public Methods
    public virtual void OnPageConnected()
    {
      if (SceneViewerHost == null)
        return;

      // Prevents a second render window when the page connects again while one still exists.
      if (SceneViewerHost.CurrentRenderWindow == null)
      {
        RenderWindow<Vector2> renderWindow = 
          RenderWindowFactory<Vector2>.Instance.CreateRenderWindow(SceneViewerHost, _renderWindowContext);
        // The factory may return null, and then no window is added.
        if (renderWindow != null)
          SceneViewerHost.AddRenderWindow(renderWindow);
      }
    }

    public virtual void OnPageDisconnected()
    {
      // The null-conditional call avoids a failure when no host was assigned.
      SceneViewerHost?.Dispose();
    }

    public virtual void OnFlowDocumentReady()
    {
    }

    /// <summary>
    /// Overrides the base handler so that a removed render window triggers no action.
    /// </summary>
    protected override void OnRenderWindowRemoved(object sender, ValueEventArgs<RenderWindow<Vector2>> e)
    {
    }
    #endregion
  }
}
