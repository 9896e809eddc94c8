/*
 * Shows a single IAppearance through a template selector, and answers the View command by opening
 * a copy of itself, with the same appearance and selector, in a popup centred over the main
 * window. The nested selector first tries caller-registered predicates, then falls back to an
 * image template for ImageAppearance items. Its shared Instance is the default selector, so
 * predicates added to it apply to every viewer that keeps the default.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using LorsaRa.Common;
using LorsaRa.Common.WPF;
using LorsaRa.Data;
using LorsaRa.Common.Text;

namespace LorsaRa.UI.WPF
{
	public class AppearanceViewer : Control
	{
		static AppearanceViewer()
		{
			AppearanceProperty = DependencyProperty.Register("Appearance", typeof(IAppearance), typeof(AppearanceViewer));
			TemplateSelectorProperty = DependencyProperty.Register("TemplateSelector", typeof(DataTemplateSelector), typeof(AppearanceViewer), new UIPropertyMetadata(DelegateTemplateSelector.Instance));
			FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(AppearanceViewer), new FrameworkPropertyMetadata(typeof(AppearanceViewer)));
		}

		public AppearanceViewer()
		{
			CommandBindings.Add(new CommandBinding(CommandHelper.ViewCommand, OnView));
		}

		#region Fields
		public static readonly DependencyProperty AppearanceProperty;
		public static readonly DependencyProperty TemplateSelectorProperty;
		#endregion Fields

		#region Properties
		public IAppearance Appearance
		{
			get { return (IAppearance)GetValue(AppearanceProperty); }
			set { SetValue(AppearanceProperty, value); }
		}

		public DelegateTemplateSelector TemplateSelector
		{
			// The getter uses "as", so a selector that is not a DelegateTemplateSelector reads
			// back as null, and OnView would then pass null to the popup copy.
			get { return GetValue(TemplateSelectorProperty) as DelegateTemplateSelector; }
			set { SetValue(TemplateSelectorProperty, value); }
		}
		#endregion Properties

		private void OnView(object sender, ExecutedRoutedEventArgs e)
		{
			Popup popup = new AppearanceViewer()
			{
				Appearance = Appearance,
				TemplateSelector = TemplateSelector
			}.ToPopup(null, true, null, true, true, true);

			// The rectangle starts at the origin with the main window's size, and Center placement
			// puts the popup in the middle of it.
			popup.PlacementRectangle = new Rect(Application.Current.MainWindow.RenderSize);
			popup.Placement = PlacementMode.Center;
			popup.OpenAndFocus();
		}

		public class DelegateTemplateSelector : DataTemplateSelector
		{
			public static readonly DelegateTemplateSelector Instance;
			public static DataTemplate ImageTemplate;

			static DelegateTemplateSelector()
			{
				Instance = new DelegateTemplateSelector();
				// Binds Image.Source to the appearance's Uri.Value.OriginalString. It falls back
				// to null when that path cannot be resolved, and Uniform stretch keeps the aspect
				// ratio.
				ImageTemplate = Helper.CreateTemplate<Image>(Image.SourceProperty, new Binding("Uri.Value.OriginalString") { FallbackValue = null });
				ImageTemplate.VisualTree.SetValue(Image.StretchProperty, Stretch.Uniform);
			}

			/// <summary>
			/// Protected, so outside code gets selectors only through Instance or through
			/// subclasses.
			/// </summary>
			protected DelegateTemplateSelector()
			{
			}

			public Dictionary<Predicate<IAppearance>, DataTemplate> DelegateToTemplate
			{
				get { return _delegateToTemplate; }
			}

			public static Predicate<IAppearance> CreateUriPredicate(string uriMask)
			{
				return delegate (IAppearance a)
				{
					ImageAppearance appearance = a as ImageAppearance;

					if(appearance == null)
						return false;

					if(appearance.Uri == null)
						return false;

					// Matches only ImageAppearance items with a non-null Uri whose text contains
					// uriMask.
					return appearance.Uri.ToString().Contains(uriMask, FindTextTypes.Plain, true);
				};
			}

			public override DataTemplate SelectTemplate(object item, DependencyObject container)
			{
				// The item is cast to the Appearance class rather than the IAppearance interface,
				// so other IAppearance implementations skip both the predicates and the image
				// fallback.
				Appearance appearance = item as Appearance;

				if(appearance != null)
				{
					// Predicates are tried in dictionary enumeration order, and the first one that
					// returns true decides the template, so overlapping predicates depend on that
					// order.
					foreach(var kvp in DelegateToTemplate)
						if(kvp.Key(appearance))
							return kvp.Value;
				}

				if(appearance is ImageAppearance)
					return ImageTemplate;

				return base.SelectTemplate(item, container);
			}

			private Dictionary<Predicate<IAppearance>, DataTemplate> _delegateToTemplate = new Dictionary<Predicate<IAppearance>, DataTemplate>();
		}
	}
}
