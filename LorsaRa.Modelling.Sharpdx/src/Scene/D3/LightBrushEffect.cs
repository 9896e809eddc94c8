/*
 * Adds lighting colors to the color brush effect for three-dimensional geometry.
 * DoUpdateParametersBlock records the world matrix, the inherited brush color and the ambient,
 * diffuse and specular light colors into the parameter block. Transparency comes from the
 * inherited Color alpha; for transparent brushes, UnSetData returns the device's depth-write and
 * blend states to their opaque settings after drawing. This class keeps its own handles for
 * g_World and g_Color, separate from the base class's private ones, because this override of
 * DoUpdateParametersBlock does not call the base.
 */
namespace LorsaRa.Modelling.Sharpdx.Scene.D3
{
    using LorsaRa.Math.LinearAlgebra;
    using LorsaRa.Modelling.Scene.Views;
    using LorsaRa.Modelling.Scene.Viewers;
    using LorsaRa.Modelling.Sharpdx.Scene.Viewers;

    using SharpDX;
    using SharpDX.Direct3D9;

    using Vector3 = LorsaRa.Math.LinearAlgebra.Vector3;

 
    /// <summary>
    /// Üç boyutlu bir geometri görünümün içindeki bileşenlere şekil ve ışık vererek gerçeğe yakın hale getirir.
    /// </summary>
    public class LightBrushEffect : ColorBrushEffect<Vector3>
    {
        #region attributes

        /// <summary>
        /// Public fields, read each time the block is rebuilt; the constructor defaults them to 0.9
        /// gray ambient, 0.5 gray diffuse and white specular.
        /// </summary>
        public Color3 AmbientLight;
        public Color3 DiffuseLight;
        public Color3 SpecularLight;

        EffectHandle _worldHandle;      
        EffectHandle _colorHandle;
        EffectHandle _ambientColorHandle;
        EffectHandle _diffuseColorHandle;
        EffectHandle _specularColorHandle;
          
        #endregion

        #region Constructors And Destructors

        /// <summary>
        /// Işık fırçası tipi İçin Etki kategorisini tanımlar
        /// </summary>
        /// <param name="viewer">yazılım görüntücüsü</param>
        /// <param name="geometryView">Geometri görünüm Nesnesi</param>
        public LightBrushEffect(BrushViewer<Vector3> viewer, IGeometryView<Vector3> geometryView)
            : base(viewer, geometryView)
        {
            _worldHandle = new EffectHandle("g_World");
            _colorHandle = new EffectHandle("g_Color");
            _ambientColorHandle = new EffectHandle("g_LightAmbient");
            _diffuseColorHandle = new EffectHandle("g_LightDiffuse");
            _specularColorHandle = new EffectHandle("g_LightSpecular");
            AmbientLight = new Color3(0.9f, 0.9f, 0.9f);
            DiffuseLight = new Color3(0.5f, 0.5f, 0.5f);
            SpecularLight = new Color3(1, 1, 1);
            
        }

        /// <summary>
        /// Cihaz görüntücüsündeki değerlerin geçici görmezden gelinmesini sağlar
        /// </summary>
        /// <param name="effect">Etkinin üzerinde tutulduğu yer</param>
        /// <param name="viewer">yazılım görüntücüsü</param>
        public override void UnSetData(Effect effect, SceneViewer<Vector3> viewer)
        {
            base.UnSetData(effect, viewer);
            // Only transparent brushes are restored: depth writes back on, blend operation Add and
            // alpha blending off, so draws after this one start from opaque-drawing states.
            if (IsTransparent)
            {
                SharpDX.Direct3D9.Device d = viewer.SharpDXControl.Device;
                d.SetRenderState(RenderState.ZWriteEnable, true);
                d.SetRenderState(RenderState.BlendOperation, BlendOperation.Add);
                d.SetRenderState(RenderState.AlphaBlendEnable, false);
            }
        }

        #endregion

        #region dispose

        public override void Dispose()
        {
            // Base Dispose runs first, releasing the base class's handles, device events and
            // viewer registration; this class's five handles are released after it.
            base.Dispose();

            this._colorHandle.Dispose();
            this._colorHandle = null;
            this._ambientColorHandle.Dispose();
            this._ambientColorHandle = null;
            this._diffuseColorHandle.Dispose();
            this._diffuseColorHandle = null;
            this._specularColorHandle.Dispose();
            this._specularColorHandle = null;
            this._worldHandle.Dispose();
            this._worldHandle = null;
         
        }//Dispose_Method
        #endregion

        /// <summary>
        /// Işık Etkisi İçin, cihaz durumuna göre Etki değişkenlerini ayarlar
        /// </summary>
        /// <param name="effect">Etkinin üzerinde tutulduğu yer</param>
        /// <param name="sceneViewer">yazılım görüntücüsü</param>
        protected override void DoUpdateParametersBlock(Effect effect, SceneViewer<Vector3> sceneViewer)
        {
            Device d = sceneViewer.SharpDXControl.Device;

           effect.SetValue(_worldHandle, GeometryView.Transformation);
           effect.SetValue(_colorHandle, Color);
           effect.SetValue(_ambientColorHandle, AmbientLight);
           effect.SetValue(_diffuseColorHandle, DiffuseLight);
           effect.SetValue(_specularColorHandle, SpecularLight); 
            
        }
    }
}
