/*
 * A shared base for color-mesh viewers over any vector type. It does no per-material work: Update
 * only marks the effect's parameter block as needing a refresh. SetData adds the scene viewer's
 * view and projection matrices to the shader after the base setup runs.
 */
using System;
using SharpDX;
using SharpDX.Direct3D9;

using D3 = LorsaRa.Math.LinearAlgebra.Geometry.D3;
using C = LorsaRa.Modelling.Scene.Viewers;
using E = LorsaRa.Modelling.Sharpdx.Views.Effect<LorsaRa.Math.LinearAlgebra.Vector3>;
using A = LorsaRa.Modelling.Scene.Materials;
using S = LorsaRa.Modelling.Materials;
using B = LorsaRa.Modelling.Materials.Brush;
using G = LorsaRa.Modelling.Scene.Views.ISceneNodeView<LorsaRa.Math.LinearAlgebra.Vector3>;
using M = LorsaRa.Modelling.Sharpdx.Views.Mesh<LorsaRa.Math.LinearAlgebra.Vector3>;
using T = LorsaRa.Modelling.Sharpdx.Views.Texture<LorsaRa.Math.LinearAlgebra.Vector3>;
using SV = LorsaRa.Modelling.Sharpdx.Scene.Viewers.SceneViewer<LorsaRa.Math.LinearAlgebra.Vector3>;
using GS = LorsaRa.Modelling.Scene.GeometrySource<LorsaRa.Math.LinearAlgebra.Vector3>;
using System.Windows.Media.Media3D;
using LorsaRa.Modelling.Svg;
using LorsaRa.Modelling.Sharpdx.Views;
using LorsaRa.Modelling.Scene.Viewers;

namespace LorsaRa.Modelling.Sharpdx.Scene.Viewers
{
	public abstract class ColorMeshViewer<V> : BrushViewer<V>
		where V : struct, LorsaRa.Math.LinearAlgebra.IVector<V, double>
	{

		/// <summary>
		/// The view and material are ignored and true is always returned; the only effect is
		/// flagging the parameter block.
		/// </summary>
		public override bool Update(Modelling.Scene.Views.IGeometryView<V> view, Modelling.Scene.Materials.IMaterial<V> material, Views.Effect<V> brushView)
		{
			brushView.NeedsUpdateParametersBlock = true;
			return true;

		}

		public override void SetData(SharpDX.Direct3D9.Effect effect, SceneViewer<V> sceneViewer)
		{
			base.SetData(effect, sceneViewer);

			// The handles are created for this call and disposed right after the matrices are set.
			var view = new EffectHandle("g_View");
			var projection = new EffectHandle("g_Projection");

			effect.SetValue(view, sceneViewer.SharpDXView);
			effect.SetValue(projection, sceneViewer.SharpDXProjection);

			view.Dispose();
			projection.Dispose();
		}
	}
}
