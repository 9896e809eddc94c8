namespace LorsaRa.Modelling.Sharpdx.Scene
{
    using System;
    using System.Linq;
    using LorsaRa.Common;
    using LorsaRa.Math.LinearAlgebra;
    using LorsaRa.Modelling.Scene.Materials;
    using SharpDX.Direct3D9;
    using System.Collections.Generic;

    /// <summary>
    /// Font veri sağlayıcısı
    /// </summary>
    public class FontProvider : IDisposable
    {
        /// <summary>
        /// Cache of created fonts; also the lock object for every member that touches the fonts or
        /// the default font.
        /// </summary>
        private IList<FontData> _fonts;
        private SharpDXControl _sharpDXControl;
        private Font _default;

        /// <summary>
        /// Yeni Font Verisi sınıfı örneğini oluştur
        /// </summary>
        /// <param name="sharpDXControl">SharpDX numerik birim nesnesi</param>
        public FontProvider(SharpDXControl sharpDXControl)
        {
            ValidationHelper.ValidateNonNullArgument(sharpDXControl, "sharpDXControl");

            _sharpDXControl = sharpDXControl;
            // Subscribes whether or not UseDeviceEx is set, unlike Effect.
            _sharpDXControl.DeviceLost += OnDeviceLost;
            _sharpDXControl.DeviceReset += OnDeviceReset;
            _fonts = new List<FontData>();
        }

        /// <summary>
        /// Sistemde tanımlı varsayılan fontu almak için kullanılır.
        /// </summary>
        public Font Default
        {
            get
            {
                lock (_fonts)
                {
                    // With no device yet, null is returned and creation is tried again on the next
                    // call.
                    if (_default == null && this._sharpDXControl.Device != null)
                    {
                        // Fixed Arial at size 16, not scaled by DPI.
                        _default = new Font(_sharpDXControl.Device, new System.Drawing.Font("Arial", 16));
                    }
                }
                // Read outside the lock; Dispose may clear the field concurrently.
                return _default;
            }
        }

        /// <summary>
        /// Sistemdeki DPİ değerini gösterir.
        /// </summary>
        public double DPI
        {
            get { return _sharpDXControl.DPI; }
        }

        /// <summary>
        /// Yeni bir Font'u cache edilmiş yada cache edilmemiş biçimde cihaz üzerinden oluşturup döndürür,
        /// eğer Text malzemesi null ise varsayılan direct3D font sınıfı döndürülür.
        /// </summary>
        /// <typeparam name="V"></typeparam>
        /// <param name="textMaterial"></param>
        /// <returns></returns>
        public Font GetFont<V> (TextMaterial<V> textMaterial, double dpi = 0d)
            where V : struct, IVector<V, double>
        {
            if (textMaterial != null)
            {
                lock (_fonts)
                {
                    // A dpi of 0 means use the control's current DPI, so lookups and creation both
                    // use the resolved value.
                    if (dpi == 0)
                    {
                        dpi = _sharpDXControl.DPI;
                    }

                    // Linear search; Helper.Equals decides the match using the material, the cache
                    // entry and the DPI.
                    FontData f = this._fonts.Where(fo => Helper.Equals(textMaterial, fo, dpi)).FirstOrDefault();
                    if (f != null)
                    {
                        return f.Font;
                    }
                    else
                    {
                        FontProvider.FontData fcache = Helper.CreateFont(textMaterial, this._sharpDXControl.Device, dpi);
                        // If creation returns null nothing is cached and the default font is
                        // returned.
                        if (fcache != null)
                        {
                            this._fonts.Add(fcache);
                            return fcache.Font;
                        }
                    }
                }

            }

            // A null material, or a failed creation, falls back to the default font, which may
            // itself be null.
            return this.Default;
        }



        #region IDisposable Members
        /// <summary>
        /// Açık olan tüm kaynakları serbest bırakır
        /// </summary>
        public void Dispose()
        {
            lock (_fonts)
            {
                // Unsubscribed inside the lock so no lost or reset handler runs against fonts
                // being disposed.
                _sharpDXControl.DeviceLost -= OnDeviceLost;
                _sharpDXControl.DeviceReset -= OnDeviceReset;

                if (_default != null)
                {
                    _default.Dispose();
                }
                _default = null;

                // Cached fonts are owned by the provider and disposed here.
                foreach (var f in _fonts)
                {
                    f.Font.Dispose();
                }
                _fonts.Clear();
            }
        }
        #endregion

        #region device events
        private void OnDeviceLost(object sender, EventArgs e)
        {
            lock (_fonts)
            {
                if (_default != null)
                {
                    // Fonts release device resources on loss and are recreated by OnResetDevice,
                    // so each cached font keeps its entry.
                    _default.OnLostDevice();
                }
                foreach (var f in _fonts)
                {
                    f.Font.OnLostDevice();
                }

            }
        }

        private void OnDeviceReset(object sender, EventArgs e)
        {
            lock (_fonts)
            {
                if (_default != null)
                {
                    // Same fonts in the same order as OnDeviceLost.
                    _default.OnResetDevice();
                }
                foreach (var f in _fonts)
                {
                    f.Font.OnResetDevice();
                }

            }
        }


        #endregion

        /// <summary>
        /// Font verisi
        /// </summary>
        public class FontData
        {
            private string _family;
            private int _size;
            private Font _font;
            private double _dpi;

            /// <summary>
            /// İlgili Direct3D Font sınıfı örneği, Boyut ve Aile tanımlar
            /// </summary>
            /// <param name="font">Direct3D9 font sınıfı örneği</param>
            /// <param name="size">Yazı boyutu</param>
            /// <param name="family">Font ailesi</param>
            public FontData(Font font, int size, string family, double dpi)
            {
                // Only the font is validated; family may be null.
                ValidationHelper.ValidateNonNullArgument(font, "font");

                _font = font;
                _size = size;
                _family = family;
                _dpi = dpi;
            }

            /// <summary>
            /// verilen Direct3D Font Nesnesini gösterir
            /// </summary>
            public Font Font
            {
                get { return _font; }
            }

            /// <summary>
            /// Göster Yazı Boyutu
            /// </summary>
            public int Size => _size;

            /// <summary>
            /// font aile tanımını gösterir
            /// </summary>
            public string Family => _family;

            public double Dpi => _dpi;
        }//FontData
    }
}
