/*
 * Hosts a 2D scene viewer for a product symbol. The background colour depends on whether the scene
 * root's product can be dragged in the current ProjectView, and default materials are adjusted
 * when they are too close to that background. This is redone when the scene or ProjectView changes
 * and when a render window is created. Auto zoom either fits the geometry nodes' bounding box or
 * uses the base behaviour, the working plane is disabled and no cursor node is created.
 */
using LorsaRa.Common;
using LorsaRa.Common.Colors;
using LorsaRa.Math;
using LorsaRa.Math.LinearAlgebra;
using LorsaRa.Math.LinearAlgebra.Geometry.D2;
using LorsaRa.Modelling.Scene;
using LorsaRa.Modelling.Scene.D2;
using LorsaRa.Modelling.Scene.Nodes;
using LorsaRa.Products;
using System.Linq;

namespace CalreLor.Core.Project
{
	public class SymbolViewer : SceneViewerHost
	{
		private ProjectView _projectView;
		/// <summary>
		/// Also picks the render mode string in CreateRenderWindow, so a change affects the mode
		/// only of windows created afterwards, while AutoZoom reads it on every call.
		/// </summary>
		private bool _autoZoomOnlyToGeometryNodes = true;
		public SymbolViewer()
			: base(new LorsaRa.Modelling.Scene.D2.SceneManager())
		{
			ContentViewMode = ContentViewMode.AutoZoom;
		}
		public ProjectView ProjectView
		{
			get => _projectView;
			set => SetValue(nameof(ProjectView), _projectView != value, value, ref _projectView);
		}
		public bool AutoZoomOnlyToGeometryNodes
		{
			get => _autoZoomOnlyToGeometryNodes;
			set => SetValue(nameof(AutoZoomOnlyToGeometryNodes), _autoZoomOnlyToGeometryNodes != value, value, ref _autoZoomOnlyToGeometryNodes);
		}

		/// <summary>
		/// Does nothing without a current render window host. When the material check reports a
		/// change, the view is fully recreated so the new materials become visible.
		/// </summary>
		public void UpdateBackgroundColor()
		{
			IRenderWindowHost renderWindowHost = CurrentRenderWindow?.Host;
			if (renderWindowHost != null)
			{
				renderWindowHost.BackgroundColor = GetBackgroundColor();
				ColorScRGB bgScRGBColor = ColorHelper.ToScRGB(renderWindowHost.BackgroundColor);
				var contrastColor = ColorHelper.GetContrastColor(bgScRGBColor).ColorSRGB;
				if (ProjectViewViewModel.ChangeDefaultMaterialsIfColorsAreSimilar(CurrentRenderWindow.SceneViewer.SceneViewMode as SceneViewMode<Vector2>, new ColorHSL(bgScRGBColor), contrastColor))
				{
					CurrentRenderWindow.SceneViewer.ForceCompleteViewRecreation();
				}
			}
		}
		/// <summary>
		/// Repeats the colour and material steps of UpdateBackgroundColor on the new window without
		/// recreating the view; returns null when the factory gives none.
		/// </summary>
		public override RenderWindow<Vector2> CreateRenderWindow()
		{
			string renderModeString = AutoZoomOnlyToGeometryNodes ? "SymbolViewerWithoutTexts" : "SymbolViewer";
			var renderWindow = RenderWindowFactory<Vector2>.Instance.CreateRenderWindow(this, renderModeString);
			if (renderWindow == null) return null;
			renderWindow.Host.BackgroundColor = GetBackgroundColor();

			var bgScRGBColor = ColorHelper.ToScRGB(renderWindow.Host.BackgroundColor);
			var contrastColor = ColorHelper.GetContrastColor(bgScRGBColor).ColorSRGB;
			ProjectViewViewModel.ChangeDefaultMaterialsIfColorsAreSimilar(renderWindow.SceneViewer.SceneViewMode as SceneViewMode<Vector2>, new ColorHSL(bgScRGBColor), contrastColor);
			return renderWindow;
		}
		protected override WorkingPlane<Vector2> CreateDefaultWorkingPlane()
		{
			var wp = base.CreateDefaultWorkingPlane();
			wp.IsEnabled = false;
			return wp;
		}
		protected override ISceneNode<Vector2> CreateDefaultCursorNode()
		{
			return null;
		}
		/// <summary>
		/// In geometry-only mode a null scene skips zooming; otherwise the box is fitted using the
		/// host's aspect ratio.
		/// </summary>
		protected override void AutoZoom(RenderWindow<Vector2> renderWindow)
		{
			if (AutoZoomOnlyToGeometryNodes)
			{
				if (Scene == null) return;

				double aspectRatio = renderWindow.Host.AspectRatio;
				var boundingBox = Helper.GetBoundingBoxOfGeometryNodes(Scene, false, true);
				renderWindow.SceneViewer.Zoom(boundingBox, SizeModes3D.All, aspectRatio);
			}
			else
			{
				base.AutoZoom(renderWindow);
			}
		}
		protected override void DoOnSceneChanged(ISceneNode<Vector2> oldNode, ISceneNode<Vector2> newNode)
		{
			base.DoOnSceneChanged(oldNode, newNode);
			UpdateBackgroundColor();
		}

		protected override void DoOnPropertyChanged(string propertyName, object newValue = null, object oldValue = null)
		{
			base.DoOnPropertyChanged(propertyName, newValue, oldValue);
			switch (propertyName)
			{
				case nameof(ProjectView):
					UpdateBackgroundColor();
					break;
			}
		}
		/// <summary>
		/// Gives light gray unless the root's Tag is a Product that can be dragged in this view.
		/// The Model view then uses the model colour setting, and any other view uses the scheme
		/// colour.
		/// </summary>
		private IColor GetBackgroundColor()
		{
			var rootNode = Scene;
			if (rootNode?.Tag is Product product && ProjectViewViewModel.CanDragSymbol(product, ProjectView))
			{
				if(ProjectView == ProjectView.Model)
					return ApplicationSettings.Instance.GetValue<IColor>(Helper.ModelBackgroundColorProperty);
				return ApplicationSettings.Instance.GetValue<IColor>(Helper.SchemeBackgroundColorProperty);
			}
			return Colors.LightGray;
		}
	}
}
