using System.Windows.Controls;
using System.Windows.Input;

namespace LorsaRa.UI.WPF
{
	/// <summary>
	/// A control whose template offers a button that sets a value (SetCommand) and one that clears
	/// it (ClearCommand); derived classes say what setting and clearing do.
	/// </summary>
	public abstract class DetailWindowButton : Control
	{
		public static readonly RoutedUICommand SetCommand = new RoutedUICommand("Set", nameof(SetCommand), typeof(DetailWindowButton));
		public static readonly RoutedUICommand ClearCommand = new RoutedUICommand("Clear", nameof(ClearCommand), typeof(DetailWindowButton));

		protected DetailWindowButton()
		{
			CommandBindings.Add(new CommandBinding(SetCommand, OnSet, OnCanSet));
			CommandBindings.Add(new CommandBinding(ClearCommand, OnClear, OnCanClear));
		}

		protected abstract void OnCanSet(object sender, CanExecuteRoutedEventArgs e);
		protected abstract void OnSet(object sender, ExecutedRoutedEventArgs e);
		protected abstract void OnCanClear(object sender, CanExecuteRoutedEventArgs e);
		protected abstract void OnClear(object sender, ExecutedRoutedEventArgs e);
	}
}
