/*
 * A scene node that shows a string with a text material and caches its measured size. Size is
 * measured lazily through the shared static TextMeasurement using the material's font settings,
 * and SizeWithContentBox adds the padding of the material's box. Both sizes stay cached until
 * InvalidateCachedValues resets them. The material may not be null and is registered as a
 * sub-change of the node, including on clones.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using LorsaRa.Common;
using LorsaRa.Common.Collections;
using LorsaRa.Common.PropertyDefinitions;
using LorsaRa.Common.XML;
using LorsaRa.Modelling.Scene.Materials;
using LorsaRa.Math.LinearAlgebra;
using LorsaRa.Math.LinearAlgebra.Geometry;
using PropertyDefinitions = LorsaRa.Common.PropertyDefinitions;

namespace LorsaRa.Modelling.Scene.Nodes
{
	[DebuggerDisplay("TextNode Name: {Name} Value: {Value}")]
	public abstract class TextNode<V> : SceneNode<V>, IIntersectableSource<V>
		where V : struct, IVector<V, Double>
	{
		#region Static Constructors

		static TextNode()
		{
			MaterialProperty =
				PropertyDefinitions.Helper.PropertyOf<TextNode<V>>(nameof(Material), false, false,
				                                                   new ResourceValue<String>("Material"));

			ValueProperty =
				PropertyDefinitions.Helper.PropertyOf<TextNode<V>>(nameof(Value), true, false, new ResourceValue<String>("Value"));


			Metadata.Group[ValueProperty.Metadata] = ResourceValue<String>.GetValue("Group_General");
			Metadata.Group[MaterialProperty.Metadata] = ResourceValue<String>.GetValue("Group_General");
		}

		#endregion

		#region Private fields

		TextMaterial<V> _material;
		String _value;


		Size2 _size;
		Size2 _sizeWithContentBox;

		#endregion

		#region Public static fields

		public static readonly IProperty MaterialProperty;
		public static readonly IProperty ValueProperty;
		/// <summary>
		/// This field is static per closed generic type, so one measurement service is shared by
		/// every TextNode of the same vector type. While it is null, sizes come out as zero.
		/// </summary>
		public static ITextMeasurement TextMeasurement;

		#endregion

		#region Constructors

		protected TextNode(String value, TextMaterial<V> material)
		{
			ValidationHelper.ValidateNonNullArgument(material, nameof(material));

			_value = value;
			_material = material;

			RegisterSubChange(true, material, nameof(Material));

			// NaN marks both sizes as not yet measured.
			_size = _sizeWithContentBox = Size2.NaN;
		}

		#endregion

		#region Public Properties

		public TextMaterial<V> Material
		{
			get => _material;
			set
			{
				ValidationHelper.ValidateNonNullArgument(value, nameof(Material));

				SetValue(nameof(Material), !ReferenceEquals(value, _material), value, ref _material, true);
			}
		}

		public Size2 Size
		{
			get
			{
				// Once measured, including the zero size used when no TextMeasurement is set, the
				// value is reused until InvalidateCachedValues clears it.
				if (_size.IsNaN())
				{
					if (TextMeasurement != null)
						_size = TextMeasurement.Measure(Value, Material.Family, Material.Size, Material.Weight, Material.Style, 0.0,
						                                1.0);
					else
						_size = Size2.Zero;
				}

				return _size;
			}
		}

		public Size2 SizeWithContentBox
		{
			get
			{
				if (_sizeWithContentBox.IsNaN())
				{
					_sizeWithContentBox = Size;
					var box = Material.Box;

					// Padding is added only when a box exists and its padding is positive. A
					// Vector2 built from that single value is added to the text size.
					if (box != null && box.Padding > 0.0)
						_sizeWithContentBox += new Vector2(box.Padding);
				}

				return _sizeWithContentBox;
			}
		}

		#endregion

		#region IReadableNamedSceneNode Implementation

		public override String DefaultName => ResourceValue<String>.GetValue("Text");

		#endregion

		#region Public Properties

		public String Value
		{
			get => _value;
			set => SetValue(nameof(Value), value != _value, value, ref _value);
		}

		#endregion

		#region IIntersectableSource<V> Implementation

		public abstract IIntersectable<V> CreateIntersectable(ITransformation<V, Double> transformation);

		#endregion

		#region IPropertySource Implementation

		public override IEnumerable<IProperty> AvailableProperties
			=> base.AvailableProperties.Concat(MaterialProperty, ValueProperty);

		#endregion

		#region SceneNode<V> overrides

		public override void InvalidateCachedValues()
		{
			base.InvalidateCachedValues();

			_size = Size2.NaN;
			_sizeWithContentBox = Size2.NaN;
		}

		public override void Serialize(ISerializationData data)
		{
			base.Serialize(data);

			data.AddReferenceType(_value, nameof(Value));
			data.AddReferenceType(Material, nameof(Material));
		}

		#endregion

		protected override Object DoClone(Object context)
		{
			var textNode = base.DoClone(context) as TextNode<V>;

			// The material is cloned unless the context is a SceneNodeCloningContext that asks not
			// to clone materials; in that case the clone keeps the same material reference. Either
			// way, the clone registers its own material as a sub-change.
			if (!(context is SceneNodeCloningContext node) || node.CloneMaterial)
				textNode._material = LorsaRa.Common.Helper.CloneOrDefault(Material);

			textNode.RegisterSubChange(true, textNode._material, nameof(Material));

			return textNode;
		}
	}
}
