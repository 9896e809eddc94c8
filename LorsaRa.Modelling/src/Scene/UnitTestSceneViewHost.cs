/*
 * Provides an in-memory render window host for scene viewers in tests. It has a fixed size, 96
 * DPI, a white background, and it always reports itself as ready. Viewers are attached with
 * AddSceneViewer, which also points each viewer's RenderWindowHost back to this host. The public
 * On methods raise the matching rendering and mouse-enter events on request, so a caller can drive
 * a render cycle step by step.
 */
using System;
using System.Collections.Generic;
using LorsaRa.Common;
using LorsaRa.Common.Colors;
using LorsaRa.Common.Events;
using LorsaRa.Math.LinearAlgebra;
using LorsaRa.Modelling.Scene.Viewers;
using System.ComponentModel;

namespace LorsaRa.Modelling.Scene
{
  public class UnitTestSceneViewHost : NotifyPropertyChangeSimple, IRenderWindowHost, INotifyPropertyChanged
  {
    private Size2 _size;
    private IColor _backgroundColor;
    private double _dpi;
    List<ISceneViewer> _sceneViewers;

    public UnitTestSceneViewHost(Size2 size)
    {
      _sceneViewers = new List<ISceneViewer>();
      _size = size;
      _dpi = 96;
      _backgroundColor = Colors.White;
      RenderingEnabled = true;
      CanBeAsync = true;
    }

    #region Events

    public event EventHandler BeforeRendering;

    public event EventHandler AfterRendering;

    public event EventHandler RenderWindowMouseEnter;

    public event EventHandler Rendering;

    public event EventHandler RenderingDone;

    #endregion // Events

    #region Properties

    #region IRenderWindowHost

    public double AspectRatio
    {
      get
      {
        // The ratio is width divided by height as stored in the current size, so it changes
        // whenever Size is set.
        return _size.Width / _size.Height;
      }
    }

    public IColor BackgroundColor
    {
      get
      {
        return _backgroundColor;
      }
      set
      {
        _backgroundColor = value;
      }
    }

    public double DPI
    {
      get
      {
        return _dpi;
      }
      set
      {
        _dpi = value;
      }
    }

    public bool HasSize { get { return _size.HasArea; } }

    public bool IsReady { get { return true; } }

    public bool NeedsRedraw { get; set; }

    public bool RenderingEnabled { get; set; }

    public bool CanBeAsync { get; set; }

    public Size2 Size
    {
      get
      {
        return _size;
      }
      set
      {
        // SetValue receives the property name, whether the new size differs from the current one,
        // the new value and the backing field.
        SetValue("Size", _size != value, value, ref _size);
      }
    }

    #endregion // IRenderWindowHost

    #endregion // Properties

    #region Methods

    #region IRenderWindowHost

    public void AddSceneViewer(ISceneViewer sceneViewer)
    {
      ValidationHelper.ValidateNonNullArgument(sceneViewer, "renderEngine");
      // Adding the same viewer again does nothing, so its RenderWindowHost is not assigned a
      // second time.
      if (_sceneViewers.Contains(sceneViewer))
      {
        return;
      }
      sceneViewer.RenderWindowHost = this;
      _sceneViewers.Add(sceneViewer);
    }

    public void RemoveSceneViewer(ISceneViewer sceneViewer)
    {
      ValidationHelper.ValidateNonNullArgument(sceneViewer, "renderEngine");
      if (!_sceneViewers.Contains(sceneViewer))
      {
        return;
      }
      // The viewer's back-reference is cleared before the viewer leaves the list, so a removed
      // viewer no longer points at this host.
      sceneViewer.RenderWindowHost = null;
      _sceneViewers.Remove(sceneViewer);
    }

    public void OnBeforeRendering()
    {
      // Each of these raisers checks for subscribers first, so calling it with none attached does
      // nothing.
      if (BeforeRendering != null)
      {
        BeforeRendering(this, EventArgs.Empty);
      }
    }

    public void OnAfterRendering()
    {
      if (AfterRendering != null)
      {
        AfterRendering(this, EventArgs.Empty);
      }
    }

    public void OnMouseEnter()
    {
      if (RenderWindowMouseEnter != null)
      {
        RenderWindowMouseEnter(this, EventArgs.Empty);
      }
    }

    public void OnRendering()
    {
      if (Rendering != null)
      {
        Rendering(this, EventArgs.Empty);
      }
    }

    public void OnRenderingDone()
    {
      if (RenderingDone != null)
      {
        RenderingDone(this, EventArgs.Empty);
      }
    }

    #endregion // IRenderWindowHost

    #endregion // Methods
  }
}
