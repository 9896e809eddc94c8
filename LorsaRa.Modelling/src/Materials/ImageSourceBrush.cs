/*
 * Brush that paints with ImageData, serialized under "ImageSource" after the base values. Its
 * Activator creates an empty instance, fills the base fields, then reads the image, which defaults
 * to null when missing.
 */
using LorsaRa.Common;
using LorsaRa.Common.XML;
using System;

namespace LorsaRa.Modelling.Materials
{
	public class ImageSourceBrush : Brush
	{
		private ImageData _imageSource;

		private ImageSourceBrush() { }

		/// <summary>
		/// Opacity defaults to 1 and the depth test to on; a null image throws before it is stored.
		/// </summary>
		public ImageSourceBrush(ImageData imageSource, double opacity = 1, bool enableDepthTest = true) :
			base(opacity, enableDepthTest)
		{
			ValidationHelper.ValidateNonNullArgument(imageSource, nameof(imageSource));
			_imageSource = imageSource;
		}

		public ImageData ImageSource => _imageSource;

		public override void Serialize(ISerializationData data)
		{
			base.Serialize(data);
			data.Add(_imageSource, "ImageSource", SerializationType.Unknown);
		}

		public class Activator : Brush.Activator
		{
			public override object CreateObject(IDeserializationData data)
			{
				return new ImageSourceBrush();
			}

			public override void FillProperties(IDeserializationData data, object item)
			{
				base.FillProperties(data, item);
				(item as ImageSourceBrush)._imageSource = data.GetPropertyValue<ImageData>("ImageSource", null);
			}
		}
	}
}
