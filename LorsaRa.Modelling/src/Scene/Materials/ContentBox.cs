using LorsaRa.Common;
using LorsaRa.Common.PropertyDefinitions;
using LorsaRa.Common.XML;
using LorsaRa.Math.LinearAlgebra;
using System;
using System.Collections.Generic;

namespace LorsaRa.Modelling.Scene.Materials
{

	/// <summary>
	/// A content box of a <see cref="TextNode{V}"/>.
	/// </summary>
	public class ContentBox<V> : IMaterial<V>, IHaveAvailableProperties where V : struct, IVector<V, double>
	{

		/// <summary>
		/// The class that is used for the deserialization of an object.
		/// </summary>
		public class Activator : IObjectActivator
		{

			/// <summary>
			/// Get if this activator can fill properties (fields after the construction).
			/// </summary>
			public bool CanFillProperties => true;

			/// <summary>
			/// Create a new <see cref="object"/> by a <see cref="IDeserializationData"/>.
			/// </summary>
			/// <param name="data">The deseriliaziation data.</param>
			public object CreateObject(IDeserializationData data) {
				// The box starts empty and is completed by FillProperties, because
				// CanFillProperties is true.
				return new ContentBox<V>();
			}

			/// <summary>
			/// Fill all properties (fields after the construction) by a <see cref="IDeserializationData"/>.
			/// </summary>
			/// <param name="data">The deseriliaziation data.</param>
			/// <param name="item">The item to fill.</param>
			public void FillProperties(IDeserializationData data, object item) {
				(item as ContentBox<V>)._anchor = data.GetPropertyValue("Anchor", RelativePositions.TopLeft);
				// Anchor is filled before this cast; the defaults below apply when a value was not
				// stored, and the anchor default differs from the MiddleCenter of the
				// parameterless constructor.
				ContentBox<V> item0 = item as ContentBox<V>;
				(item as ContentBox<V>)._size = data.GetPropertyValue("Size", new Size2());
				item0._horizontalAlignment = data.GetPropertyValue("HorizontalAlignment", Alignment.Near);
				item0._verticalAlignment = data.GetPropertyValue("VerticalAlignment", Alignment.Near);
				item0._background = data.GetPropertyValue("Background", (SurfaceMaterial<V>)null);
				item0._padding = data.GetPropertyValue("Padding", 0d);
			}
		}



		private Size2 _size;
		private RelativePositions _anchor;
		private Alignment _horizontalAlignment;
		private Alignment _verticalAlignment;
		private double _padding;
		private SurfaceMaterial<V> _background;



		#region Constructors

		/// <summary>
		/// Create a new 2D content box.
		/// </summary>
		/// <param name="size">The size of the content box.</param>
		/// <param name="anchor">The relative position of an anchor point of the content box to the link point.</param>
		/// <param name="horizontalAlignment">The horizontal alignment of the text within this content box.</param>
		/// <param name="verticalAlignment">The vertical alignment of the text within this content box.</param>
		/// <param name="padding">The padding of the text to the content box.</param>
		/// <param name="background">The background material below the text.</param>
		public ContentBox(Size2 size, RelativePositions anchor, Alignment horizontalAlignment, Alignment verticalAlignment, double padding, SurfaceMaterial<V> background) {
			// NaN padding is rejected; size, anchor and background are not checked, and a null
			// background is accepted.
			if (double.IsNaN(padding)) throw new ArgumentException("Cannot be NaN.", nameof(padding));
			_size = size;
			_anchor = anchor;
			_horizontalAlignment = horizontalAlignment;
			_verticalAlignment = verticalAlignment;
			_padding = padding;
			_background = background;
		}

		/// <summary>
		/// Create a new 2D content box.
		/// </summary>
		public ContentBox() {
			// Only the anchor is set; size, padding and alignments keep their default values.
			_anchor = RelativePositions.MiddleCenter;
		}

		/// <summary>
		/// Create a new 2D content box.
		/// </summary>
		/// <param name="size">The size of the content box.</param>
		/// <param name="anchor">The relative position of an anchor point of the content box to the link point.</param>
		public ContentBox(Size2 size, RelativePositions anchor) {
			_size = size;
			_anchor = anchor;
		}

		#endregion



		/// <summary>
		/// Get the size of the content box.
		/// </summary>
		public Size2 Size => _size;

		/// <summary>
		/// Get the relative position of an anchor point of the content box to the link point.
		/// </summary>
		public RelativePositions Anchor => _anchor;

		/// <summary>
		/// Get the horizontal alignment of the text within this content box.
		/// </summary>
		public Alignment HorizontalAlignment => _horizontalAlignment;

		/// <summary>
		/// Get the vertical alignment of the text within this content box.
		/// </summary>
		public Alignment VerticalAlignment => _verticalAlignment;

		/// <summary>
		/// Get the padding of the text to the content box.
		/// </summary>
		public double Padding => _padding;

		/// <summary>
		/// Get the background material below the text.
		/// </summary>
		public SurfaceMaterial<V> Background => _background;

		/// <summary>
		/// Get all available properties of this material.
		/// </summary>
		public IEnumerable<IProperty> AvailableProperties {
			// No properties are offered for editing, so this box cannot be changed through the
			// property system.
			get { yield break; }
		}



		#region ISerializable Support

		/// <summary>
		/// Serializes an object into a <see cref="ISerializationData"/>.
		/// </summary>
		/// <param name="data">The serialization data.</param>
		public void Serialize(ISerializationData data) {
			data.AddValueType(Size, "Size");
			data.AddValueType(Anchor, "Anchor");
			data.AddValueType(HorizontalAlignment, "HorizontalAlignment");
			data.AddValueType(VerticalAlignment, "VerticalAlignment");
			data.AddValueType(Padding, "Padding");
			data.Add(Background, "Background");
		}

		#endregion



		/// <summary>
		/// Return this content box, as it is immutable.
		/// </summary>
		public object Clone() {
			// The same instance is shared because no member can change after construction.
			return this;
		}
	}

}
