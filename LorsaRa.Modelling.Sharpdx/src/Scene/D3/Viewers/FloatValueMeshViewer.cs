/*
 * A 3D brush viewer that colours a mesh by a float value stored per vertex in a named channel,
 * using a grayscale or RGB intensity technique from ValueMesh.fx. Its vertex declaration sends
 * positions plus that channel as a texture coordinate. SetupSharpDXEffect chooses the technique
 * and adds a depth variant when the control uses multiple render targets. SetData and UnsetData
 * bind the view and projection matrices, then bind and later clear the depth surface on render
 * target 1 around each draw. CreateEffect passes the value range to the per-view effect.
 */
using System;
using System.Text;
using LorsaRa.Common;
using LorsaRa.Common.Colors;
using LorsaRa.Math;
using LorsaRa.Math.LinearAlgebra;
using LorsaRa.Math.LinearAlgebra.Geometry;
using LorsaRa.Math.LinearAlgebra.Geometry.Channels;
using LorsaRa.Modelling.Scene;
using LorsaRa.Modelling.Scene.Geometry;
using LorsaRa.Modelling.Scene.Textures;
using LorsaRa.Modelling.Scene.Views;
using LorsaRa.Modelling.Scene.Viewers;
using LorsaRa.Modelling.Sharpdx.Resources;
using SharpDX.Direct3D9;
using LorsaRa.Modelling.Sharpdx.Views;
using LorsaRa.Modelling.Scene.Materials;


namespace LorsaRa.Modelling.Sharpdx.Scene.D3.Viewers
{
    public class FloatValueMeshViewer<V> : Sharpdx.Scene.Viewers.BrushViewer<Vector3>
    {
        public enum DisplayType
        {
            GrayScale,
            RGBIntensity
        }

        /// <summary>
        /// Defaults to GrayScale, and any value other than RGBIntensity selects the grayscale
        /// technique.
        /// </summary>
        public DisplayType ValueDisplayType;
        /// <summary>
        /// MinValue defaults to 0 and MaxValue to 1. Both are read when CreateEffect builds an
        /// effect.
        /// </summary>
        public float MinValue;
        public float MaxValue = 1;
        public string ChannelName;

        public System.Func<V, float> Converter;

    


        public FloatValueMeshViewer(string channelName, System.Func<V, float> converter)
        {
            Converter = converter;
            ChannelName = channelName;

            // The technique names built in SetupSharpDXEffect must exist in this effect file.
            EffectFileName = "ValueMesh.fx";



        }

        public override LorsaRa.Modelling.Scene.Viewers.VertexDeclaration VertexDeclaration
        {
            get
            {
                // A new declaration is built on each get. The channel's float values travel in the
                // texture-coordinate slot.
                return new LorsaRa.Modelling.Scene.Viewers.VertexDeclaration(
                    new IVertexElement[] {
                Helper.PositionsElement,
                new VertexElement<float, float>(
                    ChannelName, LorsaRa.Modelling.Scene.Viewers.ElementUsage.TextureCoordinates, ChannelBind.MeshCoordinates, Helper.GetBytes),
               });
            }
        }

        public override int SortOrder
        {
            get
            {
                return 10;
            }
        }

        public override bool Update(LorsaRa.Modelling.Scene.Views.IGeometryView<Math.LinearAlgebra.Vector3> view, LorsaRa.Modelling.Scene.Materials.IMaterial<Math.LinearAlgebra.Vector3> material, LorsaRa.Modelling.Sharpdx.Views.Effect<Math.LinearAlgebra.Vector3> brushView)
        {
            // Always reports success and only marks the effect's parameter block for refresh.
            brushView.NeedsUpdateParametersBlock = true;
            return true;
        }

        public override void SetData(SharpDX.Direct3D9.Effect effect, Sharpdx.Scene.Viewers.SceneViewer<Vector3> sceneViewer)
        {
            base.SetData(effect, sceneViewer);

            // The handles are created for each call and disposed right after the matrices are set.
            EffectHandle viewHandle = new EffectHandle("g_View");
            EffectHandle projHandle = new EffectHandle("g_Projection");

            effect.SetValue(viewHandle, sceneViewer.SharpDXView);
            effect.SetValue(projHandle, sceneViewer.SharpDXProjection);

            viewHandle.Dispose();
            projHandle.Dispose();

            Device device = sceneViewer.SharpDXControl.Device;

            // Slot 1 receives the depth surface only in multiple-render-target mode, which matches
            // the "Depth" technique variant. UnsetData clears the slot afterwards so that later
            // draws do not write into it.
            if (sceneViewer.SharpDXControl.UseMultipleRenderTargets)
            {
                device.SetRenderTarget(1, sceneViewer.SharpDXControl.DepthSurface);
            }
        }

        public override void UnsetData(SharpDX.Direct3D9.Effect effect, Sharpdx.Scene.Viewers.SceneViewer<Vector3> sceneViewer)
        {
            base.UnsetData(effect, sceneViewer);
            Device device = sceneViewer.SharpDXControl.Device;

            if (sceneViewer.SharpDXControl.UseMultipleRenderTargets)
            {
                device.SetRenderTarget(1, null);
            }
        }


        protected override void SetupSharpDXEffect(SharpDXControl sharpDXControl, SharpDX.Direct3D9.Effect effect)
        {
            string tech;

            // For example, RGBIntensity with multiple render targets gives
            // "FloatRGBIntensityDepth", while GrayScale without them gives "FloatGrayScale".
            switch (ValueDisplayType)
            {
                case DisplayType.RGBIntensity:
                    tech = "FloatRGBIntensity";
                    break;
                default:
                    tech = "FloatGrayScale";
                    break;
            }
            if (sharpDXControl.UseMultipleRenderTargets)
            {
                tech = tech + "Depth";
            }
            // The previous technique handle is disposed before it is replaced, so repeated setup
            // does not accumulate live handles.
            if (effect.Technique != null && !effect.Technique.IsDisposed)
            {
                effect.Technique.Dispose();
            }
            effect.Technique = new EffectHandle(tech);
        }

        protected override LorsaRa.Modelling.Sharpdx.Views.Effect<Math.LinearAlgebra.Vector3> CreateEffect(LorsaRa.Modelling.Scene.Views.IGeometryView<Math.LinearAlgebra.Vector3> view)
        {
            return new FloatValueMeshEffect(this, view, MinValue, MaxValue);
        }
    }
}
