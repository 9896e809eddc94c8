/*
 * Base for SharpDX Direct3D9 scene viewers; it holds the view and projection matrices and draws
 * each frame brush by brush. Setting either matrix recomputes their cached product. Device lost
 * and reset notifications are forwarded to every brush viewer in the view mode. OnRendering walks
 * the brush viewers in SortOrder and gathers the enabled effects for each one. It draws them in
 * three groups (ordinary, then highlighted, then selected) inside one Begin/End of that brush's
 * Direct3D effect.
 */
using SharpDX;
using SharpDX.Multimedia;
using SharpDX.Windows;
using SharpDX.Direct3D9;
using LorsaRa.Modelling.Scene;
using LorsaRa.Modelling.Scene.Nodes;
using LorsaRa.Modelling.Scene.Viewers;
using LorsaRa.Modelling.Scene.Views;
using System;
using System.Collections.Generic;
using System.Linq;
using LorsaRa.Math.LinearAlgebra;
using Vector2 = LorsaRa.Math.LinearAlgebra.Vector2;
using Vector3 = LorsaRa.Math.LinearAlgebra.Vector3;
using Matrix = LorsaRa.Math.LinearAlgebra.Matrix;
using Helper = LorsaRa.Modelling.Scene.Helper;
using Device = SharpDX.Direct3D9.Device;
using LorsaRa.Modelling.Sharpdx.Views;

