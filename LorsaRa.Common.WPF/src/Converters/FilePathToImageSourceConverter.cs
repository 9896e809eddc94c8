/*
 * Turns a bound file path string into a BitmapImage read from that file. An empty path or a file
 * that does not exist gives null, so the image shows nothing.
 */
using System;
using System.IO;
using System.Windows.Data;
using System.Windows.Media.Imaging;
using System.Globalization;

namespace LorsaRa.Common.WPF.Converters
{
	/// <summary>
	/// 文件路径到图像源的转换器。
	/// </summary>
	public class FilePathToImageSourceConverter : IValueConverter
	{
		#region IValueConverter 成员

		/// <summary>
		/// 类型转换。
		/// </summary>
		/// <param name="value">等待转换的对象。</param>
		/// <param name="targetType">转换后对像的类型。</param>
		/// <param name="parameter">辅助转换的变量。</param>
		/// <param name="culture">在转换中使用的区域信息。</param>
		/// <returns>转换后的对象。</returns>
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			string path = value as string;
			if (string.IsNullOrEmpty(path))
			{
				return null;
			}
			if (!File.Exists(path))
			{
				return null;
			}
			BitmapImage image = new BitmapImage();
			// The file is opened read-only, and errors while opening or decoding it are not caught
			// here.
			using (FileStream stream = new FileStream(path, FileMode.Open, FileAccess.Read))
			{
				image.BeginInit();
				// With OnLoad, the whole image is decoded during EndInit. Because of that, the
				// stream can be closed when the using block ends, and the file is not kept open.
				image.CacheOption = BitmapCacheOption.OnLoad;
				image.StreamSource = stream;
				image.EndInit();
			}
			return image;
		}

		/// <summary>
		/// 后向类型转换。
		/// </summary>
		/// <param name="value">转换目标对象。</param>
		/// <param name="targetType">原始目标对象的类型。</param>
		/// <param name="parameter">辅助转换的变量。</param>
		/// <param name="culture">在转换中使用的区域信息。</param>
		/// <returns>反转换后的对象。</returns>
		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			throw new NotImplementedException();
		}

		#endregion

		/// <summary>
		/// 类的唯一实例。
		/// </summary>
		public static readonly FilePathToImageSourceConverter Instance = new FilePathToImageSourceConverter();
	}
}
