/*
 * Base for the SharpDX brush viewers. It keeps one compiled Direct3D effect per scene viewer,
 * built lazily from EffectFileName the first time Create runs for that viewer. Every later
 * geometry view shares that effect. For each view, Create builds a per-view Effect<V> through
 * CreateEffect and fills it with Update. SharpDXEffect looks up the shared effect and throws if
 * Create has not yet run for that viewer. Device lost and reset notifications are passed on to the
 * cached effects that belong to the affected device.
 */
using LorsaRa.Math.LinearAlgebra;
using LorsaRa.Modelling.Geometries;
using LorsaRa.Modelling.Materials;
using LorsaRa.Modelling.Scene.Views;
using System;
using System.Collections.Generic;
using SharpDX.Direct3D9;
using System.Linq;
using LorsaRa.Modelling.Sharpdx.Views;

namespace LorsaRa.Modelling.Sharpdx.Scene.Viewers
{
    public abstract class BrushViewer<V> : Modelling.Scene.Viewers.BrushViewer<V, Effect<V>> 
        where V : struct, IVector<V, double>
    {
        private class EffectComparer : IComparer<Effect<V>>
        {
            public static readonly EffectComparer Instance = new EffectComparer();

            /// <summary>
            /// Orders effects by the hash code of their vertex storage, so views sharing one
            /// storage compare as equal and end up next to each other.
            /// </summary>
            public int Compare(Effect<V> x, Effect<V> y)
            {
                return x.GeometryView.VerticesStorage.GetHashCode().CompareTo(y.GeometryView.VerticesStorage.GetHashCode());
            }
        }

        protected BrushViewer()
            : base(EffectComparer.Instance)
        { }

        public abstract int SortOrder { get; }

        protected abstract Effect<V> CreateEffect(Modelling.Scene.Views.IGeometryView<V> view);

        /// <summary>
        /// Name of the HLSL effect description file.
        /// </summary>
        public string EffectFileName { get; set; }

        public override bool IsCompatible(Modelling.Scene.Views.IGeometryView<V> geometryView)
        {
            var mesh = geometryView as Mesh<V>;
            // Only meshes qualify, and only if their vertex layout matches the one this viewer
            // declares.
            return mesh != null && VertexDeclaration.IsCompatible(mesh.VertexDeclaration);
        }

        public override Effect<V> Create(Modelling.Scene.Views.IGeometryView<V> view, Modelling.Scene.Materials.IMaterial<V> material)
        {
            Effect ced;
            // The lock makes concurrent Create calls for the same scene viewer compile only one
            // effect.
            lock (SharpDXEffectCache)
            {
                if (!SharpDXEffectCache.TryGetValue(view.SceneViewer, out ced)) {
                    ced = CreateSharpDXEffect(view.SceneViewer as SceneViewer<V>);
                    SharpDXEffectCache[view.SceneViewer] = ced;
                } 
            }
            var brushView = CreateEffect(view);
           
            // Update's result is ignored here, so the new effect is returned even when the
            // material did not match.
            Update(view, material, brushView);
            return brushView;
            
        }

        public override void DisposeCache(Modelling.Scene.Viewers.ISceneViewer<V> viewer)
        {
            Helper.DisposeEffectFromCache(SharpDXEffectCache, viewer);
        }


        private Dictionary<Modelling.Scene.Viewers.ISceneViewer<V>, Effect> _sharpDXEffectCache = new Dictionary<Modelling.Scene.Viewers.ISceneViewer<V>, Effect>();
        public Dictionary<Modelling.Scene.Viewers.ISceneViewer<V>, Effect> SharpDXEffectCache
        {
            get { return _sharpDXEffectCache; }
        }

        public Effect SharpDXEffect(SceneViewer<V> viewer)
        {
            Effect effect;
            lock (SharpDXEffectCache)
            {
                if (!SharpDXEffectCache.TryGetValue(viewer, out effect))
                {
                    throw new Exception("SharpdDX effect not found");
                }
            }
            return effect;
	    }

        public virtual void SetData(Effect effect, SceneViewer<V> sceneViewer)
        { }

        public virtual void UnsetData(Effect effect, SceneViewer<V> sceneViewer)
        { }

        public void OnDeviceLost(Device device)
        {
            // Effects are matched to the device by native COM pointer, not by wrapper identity,
            // because different wrapper objects can refer to the same device.
            var effects = _sharpDXEffectCache.Select(e => e.Value).Where(e => e.Device.NativePointer == device.NativePointer);
            foreach (var effect in effects)
            {
                effect.OnLostDevice();
            }
        }

        public void OnDeviceReset(Device device)
        {
            var effects = _sharpDXEffectCache.Select(e => e.Value).Where(e => e.Device.NativePointer == device.NativePointer);
            foreach (var effect in effects)
                effect.OnResetDevice();
        }

        protected virtual void SetupSharpDXEffect(SharpDXControl sharpDXControl, Effect effect)
        { }

        private Effect CreateSharpDXEffect(SceneViewer<V> view)
        {
            // The scene viewer's host must be a SharpDXControl, since its device is used to load
            // the effect file.
            var sharpDXControl = view.SceneViewerHost as SharpDXControl;
            var effect = Helper.LoadEffectFromFile(sharpDXControl.Device, EffectFileName);
            SetupSharpDXEffect(sharpDXControl, effect);
            return effect;
        }
    }

}
