/*
 * Rebuilds an ImageData from deserialized PNG bytes and pixel dimensions. All the work happens in
 * CreateObject, since CanFillProperties is false and FillProperties throws. A missing "PngBytes"
 * value yields null.
 */
using System;
using System.IO;
using System.Windows.Media.Imaging;
using LorsaRa.Common;
using LorsaRa.Common.XML;

namespace LorsaRa.UI.WPF.XML
{
    public class PngImageSourceActivator : IObjectActivator
    {
        #region Public Properties

        public bool CanFillProperties
        {
            get { return false; }
        }

        #endregion

        #region Public Methods

        public object CreateObject(IDeserializationData data)
        {
            byte[] bytes = data.GetPropertyValue("PngBytes", (byte[])null);

            if (bytes != null)
            {
                int decodePixelWidth = data.GetPropertyValue("DecodePixelWidth", 0);
                int decodePixelHeight = data.GetPropertyValue("DecodePixelHeight", 0);

                // If either stored dimension is 0, the bytes are decoded to learn the size. A
                // nonzero dimension, if there is one, is passed to the decoder, and WPF scales the
                // other to keep the aspect ratio. Example: DecodePixelWidth 64 with a 128x256 PNG
                // decodes to 64x128, which is stored.
                if (decodePixelWidth == 0 || decodePixelHeight == 0)
                {
                    BitmapImage bitmap = new BitmapImage();
                    bitmap.BeginInit();
                    bitmap.DecodePixelWidth = data.GetPropertyValue("DecodePixelWidth", 0);
                    bitmap.DecodePixelHeight = data.GetPropertyValue("DecodePixelHeight", 0);
                    bitmap.StreamSource = new MemoryStream(bytes);
                    bitmap.EndInit();
                    decodePixelWidth = bitmap.PixelWidth;
                    decodePixelHeight = bitmap.PixelHeight;
                    bitmap.StreamSource.Dispose();
                }

                return new ImageData(decodePixelWidth, decodePixelHeight, bytes);
            }
            else
            {
                return null;
            }
        }

        public void FillProperties(IDeserializationData data, object item)
        {
            throw new NotSupportedException();
        }

        #endregion
    }
}
