namespace LorsaRa.Modelling.Sharpdx.Views
{
    using System;
    using LorsaRa.Common;
    using LorsaRa.Math.LinearAlgebra;
    using LorsaRa.Modelling.Scene.Materials;
    using LorsaRa.Modelling.Scene.Views;
    using LorsaRa.Modelling.Scene.Viewers;
    using LorsaRa.Modelling.Sharpdx.Scene.Viewers;

    using SharpDX.Direct3D9;



    /// <summary>
    /// brush view'ları için etki tanımlar.
    /// </summary>
    /// <typeparam name="V"> Boyut </typeparam>
    public abstract class Effect<V> : IBrushView<V>, IDisposable where  V : struct, IVector<V, double>
    {
        #region attributes

        /// <summary>
        /// Recorded parameter block holding this effect's values; null until the first update,
        /// replaced on each rebuild.
        /// </summary>
        private EffectHandle _parametersBlock;

      
        /// <summary>
        /// Only a Mesh is accepted; any other geometry view fails the null check in the
        /// constructor.
        /// </summary>
        private Mesh<V> _geometryView;

        /// <summary>
        /// görüntüleyicisi
        /// </summary>
        private IBrushViewer<V> _viewer;

        /// <summary>
        /// Parametre bloğu bir önceki Draw işleme göre güncelleme yapılacak mı?
        /// </summary>
        public bool NeedsUpdateParametersBlock;
        
        #endregion

        #region Constructors and Destructor

        /// <summary>
        /// aktif bir geometri görünüm örneklenmiş bir sınıf örneği oluşturur.
        /// </summary>
        /// <param name="viewer">fırça görüntücüsü</param>
        /// <param name="geometryView">Geometri görünümü</param>
        public Effect(IBrushViewer<V> viewer,IGeometryView<V> geometryView)
        {
            // The cast yields null for a non-Mesh view, so the validation below rejects it with
            // the argument name "geometryView".
            _geometryView = geometryView as Mesh<V>;
            ValidationHelper.ValidateNonNullArgument(_geometryView, "geometryView");
            this._viewer = viewer;
            // Starts dirty so the first UpdateParametersBlock call always records a block before
            // SetData applies it.
            NeedsUpdateParametersBlock = true;

           // SceneViewer reads through the mesh, so the geometry view must be set before this
           // line.
           SharpDXControl sceneViewerHost = SceneViewer.SceneViewerHost as SharpDXControl;
            // With a DeviceEx the handlers are not attached, so the block is only rebuilt when
            // NeedsUpdateParametersBlock is set by other code.
            if (!sceneViewerHost.UseDeviceEx)
            {
                sceneViewerHost.DeviceLost += OnDeviceLost;
                sceneViewerHost.DeviceReset += OnDeviceReset;
            }
        }

        #endregion

        /// <summary>
        /// Geometri sınıfı İçin, Etki özelliklerini güncelleyip parametreblok sınıfına ata
        /// </summary>
        /// <param name="effect">Etkinin  tutulduğu nokta</param>
        /// <param name="sceneViewer">yazılım Görüntüleyicisi</param>
        public void UpdateParametersBlock(Effect effect, SceneViewer<V> sceneViewer)
        {
            // Rebuilds only when flagged; otherwise the block recorded earlier is reused as it is.
            if (NeedsUpdateParametersBlock)
            {
                //önceki parametre blok varsa kaldır
                if (_parametersBlock != null)
                {
                    // The old block is removed from the effect before a new one is recorded, so
                    // blocks do not pile up across rebuilds.
                    effect.DeleteParameterBlock(_parametersBlock);
                    _parametersBlock.Dispose();
                }
                //Yeni parametre blok oluştur
                effect.BeginParameterBlock();

                // Subclass SetValue and SetTexture calls between Begin and End are what the block
                // records.
                DoUpdateParametersBlock(effect, sceneViewer);

                _parametersBlock = effect.EndParameterBlock();

                // Cleared only after EndParameterBlock returns, so an exception in the subclass
                // leaves the flag set for a retry.
                NeedsUpdateParametersBlock = false;
            }
        }

       /// <summary>
       /// Etki özelliklerinin değiştirilebilirliği ile alakalı
       /// </summary>
       /// <param name="effect">Etkinin Üzerinde tutulduğu Yer</param>
       /// <param name="sceneViewer">yazılım görüntücüsü</param>
        protected abstract void DoUpdateParametersBlock(Effect effect, SceneViewer<V> sceneViewer);

        /// <summary>
        /// Etki özelliklerini cihaza bildirir. (direct3d sınıfına bildirim)
        /// </summary>
        /// <param name="effect">etkinin tutulduğu nokta</param>
        /// <param name="viewer">yazılım görüntücüsü</param>
        public virtual void SetData(Effect effect, SceneViewer<V> viewer)
        {
            // Assumes UpdateParametersBlock has run at least once; before that the handle is null.
            effect.ApplyParameterBlock(_parametersBlock);
        }

        /// <summary>
        /// Etki özelliklerini (cihaz) Direct3D9 sınıfından (geçici olarak) yoksayma verilir
        /// </summary>
        /// <param name="effect">Etkinin üzerinde tutulduğu yer</param>
        /// <param name="viewer">yazılım görüntücüsü</param>
        public virtual void UnSetData(Effect effect, SceneViewer<V> viewer)
        {
        }

        #region IBrushView<V> members

        /// <summary>
        /// Geometri görünüm Nesnesini gösterir/alır
        /// </summary>
        public Mesh<V> GeometryView
        {
            get { return _geometryView; }
        }

        /// <summary>
        /// Maddelenin şeffaf olup olmadığını gösterir/alır
        /// </summary>
        public abstract bool IsTransparent { get; }

        public IBrushViewer<V> Viewer
        {
            get { return _viewer; }
        }

        public ISceneViewer<V> SceneViewer
        {
            get { return _geometryView.SceneViewer; }
        }
        #endregion

        #region IDisposable Members

        /// <summary>
        /// Açık olan bütün kaynakları boşaltır
        /// </summary>
        public virtual void Dispose()
        {
            // Unsubscribes with the same UseDeviceEx test as the constructor, so the two stay in
            // step.
            SharpDXControl sceneViewerHost = this.SceneViewer.SceneViewerHost as SharpDXControl;
            if (!sceneViewerHost.UseDeviceEx)
            {
                sceneViewerHost.DeviceLost -= OnDeviceLost;
                sceneViewerHost.DeviceReset -= OnDeviceReset;
            }
            ((Viewer as BrushViewer<V>)).Delete(this);
        }

        #endregion

        #region device events

        /// <summary>
        /// cihaz kaybı olayını yakalar
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnDeviceLost(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Cihaz Sıfırlama Olayını gösterir
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnDeviceReset(object sender, EventArgs e)
        {
            // After a reset the recorded block is rebuilt on the next update instead of being
            // reapplied.
            NeedsUpdateParametersBlock = true;
        }
        #endregion
    }

}
