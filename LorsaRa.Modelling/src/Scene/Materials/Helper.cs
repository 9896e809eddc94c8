using LorsaRa.Common.Colors;
using LorsaRa.Math.LinearAlgebra;
using LorsaRa.Math.LinearAlgebra.Geometry;
using LorsaRa.Modelling.Materials;
using LorsaRa.Modelling.Scene.Views;
using System;

namespace LorsaRa.Modelling.Scene.Materials
{

	/// <summary>
	/// Helper for materials.
	/// </summary>
	public static class Helper
	{

		/// <summary>
		/// Get the <see cref="IBrush"/> of the given material or null.
		/// Supported types are:
		///   <list type="bullet">
		///     <item><see cref="SurfaceMaterial{V}"/></item>
		///     <item><see cref="CurveMaterial{V}"/></item>
		///     <item><see cref="PointMaterial{V}"/></item>
		///   </list>
		/// </summary>
		/// <param name="material">The material.</param>
		public static IBrush Brush<V>(this IMaterial<V> material) where V : struct, IVector<V, double> {
			// Only these three material types are recognised; any other type, or null, gives null.
			if (material is SurfaceMaterial<V>) return (material as SurfaceMaterial<V>).Fill;
			else if (material is CurveMaterial<V>) return (material as CurveMaterial<V>).Fill;
			else if (material is PointMaterial<V>) return (material as PointMaterial<V>).Fill;
			return null;
		}

		/// <summary>
		/// Get the <see cref="IColor"/> of the given material or null if the material is not a <see cref="ColorBrush"/>.
		/// Supported types are:
		///   <list type="bullet">
		///     <item><see cref="SurfaceMaterial{V}"/></item>
		///     <item><see cref="CurveMaterial{V}"/></item>
		///     <item><see cref="PointMaterial{V}"/></item>
		///   </list>
		/// </summary>
		/// <param name="material">The material.</param>
		public static IColor Color<V>(this IMaterial<V> material) where V : struct, IVector<V, double> {
			// Gives null both for a non-colour brush and for an unsupported material.
			return (material.Brush() as ColorBrush)?.Color;
		}

		/// <summary>
		/// Get the <see cref="IMeshParameters"/> of the given material or null.
		/// Supported types are:
		///   <list type="bullet">
		///     <item><see cref="SurfaceMaterial{V}"/></item>
		///     <item><see cref="CurveMaterial{V}"/></item>
		///   </list>
		/// </summary>
		/// <param name="material">The material.</param>
		public static IMeshParameters<V> MeshParameters<V>(this IMaterial<V> material) where V : struct, IVector<V, double> {
			if (material is SurfaceMaterial<V>) return (material as SurfaceMaterial<V>).MeshParameters;
			else if (material is CurveMaterial<V>) return (material as CurveMaterial<V>).MeshParameters;
			else if (material is PointMaterial<V>) return null;
			else if (material != null) throw new NotSupportedException("Only surface,  curve and point materials are supported");
			return null;
		}

		/// <summary>
		/// Get the actual material during the drawing of a <see cref="ISceneNodeView{V}" />.
		/// </summary>
		/// <typeparam name="V">The type of vector.</typeparam>
		/// <param name="view">The view.</param>
		/// <param name="material">The material.</param>
		public static IMaterial<V> GetActualMaterial<V>(this ISceneNodeView<V> view, IMaterial<V> material) where V : struct, IVector<V, double> {
			// A missing material falls back to the viewer's default, or stays null when there is
			// no viewer or mode.
			if (material == null) material = view.SceneViewer?.SceneViewMode?.DefaultMaterial;
			IMaterial<V> selectedMaterial = material;
			// Highlighting is applied on top of the selected material, so a selected and
			// highlighted view gets both changes in that order.
			if (view.IsSelected) selectedMaterial = view.SceneViewer.SceneViewMode.SelectingMaterial(view, material);
			if (view.IsHighlighted) selectedMaterial = view.SceneViewer.SceneViewMode.HighlightingMaterial(view, selectedMaterial);
			// If a selecting or highlighting step gives null, the unmodified material is used.
			return selectedMaterial ?? material;
		}

		/// <summary>
		/// Get the actual material during the drawing of a <see cref="ISceneNodeView{V}" />.
		/// </summary>
		/// <typeparam name="V">The type of vector.</typeparam>
		/// <param name="view">The view.</param>
		/// <param name="material">The material.</param>
		public static TextMaterial<V> GetActualMaterial<V>(this ISceneNodeView<V> view, TextMaterial<V> material) where V : struct, IVector<V, double> {
			// Unlike the general overload, this one needs a viewer and mode, and selection wins
			// over highlighting instead of combining with it.
			if (material == null) material = view.SceneViewer.SceneViewMode.DefaultTextMaterial;
			TextMaterial<V> selectedMaterial = material;
			if (view.IsSelected) selectedMaterial = view.SceneViewer.SceneViewMode.SelectingMaterial(view, material);
			else if (view.IsHighlighted) selectedMaterial = view.SceneViewer.SceneViewMode.HighlightingMaterial(view, material);
			return selectedMaterial ?? material;
		}

	}

}
