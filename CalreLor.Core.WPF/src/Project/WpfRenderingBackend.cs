/*
 * Builds the 2D render windows that draw scenes as WPF shapes, and provides the canvas host they
 * draw on. Init must run first: it fills the viewer arrays that CreateRenderWindow2D hands to a
 * view mode, picking the set with or without text viewers. The Host merges redraw requests.
 * Setting NeedsRedraw queues at most one DrawFrame at render priority. DrawFrame raises
 * BeforeRendering, Rendering, AfterRendering and RenderingDone in that order, but only while the
 * host is loaded and rendering is enabled. Scene viewers join through AddSceneViewer, which hooks
 * their handlers to these events and sets this host as theirs.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using System.Windows.Threading;
using LorsaRa.Common;
using LorsaRa.Common.Colors;
using LorsaRa.Math.LinearAlgebra;
using LorsaRa.Modelling.Scene;
using LorsaRa.Modelling.Scene.Viewers;
using LorsaRa.Modelling.WPF;
using LorsaRa.Modelling.WPF.Scene;
using LorsaRa.Modelling.WPF.Scene.Viewers.D2;
using Colors = LorsaRa.Common.Colors.Colors;
using PropertyChangedEventArgs = LorsaRa.Common.Events.PropertyChangedEventArgs;

namespace CalreLor.Core.Project
{
	/// <summary>
	/// Draws the 2D views with WPF shapes on a canvas, where Direct3D is not used: the report pages,
	/// the symbol viewers, and the editors when no Direct3D 9 device is there.
	/// </summary>
	public static class WpfRenderingBackend
	{
		/// <summary>
		/// The four arrays are filled only by Init. Until it runs they are null, and
		/// CreateRenderWindow2D would pass null viewer sets to the view mode.
		/// </summary>
		private static ISceneNodeViewer<Vector2>[] _nodeViewers;
		private static ISceneNodeViewer<Vector2>[] _nodeViewersWithoutTexts;
		private static IGeometryViewer<Vector2>[] _geometryViewers;
		private static IGeometryViewer<Vector2>[] _geometryViewersWithoutTexts;

		public static void Init()
		{
			// Each node array gets its own GeometryNodeViewer instance. The two arrays differ only
			// in TextNodeViewer.
			_nodeViewersWithoutTexts = new ISceneNodeViewer<Vector2>[] { new GeometryNodeViewer() };
			_nodeViewers = new ISceneNodeViewer<Vector2>[] { new GeometryNodeViewer(), new TextNodeViewer() };
			_geometryViewersWithoutTexts = new IGeometryViewer<Vector2>[]
			{
				new TriangleGeometryViewer(), new RectangleGeometryViewer(), new EllipseGeometryViewer(), new PolygonGeometryViewer(),
				new PolylineMeshGeometryViewer(), new PolylineGeometryViewer(), new LineGeometryViewer(), new PointGeometryViewer()
			};
			// The copy takes the same eight geometry viewer instances and adds TextViewer as the
			// ninth, so both arrays share those eight objects.
			var withTexts = new List<IGeometryViewer<Vector2>>(_geometryViewersWithoutTexts);
			withTexts.Add(new TextViewer());
			_geometryViewers = withTexts.ToArray();
		}

		public static RenderWindow<Vector2> CreateRenderWindow2D(ISceneViewerHost<Vector2> sceneViewerHost, bool showTexts)
		{
			// An editor keeps its own view mode, as with Direct3D 9, and is drawn on black.
			var viewMode = (sceneViewerHost as ProjectViewViewModel.SceneEditor)?.SceneViewMode;
			// Only a ProjectViewViewModel.SceneEditor host brings a view mode, and gets black. Any
			// other host, or null, gets white and a fresh view mode.
			var host = new Host { BackgroundColor = viewMode != null ? Colors.Black : Colors.White };
			// The fallback mode has a surface material built from null and 10-point Arial texts
			// placed right-top.
			if (viewMode == null)
				viewMode = new SceneViewMode(Helper.CreateSurfaceMaterial(null), Helper.CreateTextMaterial(10.0, "Arial", RelativePositions.RightTop));
			// For an editor this replaces the viewers of the editor's own view mode, so the last
			// window created decides which set that mode uses.
			viewMode.SetViewers(showTexts ? _nodeViewers : _nodeViewersWithoutTexts, showTexts ? _geometryViewers : _geometryViewersWithoutTexts);

			// Both viewers share one view mode, so they draw with the same viewer set and
			// materials. Each gets its own camera built with 0.5.
			var sceneViewer = new SceneViewer(viewMode) { Padding = new Vector2(Helper.ScenePadding, Helper.ScenePadding) };
			var macroViewer = new SceneViewer(viewMode) { Padding = new Vector2(Helper.ScenePadding, Helper.ScenePadding) };
			sceneViewer.Camera = new LorsaRa.Modelling.Scene.Nodes.D2.CameraNode(0.5);
			macroViewer.Camera = new LorsaRa.Modelling.Scene.Nodes.D2.CameraNode(0.5);
			sceneViewer.UpdateRequestEvent += D3D9RenderingBackend.OnSceneViewerUpdateRequestEvent;
			macroViewer.UpdateRequestEvent += D3D9RenderingBackend.OnSceneViewerUpdateRequestEvent;
			return new RenderWindow<Vector2>(host, sceneViewer, macroViewer);
		}

		/// <summary>
		/// Report pages show their texts, on white.
		/// </summary>
		public static RenderWindow<Vector2> CreateReportRenderWindow2D(ISceneViewerHost<Vector2> sceneViewerHost)
		{
			return CreateRenderWindow2D(sceneViewerHost, true);
		}

		/// <summary>
		/// The canvas that holds the shapes of the views (see LorsaRa.Modelling.WPF.Views.D2.Mesh).
		/// A frame is drawn once per redraw request, at render priority: the viewers update their
		/// views before rendering, and WPF then draws the shapes.
		/// </summary>
		public class Host : Canvas2DViewerHost, IRenderWindowHost
		{
			private readonly List<ISceneViewer> _sceneViewers = new List<ISceneViewer>();
			/// <summary>
			/// _framePending ensures only one DrawFrame is queued at a time. Three NeedsRedraw =
			/// true calls before the render pass queue one frame.
			/// </summary>
			private bool _isReady, _needsRedraw, _framePending;
			private IColor _backgroundColor;
			/// <summary>
			/// Starts at 96. The setter only stores the value and notifies; it does not request a
			/// redraw.
			/// </summary>
			private double _dpi = 96;

			public Host()
			{
				ClipToBounds = true;
				RenderingEnabled = true;
				Loaded += (s, e) => SetIsReady(true);
				Unloaded += (s, e) => SetIsReady(false);
			}

			public bool IsReady => _isReady;

			public bool NeedsRedraw
			{
				get { return _needsRedraw; }
				set
				{
					_needsRedraw = value;
					// Setting false clears the flag but does not cancel a frame already queued.
					if (value && !_framePending)
					{
						_framePending = true;
						Dispatcher.BeginInvoke(DispatcherPriority.Render, new Action(DrawFrame));
					}
				}
			}

			public Size2 Size => new Size2(ActualWidth, ActualHeight);

			public bool HasSize => ActualWidth != 0 && ActualHeight != 0;

			/// <summary>
			/// If either side is zero this falls back to 1 instead of dividing. For example, 800 by
			/// 600 gives about 1.333.
			/// </summary>
			public double AspectRatio => HasSize ? ActualWidth / ActualHeight : 1.0;

			public IColor BackgroundColor
			{
				get { return _backgroundColor; }
				set
				{
					var oldValue = _backgroundColor;
					_backgroundColor = value;
					Background = new SolidColorBrush(value.Convert());
					OnPropertyChanged(nameof(BackgroundColor), value, oldValue);
				}
			}

			public double DPI
			{
				get { return _dpi; }
				set
				{
					var oldValue = _dpi;
					_dpi = value;
					OnPropertyChanged(nameof(DPI), value, oldValue);
				}
			}

			public bool RenderingEnabled { get; set; }

			public bool CanBeAsync { get; set; }

			public void AddSceneViewer(ISceneViewer sceneViewer)
			{
				// A repeated add is ignored, so a viewer's handlers are never attached twice.
				if (_sceneViewers.Contains(sceneViewer))
					return;
				Rendering += sceneViewer.OnRendering;
				BeforeRendering += sceneViewer.OnBeforeRendering;
				sceneViewer.RenderWindowHost = this;
				_sceneViewers.Add(sceneViewer);
			}

			public void RemoveSceneViewer(ISceneViewer sceneViewer)
			{
				// A viewer that was never added is ignored and its handlers stay as they are.
				if (!_sceneViewers.Remove(sceneViewer))
					return;
				Rendering -= sceneViewer.OnRendering;
				BeforeRendering -= sceneViewer.OnBeforeRendering;
				sceneViewer.RenderWindowHost = null;
			}

			protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
			{
				base.OnRenderSizeChanged(sizeInfo);
				OnPropertyChanged(nameof(Size), sizeInfo.NewSize, sizeInfo.PreviousSize);
				// Every size change reports the new and previous size and requests a frame.
				NeedsRedraw = true;
			}

			protected override void OnMouseEnter(System.Windows.Input.MouseEventArgs e)
			{
				base.OnMouseEnter(e);
				RenderWindowMouseEnter?.Invoke(this, EventArgs.Empty);
			}

			private void SetIsReady(bool value)
			{
				// Loaded and Unloaded can fire more than once, so only a real change is handled.
				// Becoming ready requests a frame, because frames requested while unloaded were
				// dropped.
				if (_isReady == value)
					return;
				_isReady = value;
				OnPropertyChanged(nameof(IsReady), value, !value);
				if (value)
					NeedsRedraw = true;
			}

			private void DrawFrame()
			{
				// The flag is cleared first, so a NeedsRedraw set during the handlers below queues
				// a further frame.
				_framePending = false;
				// A dropped frame leaves _needsRedraw as it was. Becoming ready again requests a
				// new frame.
				if (!_isReady || !RenderingEnabled)
					return;
				_needsRedraw = false;
				// Viewers update their views on BeforeRendering, before Rendering draws them.
				BeforeRendering?.Invoke(this, EventArgs.Empty);
				Rendering?.Invoke(this, EventArgs.Empty);
				AfterRendering?.Invoke(this, EventArgs.Empty);
				RenderingDone?.Invoke(this, EventArgs.Empty);
			}

			private void OnPropertyChanged(string propertyName, object newValue, object oldValue)
			{
				// The args carry the new and old values. Handlers of the standard event can cast
				// to them to read both.
				PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName, newValue, oldValue));
			}

			public event EventHandler BeforeRendering, AfterRendering, RenderWindowMouseEnter, Rendering, RenderingDone;

			public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
		}
	}
}
