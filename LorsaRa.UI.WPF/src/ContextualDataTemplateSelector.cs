using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace LorsaRa.UI.WPF
{
	/// <summary>
	/// Selects the template keyed by ContextualDataTemplateKey(type, Context) for the item's type,
	/// its base types or its interfaces; resources are looked up from the Scope (else the container)
	/// up to the application. DefaultType stands for the type of a null item.
	/// </summary>
	public class ContextualDataTemplateSelector : DataTemplateSelector
	{
		public static readonly DependencyProperty ScopeProperty = DependencyProperty.RegisterAttached("Scope", typeof(FrameworkElement), typeof(ContextualDataTemplateSelector),
			new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.Inherits));
		public static readonly DependencyProperty DefaultTypeProperty = DependencyProperty.RegisterAttached("DefaultType", typeof(Type), typeof(ContextualDataTemplateSelector));

		public static FrameworkElement GetScope(DependencyObject d) => (FrameworkElement)d.GetValue(ScopeProperty);
		public static void SetScope(DependencyObject d, FrameworkElement value) => d.SetValue(ScopeProperty, value);
		public static Type GetDefaultType(DependencyObject d) => (Type)d.GetValue(DefaultTypeProperty);
		public static void SetDefaultType(DependencyObject d, Type value) => d.SetValue(DefaultTypeProperty, value);

		/// <summary>The selectors by context.</summary>
		public static readonly InstanceCollection Instances = new InstanceCollection();

		public ContextualDataTemplateSelector(object context)
		{
			Context = context;
		}

		public object Context { get; }

		/// <summary>With no template of its own, a type that converts from string gets the string template.</summary>
		public bool TryStringTemplateIfTypeIsConvertibleFromString { get; set; }

		public override DataTemplate SelectTemplate(object item, DependencyObject container)
		{
			Type type = item?.GetType() ?? (container == null ? null : GetDefaultType(container));
			if (type == null)
				return null;
			FrameworkElement scope = (container == null ? null : GetScope(container)) ?? container as FrameworkElement;
			IEnumerable<Type> types = BaseTypes(type).Concat(type.GetInterfaces());
			if (TryStringTemplateIfTypeIsConvertibleFromString && type != typeof(string) && TypeDescriptor.GetConverter(type).CanConvertFrom(typeof(string)))
				types = types.Concat(new[] { typeof(string) });
			foreach (Type t in types)
			{
				var key = new ContextualDataTemplateKey(t, Context);
				if ((scope?.TryFindResource(key) ?? Application.Current?.TryFindResource(key)) is DataTemplate template)
					return template;
			}
			return null;
		}

		private static IEnumerable<Type> BaseTypes(Type type)
		{
			for (Type t = type; t != null; t = t.BaseType)
				yield return t;
		}

		public class InstanceCollection
		{
			private readonly Dictionary<object, ContextualDataTemplateSelector> _selectors = new Dictionary<object, ContextualDataTemplateSelector>();

			/// <summary>The selector of the context; with create, a missing one is made.</summary>
			public ContextualDataTemplateSelector this[object context, bool create]
			{
				get
				{
					if (!_selectors.TryGetValue(context, out ContextualDataTemplateSelector selector) && create)
						_selectors[context] = selector = new ContextualDataTemplateSelector(context);
					return selector;
				}
			}
		}
	}
}
