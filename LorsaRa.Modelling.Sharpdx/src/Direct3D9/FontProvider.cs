using System;
using System.Collections.Generic;
using LorsaRa.Common;
using LorsaRa.Modelling.Materials;
using SharpDX.Direct3D9;

namespace LorsaRa.Modelling.Sharpdx.Direct3D9;

/// <summary>
/// Represents a font data provider for a Sharpdx control.
/// </summary>
public class FontProvider : IDisposable
{
    private double _dpi;
    List<FontData> _fonts;
    private SharpDX.Direct3D9.Font _default;
    private DeviceContainer _deviceContainer;

    /// <summary>
    /// Constructs new instance of <see cref="FontProvider"/>.
    /// </summary>
    /// <param name="deviceContainer">The control to which the new font provider instance will be attached.</param>
    /// <param name="dpi">The dots per inch of the screen</param>
    /// <exception cref="ArgumentNullException">
    /// <paramref name="deviceContainer"/> is <see langword="null"/>.
    /// </exception>
    public FontProvider(DeviceContainer deviceContainer, double dpi)
    {
        // Subscribes to device events so cached fonts follow the device through loss, reset and
        // destruction.
        ValidationHelper.ValidateNonNullArgument(deviceContainer, "deviceContainer");
        _deviceContainer = deviceContainer;
        _dpi = dpi;
        deviceContainer.DeviceLost += OnDeviceLost;
        deviceContainer.DeviceReset += OnDeviceReset;
        deviceContainer.DeviceDestroyed += OnDeviceDestroyed;
        _fonts = new List<FontData>();
    }

    /// <summary>
    /// Gets the default font of the font provider.
    /// </summary>
    public SharpDX.Direct3D9.Font Default
    {
        get
        {
            // Locks on the font list so the lazy default font is not created twice by concurrent
            // callers.
            lock (_fonts)
            {
                // Stays null while there is no device; callers must handle a null default font.
                if ((_default == null) && (_deviceContainer.Device != null))
                {
                    _default = new SharpDX.Direct3D9.Font(
                        _deviceContainer.Device,
                        new FontDescription() { FaceName = "Arial", Height = 16 });
                }
            }
            return _default;
        }
    }

    /// <summary>
    /// Gets the dpi
    /// </summary>
    public double DPI
    {
        get { return _dpi; }
    }

    /// <summary>
    /// Gets a font.
    /// </summary>
    /// <param name="fontFamily">Specifies the font family to select.</param>
    /// <param name="fontSize">The size of the font.</param>
    /// <param name="dpi">The DPI for the font size. If this is 0, the FontProviders DPI will be used to compute the font size.
    /// This is required for font scaling, because with scaling the size is 
    /// different than the real on-screen resolution.</param>
    /// <returns><see cref="SharpDX.Direct3D9.Font"/></returns>
    public SharpDX.Direct3D9.Font GetFont(string fontFamily, double fontSize, FontWeights fontWeight, FontStyles fontStyle, double dpi = 0d, double fontRatio = 1d)
    {
        lock (_fonts)
        {
            // A dpi of 0 means use this provider's dpi, so cached entries are matched against the
            // real value.
            if (dpi == 0d)
            {
                dpi = _dpi;
            }

            foreach (FontData data in _fonts)
            {
                // Linear search; the font list is expected to stay small.
                if (data.Equals(fontFamily, fontSize, fontWeight, fontStyle, dpi, fontRatio))
                {
                    return data.Font;
                }
            }

            // if not found, create new font
            var d = Helper.CreateFont(fontFamily, fontSize, fontWeight, fontStyle, _deviceContainer.Device, dpi, fontRatio);
            if (d != null)
            {
                _fonts.Add(d);
                return d.Font;
            }
            else
            {
                // Creation failed or there is no device, so the default font (possibly null) is
                // returned and nothing is cached.
                return Default;
            }
        }
    }

    /// <summary>
    /// Releases all resources assigned to the font provider.
    /// </summary>
    public void Dispose()
    {
        lock (_fonts)
        {
            // A null container marks an already disposed provider, making a second Dispose do
            // nothing.
            if (_deviceContainer == null)
            {
                return;
            }

            // Unregister device events of the parent
            _deviceContainer.DeviceLost -= OnDeviceLost;
            _deviceContainer.DeviceReset -= OnDeviceReset;
            _deviceContainer.DeviceDestroyed -= OnDeviceDestroyed;

            // Release fonts
            if (_default != null)
            {
                _default.Dispose();
            }
            _default = null;
            foreach (FontData data in _fonts)
            {
                data.Font.Dispose();
            }
            _fonts.Clear();

            _deviceContainer = null;
        }
    }

