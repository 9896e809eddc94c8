/*
 * Holds the settings for drawing a line with one color, a half width and an optional dash pattern,
 * and records them into a Direct3D 9 effect parameter block. The base Effect<V> calls
 * DoUpdateParametersBlock between BeginParameterBlock and EndParameterBlock whenever
 * NeedsUpdateParametersBlock is set. The world matrix, color, half width, dash texture, pattern
 * length and dash ratio written there become one block, which SetData later applies. The dash
 * texture is fetched lazily from the ColorStrokeViewer<V> for the current CurveStyle and cached
 * until the style changes or the effect is disposed.
 */
namespace LorsaRa.Modelling.Sharpdx.Scene
{
    using LorsaRa.Math.LinearAlgebra;
    using LorsaRa.Modelling.Materials;
    using LorsaRa.Modelling.Scene.Materials;
    using LorsaRa.Modelling.Scene.Views;
    using LorsaRa.Modelling.Scene.Viewers;
    using LorsaRa.Modelling.Sharpdx.Scene.Viewers;
    using SharpDX;
    using SharpDX.Direct3D9;
    using LorsaRa.Modelling.Sharpdx.Views;



    /// <summary>
    /// Renkli çizgi çizimi için etki temelini oluşturur
    /// </summary>
    /// <typeparam name="V">Boyutlandırma Türü</typeparam>
    public abstract class ColorStrokeEffect<V> : Effect<V>
        where V : struct, IVector<V, double>
    {
        #region attributes
        
        /// <summary>
        /// Backing field for CurveStyle; null means no dash pattern, which gives a null dash
        /// texture and a pattern length of 1.
        /// </summary>
        CurveDashStyle _curveStyle;

        /// <summary>
        /// Cached dash texture for _curveStyle; null means it has not been fetched yet (see
        /// LinesTexture).
        /// </summary>
        Texture _linesTexture;

        /// <summary>
        /// Each handle is created from a parameter name in the constructor, so those strings must
        /// match the parameter names declared in the effect.
        /// </summary>
        EffectHandle _colorHandle;
        EffectHandle _halfLineWidhtHandle;
        EffectHandle _patternLengthHandle;
        EffectHandle _dashTextureHandle;
        EffectHandle _dashLengthRatioHandle;
        EffectHandle _worldTransformationHandle;

        #endregion

        #region Constructors And Destructors

        /// <summary>
        /// Renk felemleri İçin Etki kategorisini tanımlar
        /// </summary>
        /// <param name="viewer">yazılım görüntücüsü</param>
        /// <param name="geometryView">Geometri görünüm Nesnesi</param>
        public ColorStrokeEffect(BrushViewer<V> viewer,IGeometryView<V> geometryView)
            : base(viewer, geometryView)
        {
            // A half width of 0.5 gives a full stroke width of 1.
            this.StrokeHalfWidth = 0.5f;
            this.DashLengthRatio = 1;

            _worldTransformationHandle = new EffectHandle("g_World");
            _colorHandle = new EffectHandle("g_Color");
            _halfLineWidhtHandle = new EffectHandle("g_HalfLineWidth");
            _patternLengthHandle = new EffectHandle("g_PatternLength");
            _dashTextureHandle = new EffectHandle("g_DashTexture");
            _dashLengthRatioHandle = new EffectHandle("g_DashLengthRatio");
        }

        #endregion
        
        /// <summary>
        /// çizgi rengini gösterir/tanımlar
        /// </summary>
        public Color4 Color
        {
            get;
            set;
        }

        /// <summary>
        /// çizgi yarım-genişliğini gösterir/tanımlar
        /// </summary>
        public float StrokeHalfWidth
        {
            get;
            set;
        }

        /// <summary>
       /// seçili stili verir yada tanımlar
       /// </summary>
       public CurveDashStyle CurveStyle
        {
            get
            {
                return _curveStyle;
            }
            
            set
            {
                // Clearing the cache makes the next LinesTexture read fetch the texture for the
                // new style; the shader sees it only when the parameter block is next rebuilt.
                LinesTexture = null;
                _curveStyle = value;
               
            }
        }

       /// <summary>
       /// Şeffaflık değerini  renge göre belirler/döndürür
       /// </summary>
       public override bool IsTransparent
       {
           get 
           {
               // Only an alpha of exactly 1 counts as opaque: 1 gives false, while 0.5 or 0.999
               // give true.
               if (this.Color.Alpha != 1)
               {
                   return true;
               }
               else
               {
                   return false;
               }
           }
       }
        #region properties

        public double DashLengthRatio
        {
            get;
            set;
        }
        
        #endregion

        /// <summary>
        /// etkinin üzerinde tutulduğu açık kodları boşaltır
        /// </summary>
        public override void Dispose()
        {
            // The base call unsubscribes from device events and removes this effect from its
            // BrushViewer. After that, the cached texture reference is dropped without being
            // disposed here, and each handle is released.
            base.Dispose();
            LinesTexture = null;

            _colorHandle.Dispose();
            _colorHandle = null;
            _halfLineWidhtHandle.Dispose();
            _halfLineWidhtHandle = null;
            _patternLengthHandle.Dispose();
            _patternLengthHandle = null;
            _dashTextureHandle.Dispose();
            _dashTextureHandle = null;
            _dashLengthRatioHandle.Dispose();
            _dashLengthRatioHandle = null;
            _worldTransformationHandle.Dispose();
            _worldTransformationHandle = null;
        }

        #region properties

        /// <summary>
        /// seçili çizgi stilinin dokusunu (seçili yada) getirir / tanımlar  
        /// </summary>
        protected Texture LinesTexture
        {
            get
            {
                // Fetches at most once per style: only when nothing is cached and a style is set.
                // Viewer must be a ColorStrokeViewer<V>, since the as-cast gives null for any
                // other viewer.
                if (_linesTexture == null && CurveStyle != null)
                {
                    _linesTexture = (Viewer as ColorStrokeViewer<V>).GetLineDashTexture(SceneViewer, CurveStyle);
                }
                return _linesTexture;
            }
            private set
            {
                _linesTexture = value;
            }
        }
        #endregion

        /// <summary>
        /// Renk felemleri İçin Etki değişkenlerini cihaz situatına göre ayarlar.
        /// </summary>
        /// <param name="effect">etkinin üzerinde tutulduğu yer</param>
        /// <param name="sceneViewer">yazılım görüntücüsü</param>
        protected override void DoUpdateParametersBlock(Effect effect, SceneViewer<V> sceneViewer)
        {
            
            // Reading LinesTexture may trigger the lazy fetch, so the current style's texture is
            // recorded into the block; with no style, null is recorded.
            effect.SetTexture(_dashTextureHandle, LinesTexture);
            effect.SetValue(_worldTransformationHandle,GeometryView.Transformation);
            effect.SetValue(_colorHandle, Color);
            effect.SetValue(_halfLineWidhtHandle, StrokeHalfWidth);
            // The pattern length is the dash count as a float: a style with 4 dashes sends 4.0f,
            // and no style sends 1.0f.
            effect.SetValue(_patternLengthHandle, (float)SegmentCount);
            effect.SetValue(_dashLengthRatioHandle,(float)DashLengthRatio);
        }

        #region private properties

       /// <summary>
       /// dizideki segment sayısının dönüşü
       /// </summary>
        private int SegmentCount
        {
            get
            {
                // Falls back to 1 when no style is set, so a missing style never yields a zero
                // pattern length.
                if (this.CurveStyle != null)
                    return this.CurveStyle.Dashes.Length;
                return 1;
            }
        }
        
        #endregion
    }
}
