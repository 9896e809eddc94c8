/*
 * Bundles what is needed to build a property's data template: the non-null property, its owner and
 * context, whether quality is shown, and whether the binding should use the property's path.
 */
using System;
using System.Windows;
using LorsaRa.Common;
using LorsaRa.Common.PropertyDefinitions;

namespace LorsaRa.UI.WPF.PropertyDefinitions
{
	public struct DataTemplateInput
	{
		#region Creation

		/// <summary>
		/// Only property is validated; owner and context may be null.
		/// </summary>
		public DataTemplateInput(IProperty property, object owner, string context, bool showQuality, bool createBindingWithPath)
		{
			ValidationHelper.ValidateNonNullArgument(property, nameof(property));

			Property = property;
			Owner = owner;
			Context = context;

			ShowQuality = showQuality;
			CreateBindingWithPath = createBindingWithPath;
		}
		#endregion Creation

		#region Public properties

		public IProperty Property { get; private set; }
		public object Owner { get; private set; }
		public string Context { get; private set; }
		public bool ShowQuality { get; private set; }

		#endregion Public properties

		#region Public methods

		/// <summary>
		/// Returns the property's path only when CreateBindingWithPath is set, otherwise null.
		/// </summary>
		public String GetBindingPath()
		{
			if (CreateBindingWithPath)
			{
				return Property.Path;
			}

			return null;
		}

		#endregion Public methods

		#region Binding settings

		public bool CreateBindingWithPath { get; private set; }

		#endregion Binding settings
	}
}
