/*
 * Backs an auto-deploy dialog that carries the given component items and a quantity spinner. OK
 * closes through NavigateBack(true) and Cancel through NavigateBack(false). OK is enabled only
 * while a quantity view model exists and its value is above zero.
 */
using LorsaRa.Common.MVVM;
using System;

namespace CalreLor.Core.Project
{
	public class AutoDeployViewModel : WindowViewModelBase<ComponentItem[]>
	{
		private ComponentItem[] _componentItems;

		public AutoDeployViewModel(ComponentItem[] componentItems)
		{
			LorsaRa.Common.ValidationHelper.ValidateNonNullOrEmptyArgument(componentItems, "componentItems");
			_componentItems = componentItems;

			// The quantity starts at 1 and steps by whole units.
			QuantityViewModel = new LorsaRa.UI.WPF.UpDownDoubleViewModel(1)
			{
				Step = 1,
				HandlesEnter = false
			};

			base.WindowTitle = LorsaRa.Common.Collections.ResourceValue<String>.GetValue("AutoDeploy");
		}

		public ComponentItem[] ComponentItems
		{
			get
			{
				return _componentItems;
			}
		}

		public LorsaRa.UI.WPF.UpDownDoubleViewModel QuantityViewModel
		{
			get;
			set;
		}

		public override void Clear()
		{
			base.Clear();

            QuantityViewModel.Clear();
			// After this the quantity is null, so OnCanOK reports false.
			this.QuantityViewModel = null;
		}

		protected override void InitCommands()
		{
			LorsaRa.Common.MVVM.Helper.AddCancelCommand(base.Commands, OnCancel);
			LorsaRa.Common.MVVM.Helper.AddOKCommand(base.Commands, OnOK, OnCanOK);
		}

		private void OnCancel()
		{
			base.NavigateBack(false);
		}

		private bool OnCanOK()
		{
			return this.QuantityViewModel != null &&
				this.QuantityViewModel.Model > 0;
        }

		private void OnOK()
		{
			base.NavigateBack(true);
		}
	}
}