namespace LorsaRa.Modelling.Sharpdx.Scene.Viewers
{
    public abstract class SceneViewer<V> : LorsaRa.Modelling.Scene.Viewers.SceneViewer<V>
        where V : struct, LorsaRa.Math.LinearAlgebra.IVector<V, double>
    {
        /// <summary>
        /// These three fields are kept consistent by the two setters; the product is never assigned
        /// on its own.
        /// </summary>
        private SharpDX.Matrix _sharpDXView;
        private SharpDX.Matrix _sharpDXProjection;
        private SharpDX.Matrix _sharpDXViewProjection;

        public SceneViewer(ISceneViewMode<V> sceneViewMode)
            : base(sceneViewMode)
        {
        }

        public SharpDX.Matrix SharpDXView
        {
            get { return _sharpDXView; }
            protected set
            {
                _sharpDXView = value;
                // Multiplied as view then projection, which suits SharpDX's row-vector convention.
                _sharpDXViewProjection = _sharpDXView * _sharpDXProjection;
            }
        }

        public SharpDX.Matrix SharpDXProjection
        {
            get { return _sharpDXProjection; }
            protected set
            {
                _sharpDXProjection = value;
                _sharpDXViewProjection = _sharpDXView * _sharpDXProjection;
            }
        }

        public SharpDX.Matrix SharpDXViewProjection
        {
            get { return _sharpDXViewProjection; }
        }

        public SharpDXControl SharpDXControl
        {
            // Null if the host is not a SharpDXControl; the device handlers and OnRendering
            // dereference it directly.
            get { return SceneViewerHost as SharpDXControl; }
        }

        public override void OnDeviceLost(object sender, EventArgs e)
        {
            base.OnDeviceLost(sender, e);

            // Every brush viewer is cast to BrushViewer<V>, so the view mode may hold only that
            // kind.
            foreach (IBrushViewer<V> brushViewer in SceneViewMode.BrushViewers)
            {
                (brushViewer as BrushViewer<V>).OnDeviceLost(SharpDXControl.Device);
            }
        }

        public override void OnDeviceReset(object sender, EventArgs e)
        {
            base.OnDeviceReset(sender, e);

            foreach (IBrushViewer<V> brushViewer in SceneViewMode.BrushViewers)
            {
                (brushViewer as BrushViewer<V>).OnDeviceReset(SharpDXControl.Device);
            }
        }

        public override void OnRendering(object sender, EventArgs e)
        {
            // Direct3D9 Cull.Clockwise discards triangles whose vertices appear clockwise on
            // screen.
            SharpDXControl.Device.SetRenderState(RenderState.CullMode, Cull.Clockwise); 

            // Sorting once per frame fixes the order in which brushes draw; a brush with a lower
            // SortOrder draws first.
            IBrushViewer<V> [] brushViewers = SceneViewMode.BrushViewers.OrderBy( v => (v as BrushViewer<V>).SortOrder).ToArray(); 

            List<Views.Effect<V>> selectedEffects = new List<Views.Effect<V>>();
            List<Views.Effect<V>> hightlightedEffects = new List<Views.Effect<V>>();
            List<Views.Effect<V>> restEffects = new List<Views.Effect<V>>();
           
            foreach (IBrushViewer<V> brushViewer in brushViewers)
            {
                BrushViewer<V> lorsaRaBrushViewer = brushViewer as BrushViewer<V>;

                // Effects whose node view is disabled are dropped before anything is drawn. A
                // brush left with none is skipped before its effect is begun.
                List<Views.Effect<V>> effects = lorsaRaBrushViewer.Effects(this).Where(ef => ef.GeometryView.SceneNodeView.IsEnabled).ToList();

                if (effects.Count <= 0)
                {
                    continue;
                }

                SharpDX.Direct3D9.Effect effect = lorsaRaBrushViewer.SharpDXEffect(this);

                // The three lists are reused for each brush viewer, so they are emptied here.
                selectedEffects.Clear();
                hightlightedEffects.Clear();
                restEffects.Clear();

                foreach (Views.Effect<V> ef in effects)
                {
                    // Parameters are updated for every effect before the effect is begun, whatever
                    // group it lands in.
                    ef.UpdateParametersBlock(effect, this);
                    ISceneNodeView<V> view = ef.GeometryView.SceneNodeView;
                    // Selection takes precedence: a node that is both selected and highlighted
                    // goes only into the selected group.
                    if (view.IsSelected)
                    {
                        selectedEffects.Add(ef);
                    }
                    else
                        if (view.IsHighlighted)
                        {
                            hightlightedEffects.Add(ef);
                        }
                        else
                        {
                            restEffects.Add(ef);
                        }

                }

                // Begin returns the number of passes. Every geometry below is drawn once per pass,
                // each pass framed by BeginPass and EndPass.
                int pass = effect.Begin();

                // Brush-level data is set once for all of this brush's effects, and UnsetData runs
                // after all three groups.
                lorsaRaBrushViewer.SetData(effect, this);

                // previousEffect carries over between the three groups. Vertex and index buffers
                // are rebound only when the storage differs from the last draw, so consecutive
                // meshes sharing cached storage skip the rebind.
                Views.Effect<V> previousEffect = null;

                //rest
                foreach (Views.Effect<V> ef in restEffects)
                {
                    ef.SetData(effect, this);

                    if (previousEffect == null || previousEffect.GeometryView.VerticesStorage != ef.GeometryView.VerticesStorage)
                    {
                        ef.GeometryView.VerticesStorage.SetBuffers(SharpDXControl.Device);
                    }

                    for (int passIndex = 0; passIndex < pass; passIndex++)
                    {
                        effect.BeginPass(passIndex);
                        ef.GeometryView.VerticesStorage.Draw(SharpDXControl.Device);
                        effect.EndPass();
                    }

                    // Each effect's per-object data is unset before the next one sets its own.
                    ef.UnSetData(effect, this);
                    previousEffect = ef;
                }

                //highlighted
                foreach (Views.Effect<V> ef in hightlightedEffects)
                {
                    // Highlighted geometry is drawn after all ordinary geometry of the same brush.
                    ef.SetData(effect, this);

                    if (previousEffect == null || previousEffect.GeometryView.VerticesStorage != ef.GeometryView.VerticesStorage)
                    {
                        ef.GeometryView.VerticesStorage.SetBuffers(SharpDXControl.Device);
                    }

                    for (int passIndex = 0; passIndex < pass; passIndex++)
                    {
                        effect.BeginPass(passIndex);
                        ef.GeometryView.VerticesStorage.Draw(SharpDXControl.Device);
                        effect.EndPass();
                    }

                    ef.UnSetData(effect, this);
                    previousEffect = ef;
                }

                //selected
                foreach (Views.Effect<V> ef in selectedEffects)
                {
                    // Selected geometry is drawn last within this brush's effect.
                    ef.SetData(effect, this);

                    if (previousEffect == null || previousEffect.GeometryView.VerticesStorage != ef.GeometryView.VerticesStorage)
                    {
                        ef.GeometryView.VerticesStorage.SetBuffers(SharpDXControl.Device);
                    }

                    for (int passIndex = 0; passIndex < pass; passIndex++)
                    {
                        effect.BeginPass(passIndex);
                        ef.GeometryView.VerticesStorage.Draw(SharpDXControl.Device);
                        effect.EndPass();
                    }

                    ef.UnSetData(effect, this);
                    previousEffect = ef;
                }

                lorsaRaBrushViewer.UnsetData(effect, this);

                // End pairs with the Begin above and is reached only for brushes that had at least
                // one enabled effect.
                effect.End();
            }
        }

        protected override void DisposeViewersCache()
        {
            base.DisposeViewersCache();
        }
    }
}
