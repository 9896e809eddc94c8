namespace CalreLor.Core
{
	using LorsaRa.Common;
	using LorsaRa.Common.Collections;
	using LorsaRa.Common.MVVM;
	using LorsaRa.Products;
	using System.Collections.Generic;

	/// <summary>
	/// A view model providing access to all standard norms supported by the portal.
	/// This class cannot be inherited.
	/// </summary>
	/// <seealso cref="SimpleViewModelBase{IList{string}}" />
	public sealed class NormListViewModel : SimpleViewModelBase<IList<string>>
	{
		#region Fields

		private IList<string> _allNorms;
		private string _userDefinnedNorm;
		private bool _userDefinedNormSelected;
		private bool _loaded;

		#endregion Fields

		#region Construction

		/// <summary>
		/// Initializes a new instance of the <see cref="NormListViewModel" /> class.
		/// </summary>
		public NormListViewModel()
		{
			// Without a cabinet the list holds only the five built-in norms.
			this._allNorms = CreateAllNormsList(null);
		}

		#endregion Construction

		#region Properties

		/// <summary>
		/// Gets a list containing all norms.
		/// </summary>
		public IList<string> AllNorms
		{
			get
			{
				return this._allNorms;
			}
			set
			{
				this.SetValue(nameof(this.AllNorms), this._allNorms != value, value, ref this._allNorms);
			}
		}
		/// <summary>
		/// Gets or sets a value indicating whether user defined norm is selected.
		/// </summary>
		public bool UserDefinedNormSelected
		{
			get
			{
				return this._userDefinedNormSelected;
			}
			set
			{
				this.SetValue(nameof(UserDefinedNormSelected), this._userDefinedNormSelected != value, value, ref this._userDefinedNormSelected);
			}
		}
		/// <summary>
		/// Gets or sets the user defined norm.
		/// </summary>
		public string UserDefinnedNorm
		{
			get
			{
				return this._userDefinnedNorm;
			}
			set
			{
				this.SetValue(nameof(UserDefinnedNorm), this._userDefinnedNorm != value, value, ref this._userDefinnedNorm);
			}
		}

		#endregion Properties

		#region Methodes

		/// <summary>
		/// Creates all norms list.
		/// </summary>
		/// <param name="cabinet">The cabinet.</param>
		/// <returns>A list of the standard norms and the norms defined on the cabinet.</returns>
		public static NotifyChangeList<string> CreateAllNormsList(Product cabinet = null)
		{
			var allNorms = new NotifyChangeList<string>(new[] { "EN61439_1", "EN61439_2", "EN61439_3", "OVE_IM12_1980", "OVE_ONORMEN60670_24" });
			if (cabinet != null)
			{
				var userDefinedNorms = cabinet.Value<IList<string>>(Helper.NormListProperty);
				if (userDefinedNorms != null)
				{
					// Cabinet norms are appended only if they are not already listed, so the list
					// has no duplicates.
					allNorms.AddNotContained(userDefinedNorms);
				}
			}
			return allNorms;
		}

		/// <summary>
		/// Initializes all commands provided by this instance.
		/// </summary>
		protected override void InitCommands()
		{
			this.Commands.Add(this.OnSelectionChanged, null, "SelectionChanged", "SelectionChanged");
			this.Commands.Add(OnLoaded, null, "Loaded", "Loaded");
			this.Commands.Add(Unloaded, null, "Unloaded", "Unloaded");
		}
		/// <summary>
		/// Clears the commonproperties.
		/// </summary>
		public override void Clear()
		{
			base.Clear();
		}
		protected override void OnModelChanged(IList<string> newValue, IList<string> oldValue)
		{
			if(newValue != null)
			{
				// The first selected norm that is not in AllNorms is taken as the user-defined
				// norm; any further unknown norms are ignored.
				var userNormFound = false;
				foreach(var norm in newValue)
				{
					if(!this.AllNorms.Contains(norm))
					{
						this.UserDefinedNormSelected = true;
						this.UserDefinnedNorm = norm;
						userNormFound = true;
						break;
					}
				}
				if(!userNormFound)
				{
					this.UserDefinedNormSelected = false;
					this.UserDefinnedNorm = null;
				}
			}
			base.OnModelChanged(newValue, oldValue);
		}
		protected override void DoOnPropertyChanged(string propertyName, object newValue = null, object oldValue = null)
		{
			base.DoOnPropertyChanged(propertyName, newValue, oldValue);
			if(propertyName == nameof(UserDefinedNormSelected))
			{
				// Switching the user-defined option on or off adds or removes its text in the
				// selected norms.
				this.EnsureUserNormIsInTheList();
				return;
			}
			if(propertyName == nameof(UserDefinnedNorm) && (this.Model != null) && (this.UserDefinedNormSelected))
			{
				// When the text is edited while selected, the old entry is replaced so the model
				// never keeps stale user texts.
				this.Model.Remove(oldValue as string);
				this.Model.AddNotContained(newValue as string);
			}
		}

		#region Event Handlers

		private void OnLoaded()
		{
			// Loaded can be raised more than once; only the first call after Unloaded checks the
			// selection.
			if (this._loaded)
			{
				return;
			}
			this._loaded = true;
			this.OnSelectionChanged();
		}
		private void Unloaded()
		{
			this._loaded = false;
		}
		private void OnSelectionChanged()
		{
			var norms = this.Model;
			// The check is skipped before the view is loaded, so no message appears during setup.
			if ((norms == null) || (!this._loaded))
			{
				return;
			}

			this.EnsureUserNormIsInTheList();
			// EN61439_2 and EN61439_3 together are only warned about; the selection is kept.
			if (norms.Contains("EN61439_2") && norms.Contains("EN61439_3"))
			{
                LorsaRa.Common.MVVM.Helper.ShowMessageBox(NavigationService.Current, ResourceValue<string>.GetValue("NormCombinationNotValid"), ApplicationInfo.Instance.Name, BradazaMessageBoxButton.OK, BradazaMessageBoxImage.Warning);
			}
		}

		private void EnsureUserNormIsInTheList()
		{
			if (this.Model == null) return;

			if (this.UserDefinedNormSelected)
			{
				this.Model.AddNotContained(this.UserDefinnedNorm);
			}
			else
			{
				// Removing the user text when the option is off keeps it out of the model while
				// hidden.
				this.Model.Remove(this.UserDefinnedNorm);
			}
		}
		#endregion Event Handlers
		#endregion Methodes
	}
}
