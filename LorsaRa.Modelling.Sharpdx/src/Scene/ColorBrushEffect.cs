namespace LorsaRa.Modelling.Sharpdx.Scene
{
    using LorsaRa.Math.LinearAlgebra;
    using LorsaRa.Modelling.Scene.Views;
    using LorsaRa.Modelling.Scene.Viewers;
    using LorsaRa.Modelling.Sharpdx.Scene.Viewers;
    using SharpDX;
    using SharpDX.Direct3D9;
    using LorsaRa.Modelling.Sharpdx.Views;

    /// <summary>
    /// Renk fırçasını yatay ve dikey olarak göstemek İçin Etki temelini oluşturur
    /// </summary>
    public abstract class ColorBrushEffect<V> : Effect<V> 
        where V : struct, IVector<V, double>
    {
        /// <summary>
        /// Handles are bound by name to the shader's g_World and g_Color variables; renaming either
        /// side breaks the binding.
        /// </summary>
        EffectHandle _worldHandle;
        EffectHandle _colorHandle;

        /// <summary>
        /// Fırça Görüntücüsü, Geometri görünüm Nesnesi ile bu Etki değişkenlerinin Üzerinde çizim yapılır 
        /// </summary>
        /// <param name="viewer"></param>
        /// <param name="geometryView"></param>
        public ColorBrushEffect(BrushViewer<V> viewer,IGeometryView<V> geometryView)
            : base(viewer, geometryView)
        {
            _worldHandle = new EffectHandle("g_World");
            _colorHandle = new EffectHandle("g_Color");
        }

        /// <summary>
        /// Defaults to all-zero Color4, whose alpha of 0 counts as transparent.
        /// </summary>
        public Color4 Color
        {
            get;
            set;
        }

        /// <summary>
        /// yarı şeffaf olduğunuz bildirir:
        /// eğer 0 a nin alfası 1 den küçük
        /// </summary>
        public override bool IsTransparent
        {
            //Eğer rengin alfa değeri 1 den küçükse şeffaf olarak kabul ederiz 
            get { return Color.Alpha != 1 ; }
        }

        /// <summary>
        /// Etkinin Üzerinde tutulduğu açık kodları boşaltır
        /// </summary>
        public override void Dispose()
        {
            // Base Dispose runs first so the viewer drops this effect before its handles are
            // released.
            base.Dispose();
            _worldHandle.Dispose();
            _worldHandle = null;
            _colorHandle.Dispose();
            _colorHandle = null;
        }

        /// <summary>
        /// yazılım görüntücüsü Üzerindeki Değişkenleri yapılandırarak Parametre bloğuna verir.
        /// </summary>
        /// <param name="effect">Etkinin üzerinde tutulduğu yer</param>
        /// <param name="sceneViewer">Etkinin Üzerine Çizim yapılacak yazılım görüntücüsü</param>
        protected override void DoUpdateParametersBlock(Effect effect, SceneViewer<V> sceneViewer)
        {
            // The world matrix is read when the block is rebuilt, so a later transform change only
            // shows after the flag is set again.
            effect.SetValue(_worldHandle, GeometryView.Transformation);
            effect.SetValue(_colorHandle, Color);
        }
    }
}
