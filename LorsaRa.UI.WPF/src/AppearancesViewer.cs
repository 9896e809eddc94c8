/*
 * Displays a collection of IAppearance items, either in tabs or otherwise as the theme template
 * decides from InTabs, which defaults to true. Each item is rendered through AppearanceTemplate.
 * By default that template hosts an AppearanceViewer whose Appearance property gets a binding with
 * an empty path, centred both horizontally and vertically. The default template is built once in
 * the static constructor, so every instance that does not override it shares the same DataTemplate
 * object.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using LorsaRa.Common;
using LorsaRa.Common.WPF;
using LorsaRa.Data;

namespace LorsaRa.UI.WPF
{
	public class AppearancesViewer : Control
	{
		static AppearancesViewer()
		{
			FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(AppearancesViewer), new FrameworkPropertyMetadata(typeof(AppearancesViewer)));
			AppearancesProperty = DependencyProperty.Register("Appearances", typeof(IEnumerable<IAppearance>), typeof(AppearancesViewer));
			InTabsProperty = DependencyProperty.Register("InTabs", typeof(bool), typeof(AppearancesViewer), new PropertyMetadata(true));
			DataTemplate template = Helper.CreateTemplate<AppearanceViewer>(AppearanceViewer.AppearanceProperty, "");
			template.VisualTree.SetValue(FrameworkElement.HorizontalAlignmentProperty, HorizontalAlignment.Center);
			template.VisualTree.SetValue(FrameworkElement.VerticalAlignmentProperty, VerticalAlignment.Center);
			AppearanceTemplateProperty = DependencyProperty.Register("AppearanceTemplate", typeof(DataTemplate), typeof(AppearancesViewer), new PropertyMetadata(template));
		}

		#region Fields
		public static readonly DependencyProperty AppearancesProperty;
		public static readonly DependencyProperty InTabsProperty;
		public static readonly DependencyProperty AppearanceTemplateProperty;
		#endregion Fields

		#region Properties
		public IEnumerable<IAppearance> Appearances
		{
			get { return GetValue(AppearancesProperty) as IEnumerable<IAppearance>; }
			set { SetValue(AppearancesProperty, value); }
		}

		public bool InTabs
		{
			get { return (bool)GetValue(InTabsProperty); }
			set { SetValue(InTabsProperty, value); }
		}

		public DataTemplate AppearanceTemplate
		{
			get { return (DataTemplate)GetValue(AppearanceTemplateProperty); }
			set { SetValue(AppearanceTemplateProperty, value); }
		}
		#endregion Properties
	}
}
