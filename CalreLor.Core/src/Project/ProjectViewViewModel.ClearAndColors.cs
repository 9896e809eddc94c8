/*
 * Tears down a 2D project view and supplies its helpers for drag points, background-contrast
 * recoloring, weak events, zooming, factory switching and cancelling. Clear detaches handlers from
 * the trackballs, translator, scene editor, animation manager and factory observers before nulling
 * those fields, so the instance is not meant to be used again afterwards. The color helpers
 * compare HSL lightness only: the Add...WithSimilarColor methods collect nodes that would blend
 * into a color, and the matching Change... methods recolor them. Zoom commands center the
 * trackball on the scene bounding box and take one enlarged step, while EnableFactory and OnCancel
 * switch between factories, selection and pan mode.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using LorsaRa.Modelling.Scene;
using LorsaRa.Modelling.Scene.D2;
using LorsaRa.Modelling.Scene.Materials;
using LorsaRa.Modelling.Scene.Nodes;
using LorsaRa.Modelling.Scene.Animations;
using LorsaRa.Common;
using LorsaRa.Common.Collections;
using LorsaRa.Common.Events;
using LorsaRa.Common.MVVM;
using LorsaRa.Math;
using LorsaRa.Math.LinearAlgebra;
using LorsaRa.Math.LinearAlgebra.Geometry;
using LorsaRa.Math.LinearAlgebra.Geometry.D2;
using LorsaRa.Modelling.Scene.Factories;
using LorsaRa.Common.Colors;
using LorsaRa.Modelling.Materials;

namespace CalreLor.Core.Project
{
	public abstract partial class ProjectViewViewModel : SimpleViewModelBase<Project>, IWeakEventListener
	{
		#region Overrides
		/// <summary>
		/// Each handler is removed before its field is nulled, so detached objects stop calling
		/// back into this view model; afterwards the zoom, cancel and factory methods here find
		/// null fields.
		/// </summary>
		public override void Clear()
		{
			base.Clear();

			// cancel the cancellation source for animations when leaving the view
			if (_cameraMoveCancellationTokenSource != null)
			{
				// Cancelling stops pending camera animations, and nulling the source keeps a later
				// Clear from cancelling it twice.
				_cameraMoveCancellationTokenSource.Cancel();
				_cameraMoveCancellationTokenSource = null;
			}

			// The chain tolerates a missing Model or no current enclosure item, in which case
			// there is no selection handler to remove.
			if (Model?.EnclosureItems?.Current != null)
			{
				Model.EnclosureItems.Current.SelectedItems.CollectionChanged -= OnSelectedItemsCollectionChanged;
			}

			_panTrackball.PropertyChanged                 -= OnPanTrackballPropertyChanged;
			_panTrackball.TransformChanged                -= OnTrackballTransformChanged;
			_panTrackball = null;
			_translator.PropertyChanged                   -= OnTranslatorPropertyChanged;
			_translator = null;
			_trackball.PropertyChanged                    -= OnTrackballPropertyChanged;
			_trackball.TransformChanged                   -= OnTrackballTransformChanged;
			_trackball = null;
			_selector.SceneNodeIndexGetter                 = null;
			_selector.SceneNodePredicate                   = null;
			_selector                                     = null;
			_snapper.SceneNodeIndexGetter                  = null;
			_snapper                                      = null;
			_lastMovedNodesStack.Clear();
			_lastMovedNodesStack                           = null;
			_curveMaterialViewModel.Clear();
			_textNodeViewModel.Clear();
			_dimensionMaterialViewModel.Clear();
			_textNodeViewModel                            = null;
			_curveMaterialViewModel                       = null;
			_dimensionMaterialViewModel                   = null;
			ActiveFactory                                 = null;
			StopObservingTmpScene();

			_sceneEditor.SceneViewerMouseLeftButtonDown   -= OnSceneViewerMouseLeftButtonDown;
			_sceneEditor.SceneViewerMouseLeftButtonUp     -= OnSceneViewerMouseLeftButtonUp;
			_sceneEditor.SceneViewerMouseMiddleButtonDown -= OnSceneViewerMouseMiddleButtonDown;
			_sceneEditor.SceneViewerMouseMiddleButtonUp   -= OnSceneViewerMouseMiddleButtonUp;
			_sceneEditor.PropertyChanging                 -= OnSceneViewerPropertyChanging;
			_sceneEditor.SceneViewerMouseEnter            -= OnSceneEditorMouseEnter;
			_sceneEditor.SceneViewerMouseLeave            -= OnSceneEditorMouseLeave;
			_sceneEditor.SceneViewerMouseLeftButtonDoubleClick -= OnSceneEditorMouseLeftButtonDoubleClick;
			_sceneEditor.SceneManager.SelectedNodes.CollectionChanged -= OnSelectedNodesChanged;
			_sceneEditor.SceneManager.Scene                 = null;
			_sceneEditor.SceneManager.Root.Children.ClearOneByOne();
			_sceneEditor.Dispose();
			_sceneEditor                                   = null;

			// Handlers are removed first, so any AnimationDone raised while stopping no longer
			// reaches OnAnimationDone.
			_animationManager.AnimationDone               -= OnAnimationDone;
			_animationManager.AnimationAdded              -= OnAnimationAdded;
			_animationManager.StopAndClear();
			_animationManager                              = null;

			// Only SceneNodeFactory<Vector2> observers carry these two handlers; other observers
			// are simply dropped with the list.
			foreach (var observer in _observers)
			{
				if (observer is SceneNodeFactory<Vector2> factory)
				{
					factory.PropertyChanged                   -= OnNodeFactoryPropertyChanged;
					factory.EditorData.PointConfirmed         -= OnEditorDataPointChanged;
				}
			}
			_observers.Clear();
			// With Model null, ReceiveWeakEvent returns early for any event that still arrives.
			Model                                         = null;
			_projectViewModel.PropertyChanged             -= OnProjectViewModelPropertyChanged;
			_projectViewModel                             = null;
		}
		public void ClearSelectedNodes()
		{
			_sceneEditor.SceneManager.SelectedNodes.Clear();
		}
		public virtual Vector2 SelectDragPoint(ISceneNode<Vector2> sceneNode)
		{
			return SelectDragPointFromSnapData(sceneNode);
		}
		public static Vector2 SelectDragPointFromSnapData(ISceneNode<Vector2> sceneNode)
		{
			ValidationHelper.ValidateNonNullArgument(sceneNode, "sceneNode");

			// Gathers snap corners from this node and every descendant that has modelling
			// geometry.
			SnapData<Vector2> snapData = new SnapData<Vector2>();
			foreach (var node in sceneNode.ThisAndAllChildren())
			{
				IModellingGeometry<Vector2> geometry = (node as IGeometryNode<Vector2>)?.Geometry as IModellingGeometry<Vector2>;
				if (!TypeHelper.IsNull(geometry))
				{
					ITransformation<Vector2, double> transformation = node.GlobalTransformation;
					// count marks where this geometry's corners begin, so only those get the
					// global transform; with 4 corners present and 3 added, indices 4 to 6 are
					// transformed.
					int count = snapData.Corners.Count;
					geometry.AddSnapData(snapData);
					if (transformation != null)
					{
						for (int i = count; i < snapData.Corners.Count; i++)
							snapData.Corners[i] = transformation.TransformPoint(snapData.Corners[i]);
					}
				}
			}

			// The start value (X1 = MaxValue, X2 = MinValue) lets a real corner win; the loop
			// keeps the corner with the largest X2 and breaks ties by the smallest X1, e.g. (1,5),
			// (0,5), (3,2) gives (1,5), then (0,5), and (3,2) is rejected.
			Vector2 result = new Vector2(double.MaxValue, double.MinValue);
			bool found = false;
			if (snapData.Corners.Count > 0)
			{
				foreach (var dragPoint in snapData.Corners)
				{
					if (dragPoint.X2 > result.X2)
					{
						result = dragPoint;
						found = true;
					}
					else if (dragPoint.X2 == result.X2 && dragPoint.X1 < result.X1)
					{
						result = dragPoint;
						found = true;
					}
				}
			}
			// Without corners the global bounding box position is used, or the origin when there
			// is no box.
			if (!found)
			{
				var bBox = sceneNode.GlobalBoundingBox;
				if (bBox != null)
					return bBox.Position;
				else
					return Vector2.Zero;
			}
			return result;
		}
		/// <summary>
		/// Returns true when the default surface material, the default text material or both were
		/// replaced; background and new color are set by the caller.
		/// </summary>
		public static bool ChangeDefaultMaterialsIfColorsAreSimilar(SceneViewMode<Vector2> sceneViewMode, ColorHSL backgroundColor, IColor newColor)
		{
			ValidationHelper.ValidateNonNullArgument(sceneViewMode, "sceneViewMode");

			var defaultMaterial = sceneViewMode.DefaultMaterial as SurfaceMaterial<Vector2>;
			var fillColor = (defaultMaterial.Fill as ColorBrush)?.Color;
			bool colorChanged = false;
			var wireColor = (defaultMaterial.Wire.Fill as ColorBrush)?.Color;
			// If either the wire or the fill is close in lightness to the background, both get the
			// new color, so wire and fill stay matched.
			if (AreSimilar(backgroundColor, wireColor) || AreSimilar(backgroundColor, fillColor))
			{
				CurveMaterial<Vector2> newCurveMaterial = defaultMaterial.Wire.CloneWithChange(new ColorBrush(newColor));
				sceneViewMode.DefaultMaterial = defaultMaterial.CloneWithChange(newCurveMaterial, new ColorBrush(newColor));
				colorChanged = true;
			}
			// The text material is checked on its own, so it can change even when the surface
			// material does not.
			if (AreSimilar(backgroundColor, sceneViewMode.DefaultTextMaterial.Color))
			{
				sceneViewMode.DefaultTextMaterial = sceneViewMode.DefaultTextMaterial.CloneWithChange(newColor);
				colorChanged = true;
			}
			return colorChanged;
		}
		/// <summary>
		/// Appends to the caller's list without clearing it, so two calls with the same list can
		/// add a node twice; nodes whose material yields no color are skipped.
		/// </summary>
		public static void AddGeometryNodesWithSimilarColor(ISceneNode<Vector2> sceneNode, List<IGeometryNode<Vector2>> geometryNodes, IColor color)
		{
			ValidationHelper.ValidateNonNullArgument(sceneNode, "sceneNode");
			ValidationHelper.ValidateNonNullArgument(geometryNodes, "geometryNodes");
			ValidationHelper.ValidateNonNullArgument(color, "color");

			ColorHSL newColorHSL = new ColorHSL(ColorHelper.ToScRGB(color));
			foreach (var geometryNode in sceneNode.ThisAndAllChildren().OfType<IGeometryNode<Vector2>>())
			{
				IColor wireColor = CalreLor.Core.Helper.GetColor(geometryNode.Material);
				if (wireColor != null && AreSimilar(newColorHSL, wireColor))
					geometryNodes.Add(geometryNode);
			}
		}
		/// <summary>
		/// Only the color changes: each new brush takes the opacity of the brush it replaces, and
		/// materials are cloned rather than edited in place.
		/// </summary>
		public static void ChangeWireColor(List<IGeometryNode<Vector2>> geometryNodes, IColor color)
		{
			ValidationHelper.ValidateNonNullArgument(geometryNodes, "geometryNodes");
			ValidationHelper.ValidateNonNullArgument(color, "color");

			foreach (var geometryNode in geometryNodes)
			{
				if (geometryNode?.Material is CurveMaterial<Vector2> curvematerial)
				{
					ColorBrush colorBrush = new ColorBrush(color, curvematerial.Fill.Opacity, true);
					geometryNode.Material = curvematerial.CloneWithChange(colorBrush);
				}
				else if (geometryNode?.Material is SurfaceMaterial<Vector2> surfaceMaterial)
				{
					// A surface material without a wire keeps its material, as do nodes with other
					// material types and null entries.
					if (surfaceMaterial.Wire != null)
					{
						ColorBrush colorBrush = new ColorBrush(color, surfaceMaterial.Wire.Fill.Opacity, true);
						geometryNode.Material = surfaceMaterial.CloneWithChange(surfaceMaterial.Wire.CloneWithChange(colorBrush));
					}
				}
				else if (geometryNode?.Material is PointMaterial<Vector2> pointMaterial)
				{
					ColorBrush colorBrush = new ColorBrush(color, pointMaterial.Fill.Opacity, true);
					geometryNode.Material = pointMaterial.CloneWithChange(colorBrush);
				}
			}
		}
		/// <summary>
		/// Text nodes with a null color are skipped because AreSimilar returns false for null.
		/// </summary>
		public static void AddTextNodesWithSimilarColor(ISceneNode<Vector2> sceneNode, List<TextNode<Vector2>> textNodes, IColor color)
		{
			ValidationHelper.ValidateNonNullArgument(sceneNode, "sceneNode");
			ValidationHelper.ValidateNonNullArgument(textNodes, "textNodes");
			ValidationHelper.ValidateNonNullArgument(color, "color");

			ColorHSL newColorHSL = new ColorHSL(ColorHelper.ToScRGB(color));
			foreach (var textNode in sceneNode.ThisAndAllChildren().OfType<TextNode<Vector2>>())
			{
				IColor textColor = textNode.Material.Color;
				if (AreSimilar(newColorHSL, textColor))
					textNodes.Add(textNode);
			}
		}
		/// <summary>
		/// Each text node gets a cloned material with only its color changed.
		/// </summary>
		public static void ChangeTextColor(List<TextNode<Vector2>> textNodes, IColor color)
		{
			ValidationHelper.ValidateNonNullArgument(textNodes, "textNodes");
			ValidationHelper.ValidateNonNullArgument(color, "color");

			foreach (var textNode in textNodes)
				textNode.Material = textNode.Material.CloneWithChange(color);
		}
		/// <summary>
		/// Hue and saturation are ignored; with first.L = 0.5, a second color with L = 0.7 differs
		/// by 0.2, which is below 0.200001 and counts as similar, while L = 0.71 does not.
		/// </summary>
		public static bool AreSimilar(ColorHSL first, IColor second)
		{
			if (second == null)
				return false;

			ColorHSL secondColorHSL = new ColorHSL(ColorHelper.ToScRGB(second));

			const double minSimilarity = 0.200001; // not all calculations are exact, therefore we need some epsilon
			return System.Math.Abs(secondColorHSL.L - first.L) < minSimilarity;
		}

		/// <summary>
		/// Returns true on every path, including after Clear when Model is null; a settings change
		/// reapplies settings, and on the enclosure items only a change of Current rebuilds the
		/// scene.
		/// </summary>
		public virtual bool ReceiveWeakEvent(Type managerType, object sender, EventArgs e)
		{
			Project project = Model;
			if (project == null)
				return true;

			if (sender == ApplicationSettings.Instance)
			{
				SetFromSettings();
			}
			else if (sender == project.EnclosureItems)
			{
				string propertyName = LorsaRa.Common.Events.Helper.SinglePropertyName(e);
				if (propertyName == "Current")
				{
					UpdateSceneFromProject();
				}
			}
			return true;
		}
		#endregion //Overrides

		#region Events
		/// <summary>
		/// Does nothing when there is no auto-zoom bounding box.
		/// </summary>
		private void OnAutoZoom()
		{
			IBoundingBox<Vector2> boundingBox = AutoZoomBoundingBox;
			if (boundingBox == null)
				return;

			Zoom(boundingBox);
		}
		/// <summary>
		/// Centers on the scene bounding box when one is available, then takes a single zoom-in
		/// step.
		/// </summary>
		private void OnZoomIn()
		{
			if (_trackball == null)
				return;

			RenderWindow<Vector2> renderWindow = _sceneEditor.CurrentRenderWindow;
			if (!TypeHelper.IsNull(renderWindow))
			{
				IBoundingBox<Vector2> boundingBox = renderWindow.SceneViewer.SceneBoundingBox;
				if (!TypeHelper.IsNull(boundingBox))
					_trackball.Center = boundingBox.Position;
			}

			// Scaling the step by 20 around StepZoom makes one command zoom as far as 20 normal
			// steps, and dividing afterwards restores the step size used by other zooming.
			_trackball.ScaleStepSize *= 20;
			_trackball.StepZoom(true);
			_trackball.ScaleStepSize /= 20;
		}
		/// <summary>
		/// Mirrors OnZoomIn with a single enlarged zoom-out step.
		/// </summary>
		private void OnZoomOut()
		{
			if (_trackball == null)
				return;

			RenderWindow<Vector2> renderWindow = _sceneEditor.CurrentRenderWindow;
			if (!TypeHelper.IsNull(renderWindow))
			{
				IBoundingBox<Vector2> boundingBox = renderWindow.SceneViewer.SceneBoundingBox;
				if (!TypeHelper.IsNull(boundingBox))
					_trackball.Center = boundingBox.Position;
			}

			_trackball.ScaleStepSize *= 20;
			_trackball.StepZoom(false);
			_trackball.ScaleStepSize /= 20;
		}
		/// <summary>
		/// Cancels any running operation and clears the selection first, then enables the first
		/// scene editor factory whose type matches T in its first factory mode; an already enabled
		/// match, or no match, leaves only the cancel and deselect.
		/// </summary>
		protected void EnableFactory<T>()
		{
			ExecuteCommand("Cancel", null);

			_sceneEditor.SceneManager.SelectedNodes.Clear();

			Type sceneNodeFactoryType = typeof(T);
			foreach (var observer in _sceneEditor.Factories)
			{
				if (TypeHelper.IsOfType(observer, sceneNodeFactoryType))
				{
					if (observer.IsEnabled)
						return;

					DisableOtherObservers(observer, true);
					observer.ActiveFactoryMode = observer.FactoryModes.First();
					observer.IsEnabled = true;
					return;
				}
			}
		}
		/// <summary>
		/// Returns the view to plain selection: stops translation, clears the selection, rolls back
		/// any open edit, resets a distance measurement and disables every factory.
		/// </summary>
		protected virtual void OnCancel()
		{
			var project = Model;
			if (project == null)
				return;

			if (_translator.IsEnabled)
				_translator.IsEnabled = false;

			Editor.SceneManager.SelectedNodes.Clear();
			// When ending the open transaction reports true, the edit is undone and its redo entry
			// removed, so a cancelled edit leaves nothing to redo.
			if (project.ActionStack.EndTransaction())
			{
				ProjectViewModel.ExecuteCommand("Undo", null);
				project.ActionStack.RemoveLastRedoAction();
			}

			DistanceMeasurement measurement = Editor.Observers.OfType<DistanceMeasurement>().FirstOrDefault();
			if (measurement != null)
			{
				// Collapsing the measuring line to zero length before disabling hides the previous
				// measurement.
				measurement.MeasuringLine.Geometry.End = measurement.MeasuringLine.Geometry.Start;
				measurement.IsEnabled = false;
			}

			// Dont' save the result of EndTransaction(); it has nothing to do with our undo/redo actions and would 
			// destroy the undoes/redoes stack in the ProjectViewModel due to the Redo action stack.
			using (ActionStack.Suppress())
			{
				// Leaving pan mode turns the selector back on, so the user returns to selecting.
				if (_panTrackball.IsEnabled)
				{
					_panTrackball.IsEnabled     = false;
					_selector.IsEnabled         = true;
				}

				foreach (var observer in _observers)
				{
					if (observer is SceneNodeFactory<Vector2>)
					{
						observer.IsEnabled = false;
						(observer as SceneNodeFactory<Vector2>).RemoveAllManipulationNodes();
					}
				}
			}
			// Set outside the suppressed block, after every factory has been disabled.
			ActiveFactory = null;
		}
		/// <summary>
		/// Removal is offered only while the editor exists and at least one node is selected.
		/// </summary>
		protected virtual bool OnCanRemove()
		{
			return _sceneEditor != null && !_sceneEditor.SceneManager.SelectedNodes.IsNullOrEmpty();
		}
		#endregion //Events

	}
}
