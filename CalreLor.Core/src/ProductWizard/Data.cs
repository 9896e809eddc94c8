/*
 * View model for a dialog that confirms a quantity for a set of products, either when adding them
 * to a project or when changing a component's quantity. The addingNewProducts flag chooses the
 * window title, the icon and the confirm command's caption. The quantity lives in an up/down model
 * that starts at the given value and steps by 1. Confirm closes the dialog with NavigateBack(true)
 * and cancel with NavigateBack(false).
 */
using System;

using LorsaRa.Common;

using LorsaRa.Common.Collections;
using LorsaRa.Common.MVVM;

using LorsaRa.Products;
using LorsaRa.UI.WPF;


namespace CalreLor.Core.ProductWizard
{
	public class Data : WindowViewModelBase<Object>
	{
		public Data(Product[] products, Int32 quantity, Boolean addingNewProducts)
		{
			// Validation runs before any field is assigned.
			ValidationHelper.ValidateNonNullOrEmptyArgument(products, "products");

			_products = products;
			_addingNewProducts = addingNewProducts;

			QuantityViewModel = new UpDownDoubleViewModel(quantity)
			{
				Step = 1.0,
				HandlesEnter = false
			};

			if (addingNewProducts)
			{
				WindowTitle = ResourceValue<String>.GetValue("AddProductsToProject");
				WindowIcon = "Add";
			}
			else
			{
				WindowTitle = ResourceValue<String>.GetValue("SetComponentQuantity");
			}
		}

		public Product[] Products
		{
			get
			{
				return _products;
			}
		}

		public Boolean AllowZeroQuantity
		{
			get
			{
				return _allowZeroQuantity;
			}

			set
			{
				SetValue(nameof(AllowZeroQuantity), _allowZeroQuantity != value, value, ref _allowZeroQuantity, true);
			}
		}

		public UpDownDoubleViewModel QuantityViewModel { get; private set; }

		public override void Clear()
		{
			base.Clear();

			QuantityViewModel.Clear();
			// After Clear the model is null; OnCanAdd checks for that and returns false instead of
			// throwing.
			QuantityViewModel = null;
		}

		protected override void InitCommands()
		{
			LorsaRa.Common.MVVM.Helper.AddCancelCommand(Commands, OnCancel);

			// Both branches register the same "Add" key and handlers; only the caption differs.
			if (_addingNewProducts)
				Commands.Add(OnAdd, OnCanAdd, "Add", ResourceValue<String>.GetValue("Add"));
			else
				Commands.Add(OnAdd, OnCanAdd, "Add", ResourceValue<String>.GetValue("SetComponentQuantityCommandText"));
		}

		private void OnCancel()
		{
			NavigateBack(false);
		}

		/// <summary>
		/// For example, a quantity of 0 disables confirming unless AllowZeroQuantity is true, while
		/// any positive quantity enables it.
		/// </summary>
		private Boolean OnCanAdd()
		{
			return
				QuantityViewModel != null
				&&
				(
					AllowZeroQuantity
					||
					QuantityViewModel.Model > 0
				);
		}

		private void OnAdd()
		{
			NavigateBack(true);
		}

		private Boolean _allowZeroQuantity;
		private Product[] _products;
		private Boolean _addingNewProducts;

	}
}
