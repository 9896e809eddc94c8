/*
 * An Image that loads its bitmap from a UriWithCheckSum and draws small gray text placeholders
 * while no bitmap is available. Each change of the property reloads with the checksum taken into
 * account. An absolute URI is read straight from its local path. A relative one goes through
 * FileProvider, which may start an asynchronous download; OnDownloadCompleted then reloads with
 * the checksum ignored. A null value, a download in progress and a decode failure each show their
 * own resource text.
 */
using LorsaRa.Common;
using LorsaRa.Common.Collections;
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;

namespace CalreLor.Core.WPF
{
    public class ImageWithUri : Image
    {
        #region dependency properties

        public static readonly DependencyProperty UriWithCheckSumProperty
            = DependencyProperty.Register("UriWithCheckSum", typeof(UriWithCheckSum),
                typeof(ImageWithUri), new PropertyMetadata(null, OnUriWithCheckSumChanged));

        #endregion dependency properties

        #region properties

        public UriWithCheckSum UriWithCheckSum
        {
            get => (UriWithCheckSum)GetValue(UriWithCheckSumProperty);
            set => SetValue(UriWithCheckSumProperty, value);
        }

        #endregion properties

        #region methods

        /// <summary>
        /// When checkCheckSum is false, NeedsToDownloadFile receives null instead of the stored
        /// checksum. Only the download callback passes false.
        /// </summary>
        private void UpdateContent(Boolean checkCheckSum)
        {
            UriWithCheckSum uriWithCheckSum = UriWithCheckSum;
            if (uriWithCheckSum == null)
            {
                SetContent(ResourceValue<String>.GetValue("ImageNotAvailable"));
                return;
            }
            String origString = uriWithCheckSum.Value.OriginalString;
            String path = String.Empty;
            String checkSumValue = uriWithCheckSum.CheckSum;
            if (!checkCheckSum)
                checkSumValue = null;
            // An absolute URI skips FileProvider entirely, so it is never downloaded.
            if (uriWithCheckSum.Value.IsAbsoluteUri)
            {
                path = uriWithCheckSum.Value.LocalPath;
            }
            else
            {
                // The method returns right after starting the download, so the "DownloadingImage"
                // text stays until the callback reports success.
                if (FileProvider.Instance.NeedsToDownloadFile(uriWithCheckSum.Value.OriginalString, checkSumValue))
                {
                    SetContent(ResourceValue<String>.GetValue("DownloadingImage"));
                    FileProvider.Instance.DownloadFileAsync(origString, OnDownloadCompleted);
                    return;
                }
                path = FileProvider.Instance.GetFullPath(origString);
            }
            // An empty path leaves Source as it was.
            if (!String.IsNullOrEmpty(path))
            {
                try
                {
                    BitmapImage image = new BitmapImage();
                    image.BeginInit();
                    image.UriSource = new Uri(path, UriKind.Absolute);
                    // OnLoad decodes the whole file during EndInit. The file is not held open
                    // afterward, and decode errors surface inside this try block. Freezing makes
                    // the bitmap immutable.
                    image.CacheOption = BitmapCacheOption.OnLoad;
                    image.EndInit();
                    image.Freeze();
                    Source = image;
                }
                catch (Exception ex)
                {
                    // On failure the placeholder text replaces the image and the exception is
                    // logged. Nothing is rethrown.
                    SetContent(ResourceValue<String>.GetValue("DownloadingFilesFailed"));
                    ApplicationLog.Instance.AddException(ex);
                }
            }
        }

        private void SetContent(String text)
        {
            // Falls back to a pixels-per-dip of 1.0 when there is no application instance.
            double ratio = 1.0;
            if (AppInitialization<CalreLorInitialization>.Instance != null)
                ratio = AppInitialization<CalreLorInitialization>.Instance.DpiRatio;
            DrawingVisual dv = new DrawingVisual();
            using (DrawingContext dc = dv.RenderOpen())
            {
                FormattedText formattedText = new FormattedText(text, CultureInfo.CurrentCulture,
                    FlowDirection.LeftToRight, new Typeface("Calibri"), 9.0, Brushes.Gray, ratio);
                Rect bounds = formattedText.BuildGeometry(new Point(0, 0)).Bounds;
                // Pads the text bounds by half their size on every side. For text bounds of 40×10
                // at the origin, the rectangle becomes (-20,-5) with size 80×20, keeping the text
                // centered.
                bounds.X -= bounds.Width * 0.5;
                bounds.Y -= bounds.Height * 0.5;
                bounds.Width *= 2;
                bounds.Height *= 2;
                // The transparent rectangle only widens the drawing's extent. The DrawingImage
                // takes its size from that extent, so this gives the text a margin.
                dc.DrawRectangle(Brushes.Transparent, null, bounds);
                dc.DrawText(formattedText, new Point(0, 0));
            }
            Source = new DrawingImage(dv.Drawing);
        }

        /// <summary>
        /// A failed download leaves the "DownloadingImage" text in place.
        /// </summary>
        private void OnDownloadCompleted(String path, Boolean result)
        {
            if (result)
                UpdateContent(false);
        }

        #region event handlers

        /// <summary>
        /// Every change, including a change to null, reloads with the checksum checked.
        /// </summary>
        private static void OnUriWithCheckSumChanged(DependencyObject d,
            DependencyPropertyChangedEventArgs e)
        {
            ((d as ImageWithUri)).UpdateContent(true);
        }

        #endregion event handlers

        #endregion methods
    }
}
