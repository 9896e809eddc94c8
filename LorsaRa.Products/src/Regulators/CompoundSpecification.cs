/*
 * Keeps an owner product's content in step with the component list of its CompoundData. When set
 * to its owner, it removes content items no longer listed and adds listed components that have no
 * container, each with quantity one. Each added component's specification gets this
 * specification's contexts and reports back through its set-completed event, so finishing a
 * component's specification sets the owner again unless setting is suppressed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LorsaRa.Common;
using LorsaRa.Common.Collections;
using LorsaRa.Common.Contexts;
using LorsaRa.Common.XML;
using LorsaRa.Common.Specifications;
using LorsaRa.Products.Specifications;

namespace LorsaRa.Products.Regulators
{
	public abstract class CompoundSpecification : SpecificationBase, ICompoundSpecification
	{
		#region public new CompoundData Data { get; set; }

		/// <summary>
		/// Gets or sets compound data.
		/// </summary>
		public new CompoundData Data
		{
			get => base.Data as CompoundData;
			set => base.Data = value;
		}

		#endregion



		#region protected overrides

		/// <summary>
		/// Gets value indicating that is owner is technically specified component.
		/// </summary>
		public override bool GeneratesOwnerContent => true;

		/// <summary>
		/// Gets collection of factories of component appearances.
		/// </summary>
		protected override IEnumerable<IProductAppearanceFactory> AppearanceFactories
		{
			get {
				yield break;
			}
		}



		/// <summary>
		/// Passes the new contexts to each component that has a contextual specification, so
		/// components run under the same contexts as the compound.
		/// </summary>
		protected override void SetContexts(IContext<string>[] contexts)
		{
			base.SetContexts(contexts);

			foreach (var c in this.Data.Components)
			{
				if (c.Specification is ContextualSpecification cs)
					cs.Contexts = contexts;
			}
		}



		/// <summary>
		/// Initializes owner of this specification. 
		/// </summary>
		protected override bool SetToOwner(bool updateAppearances)
		{
			base.SetToOwner(updateAppearances);

			// Walks backwards because removing an item from Owner.Content shifts the later
			// indices, and a forward loop would skip the item after each removal.
			for (var i = Owner.Content.Count - 1; i >= 0; i--)
			{
				var item = Owner.Content[i].Item;
				if (ShouldRemoveComponent(item))
					RemoveComponentFromContent(item);
			}
			
			var components = Data?.Components;
			if (components != null)
			{
				foreach (var component in components)
				{
					// Only components with no Container are added; the rest are left where they
					// are.
					if (component.Container == null)
						AddComponentToContent(component);
				}
			}

			return true;
		}

		/// <summary>
		/// True when the product is not in the component list, and also when Data or Components is
		/// null, so every content item is removed in that case.
		/// </summary>
		protected virtual bool ShouldRemoveComponent(Product p)
			=> Data?.Components?.Contains(p) != true;

		protected virtual void AddComponentToContent(Product component)
		{
			Owner.Content.Add(new ItemQuantity<Product, double>(component, 1));

			var cs = component.Specification;
			if (component.Specification != null)
			{
				if (cs is ContextualSpecification ctx) ctx.Contexts = Contexts;

				component.Specification.SpecificationSetCompleted +=
					OnContentSpecificationSetCompleted;
			}
		}
		protected virtual void RemoveComponentFromContent(Product component)
		{
			Owner.Content.Remove(i => i.Item == component);

			if (component.Specification != null)
				component.Specification.SpecificationSetCompleted -=
					OnContentSpecificationSetCompleted;
		}

		private void OnContentSpecificationSetCompleted(
			object sender, SpecificationSetEventArgs e)
		{
			// Runs the base Set on the owner again so its content reflects the component's new
			// specification; this is skipped while setting is suppressed.
			if (!IsSpecificationSetSuppressed)
				base.Set(Owner, true);
		}

		#endregion
	}
}