    /// <summary>
    /// Occurs on loss of a device. Notifies the fonts.
    /// </summary>
    private void OnDeviceLost(object sender, EventArgs e)
    {
        lock (_fonts)
        {
            // Fonts must release device resources on loss and rebuild them on reset, or the device
            // cannot be reset.
            if (_default != null)
            {
                _default.OnLostDevice();
            }

            foreach (FontData data in _fonts)
            {
                data.Font.OnLostDevice();
            }

            return;
        }
    }

    private void OnDeviceDestroyed(object sender, EventArgs e)
    {
        // Once the device is gone the fonts cannot be reused, so they are disposed and the cache
        // emptied for recreation.
        lock (_fonts)
        {
            if (_default != null)
            {
                _default.Dispose();
            }
            _default = null;
            foreach (FontData data in _fonts)
            {
                data.Font.Dispose();
            }
            _fonts.Clear();
        }
    }

    /// <summary>
    /// Occurs on recreation of a device. Notifies the fonts.
    /// </summary>
    private void OnDeviceReset(object sender, EventArgs e)
    {
        lock (_fonts)
        {
            if (_default != null)
            {
                _default.OnResetDevice();
            }

            foreach (FontData data in _fonts)
            {
                data.Font.OnResetDevice();
            }

            return;
        }
    }


    /// <summary>
    /// Represents a contract to describe font properties in a neutral way.
    /// </summary>
    public class FontData
    {
        #region class variables

        private string _family;
        /// <summary>
        /// Whole logical size, so requests that round to the same integer share one font.
        /// </summary>
        private int _size;
        private SharpDX.Direct3D9.Font _font;
        /// <summary>
        /// Stores dpi already multiplied by the font ratio; Equals compares against dpi times ratio
        /// for that reason.
        /// </summary>
        private double _dpi;

        #endregion

        /// <summary>
        /// Construct an instance of <see cref="FontData"/>.
        /// </summary>
        /// <param name="font">The <see cref="SharpDX.Direct3D9.Font"/> that this instannce will access.</param>
        /// <param name="size">Size of the font, in logical units.</param>
        /// <param name="dpi">The dpi for which this font has been created</param>
        /// <exception cref="ArgumentNullException">
        /// <paramref name="font"/> is <see langword="null"/>.
        /// </exception>
        public FontData(SharpDX.Direct3D9.Font font, int size, string family, double dpi)
        {
            ValidationHelper.ValidateNonNullArgument(font, "font");
            _font = font;
            _size = size;
            _family = family;
            _dpi = dpi;
        }

        /// <summary>
        /// Gets the <see cref="SharpDX.Direct3D9.Font"/> that this instance represents.
        /// </summary>
        public SharpDX.Direct3D9.Font Font
        {
            get { return _font; }
        }

        /// <summary>
        /// Gets the size of the font, in logical units.
        /// </summary>
        public int Size
        {
            get { return _size; }
        }

        /// <summary>
        /// Gets the font family name of this font object.
        /// </summary>
        public string Family
        {
            get { return _family; }
        }

        /// <summary>
        /// Gets the DPI for which this font has been created.
        /// </summary>
        public double Dpi
        {
            get { return _dpi; }
        }

        /// <summary>
        /// Evaluates whether current instance of <see cref="FontData"/> has the given family, size, dpi, weight and style.
        /// </summary>
        /// <returns>
        /// <see langword="true"/> if the given values match the <see cref="Family"/>, <see cref="Size"/>, <see cref="Dpi"/>, <see cref="FontWeights"/> and <see cref="FontStyles"/> 
        /// of the current <see cref="FontData"/> instance, otherwise <see langword="false"/>
        /// </returns>
        public bool Equals(string fontFamily, double size, FontWeights weight, FontStyles style, double dpi, double ratio)
        {
            // Rounds the size the same way CreateFont does, e.g. 10.4 and 9.6 both match a cached
            // size of 10.
            if (Convert.ToInt32(size) != this.Size)
            {
                return false;
            }
            // Exact double comparison; dpi and ratio must give exactly the product stored at
            // creation to hit the cache.
            if ((dpi * ratio) != this.Dpi)
            {
                return false;
            }
            if (fontFamily != this.Family)
            {
                return false;
            }
            if (this.Font.Description.Italic != (style == FontStyles.Italic))
            {
                return false;
            }
            if (this.Font.Description.Weight != Helper.Convert(weight))
            {
                return false;
            }
            return true;
        }
    }
}
