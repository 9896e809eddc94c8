using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using LorsaRa.Common.Collections;
using LorsaRa.Common.Factories;
using LorsaRa.Common.MVVM;

namespace LorsaRa.UI.WPF
{
	/// <summary>
	/// Edits the text of a multi-culture string in the current culture, or in the invariant one
	/// when UseInvariantInsteadOfCurrent is set. Without a model, the first edit creates one
	/// (through the factory when there is one).
	/// </summary>
	public class MultiCultureStringViewModel : SimpleViewModelBase<MultiCulture<string>>
	{
		private readonly Factory<MultiCulture<string>> _factory;
		private bool _useInvariantInsteadOfCurrent;

		public MultiCultureStringViewModel()
		{
		}

		public MultiCultureStringViewModel(Factory<MultiCulture<string>> factory, MultiCulture<string> model, bool useInvariantInsteadOfCurrent)
			: base(model)
		{
			_factory = factory;
			_useInvariantInsteadOfCurrent = useInvariantInsteadOfCurrent;
		}

		public bool UseInvariantInsteadOfCurrent
		{
			get { return _useInvariantInsteadOfCurrent; }
			set
			{
				SetValue(nameof(UseInvariantInsteadOfCurrent), _useInvariantInsteadOfCurrent != value, value, ref _useInvariantInsteadOfCurrent);
				OnPropertyChanged(nameof(CurrentValue));
			}
		}

		private CultureInfo EditedCulture => _useInvariantInsteadOfCurrent ? CultureInfo.InvariantCulture : CultureInfo.CurrentCulture;

		public string CurrentValue
		{
			get { return Model?[EditedCulture, null]; }
			set
			{
				if (value == CurrentValue)
					return;
				MultiCulture<string> model = Model ?? ((_factory != null && _factory.CanCreateObject) ? _factory.CreateObject() : new MultiCulture<string>());
				// Multi-culture values are immutable: the edit gives a new model.
				Model = model.CloneWithChange(EditedCulture, value);
			}
		}

		protected override void OnModelChanged(MultiCulture<string> newValue, MultiCulture<string> oldValue)
		{
			base.OnModelChanged(newValue, oldValue);
			OnPropertyChanged(nameof(CurrentValue));
		}

		protected override void InitCommands()
		{
		}

		/// <summary>A text box for the text that also takes several lines.</summary>
		public static DataTemplate GetDefaultView()
		{
			DataTemplate template = GetSimpleView();
			template.VisualTree.SetValue(TextBoxBase.AcceptsReturnProperty, true);
			template.VisualTree.SetValue(TextBox.TextWrappingProperty, TextWrapping.Wrap);
			return template;
		}

		/// <summary>A one-line text box for the text.</summary>
		public static DataTemplate GetSimpleView()
		{
			FrameworkElementFactory textBox = new FrameworkElementFactory(typeof(TextBox));
			textBox.SetBinding(TextBox.TextProperty, new Binding(nameof(CurrentValue)) { Mode = BindingMode.TwoWay, UpdateSourceTrigger = UpdateSourceTrigger.LostFocus });
			return new DataTemplate { VisualTree = textBox };
		}
	}
}
