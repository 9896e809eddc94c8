/*
 * Holds one object in Data for bindings to read. As a Freezable, it has to supply a fresh instance
 * of its own type from CreateInstanceCore.
 */
using System.Windows;

namespace LorsaRa.UI.WPF
{
	public class BindingProxy : Freezable
	{
		public static readonly DependencyProperty DataProperty = DependencyProperty.Register("Data", typeof(object), typeof(BindingProxy), new UIPropertyMetadata(null));

		public object Data
		{
			get { return GetValue(DataProperty); }
			set { SetValue(DataProperty, value); }
		}

		protected override Freezable CreateInstanceCore()
		{
			return new BindingProxy();
		}
	}
}
