/*
 * Ties a regulator specification to the product it regulates by placing the regulator's owner into
 * that product's content with quantity one. Changing RegulatedProduct moves the owner from the old
 * product's content to the new one's. Setting the specification to its owner adds the owner again
 * while the regulated product's specification set is suppressed. The link is serialized by
 * reference, restored by the Activator and dropped on clone.
 */
using System;
using System.Collections.Generic;
using LorsaRa.Common;
using LorsaRa.Common.Collections;
using LorsaRa.Common.XML;
using LorsaRa.Products.Properties;
using LorsaRa.Products.Specifications;

namespace LorsaRa.Products.Regulators
{
	public abstract class SpecificationBase : ContextualSpecification, ISpecificationBase
	{
		#region public Product RegulatedProduct { get; set; }

		private Product _regulatedProduct;
		/// <summary>
		/// Gets or sets product where this regulator should be placed.
		/// </summary>
		public Product RegulatedProduct
		{
			get => _regulatedProduct;
			set => SetValue(nameof(RegulatedProduct), value != _regulatedProduct, value, ref _regulatedProduct);
		}

		#endregion



		#region public override void Serialize(ISerializationData data)

		public override void Serialize(ISerializationData data)
		{
			base.Serialize(data);

			data.AddReferenceType(RegulatedProduct, "RegulatedProduct");
		}

		#endregion


		#region protected override void DoOnPropertyChanged(string propertyName, object newValue, object oldValue)

		protected override void DoOnPropertyChanged(string propertyName, object newValue = null, object oldValue = null)
		{
			base.DoOnPropertyChanged(propertyName, newValue, oldValue);

			if (propertyName == nameof(RegulatedProduct))
				OnRegulatedProductChanged(newValue as Product, oldValue as Product);
		}

		protected virtual void OnRegulatedProductChanged(Product newValue, Product oldValue)
		{
			// Removes every content entry for this owner from the previous product.
			if (oldValue != null)
				oldValue.Content.Remove(i => i.Item == Owner);

			// A regulator with no owner yet is attached later, when SetToOwner calls this method
			// again.
			if (newValue != null && Owner != null)
				newValue.Content.Add(new ItemQuantity<Product, double>(Owner, 1));
		}

		#endregion

		#region protected override bool SetToOwner(bool updateAppearances)

		protected override bool SetToOwner(bool updateAppearances)
		{
			var rp = RegulatedProduct;
			if (rp != null && rp.Specification != null)
			{
				// Holds back the regulated product's specification set while its content is
				// changed below; disposing the handle ends the suppression.
				using (rp.Specification.SuppressSpecificationSet(false))
				{
					base.SetToOwner(updateAppearances);

					// Passing the same product as old and new removes the owner and then adds it
					// again, so the owner appears exactly once in that content.
					OnRegulatedProductChanged(RegulatedProduct, RegulatedProduct);

					return true;
                }
			}
			else return base.SetToOwner(updateAppearances);
		}

		#endregion



		protected override object DoClone(object context)
		{
			var t = base.DoClone(context) as SpecificationBase;
			// Clears the link on the copy through the field, so a cloned regulator is not placed
			// into the same regulated product and no change handling runs.
			t._regulatedProduct = null;
			return t;
		}



		#region class Activator : Products.Specifications.ContextualSpecification.Activator

		/// <summary>
		/// Deserialization helper. 
		/// </summary>
		public new abstract class Activator : ContextualSpecification.Activator
		{
			public override void FillProperties(IDeserializationData data, object item)
			{
				base.FillProperties(data, item);

				(item as SpecificationBase).RegulatedProduct =
					data.GetPropertyValue<Product>("RegulatedProduct", null);
			}
		}

		#endregion
	}
}
