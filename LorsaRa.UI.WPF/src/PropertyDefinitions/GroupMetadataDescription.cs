/*
 * Groups IProperty items in a WPF collection view by their Group metadata value. When an owner is
 * known, the value is read against the owner's sub-property parent, otherwise against null. The
 * owner is held only weakly, so once it has been collected grouping takes the null-owner path;
 * items that are not IProperty get a null group.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using LorsaRa.Common;
using LorsaRa.Common.PropertyDefinitions;

namespace LorsaRa.UI.WPF.PropertyDefinitions
{
	public class GroupMetadataDescription : PropertyGroupDescription
	{
		#region Creation and disposal

		public GroupMetadataDescription(object owner, string context)
		{
			if (owner != null)
			{
				_owner = new WeakReference(owner);
			}
			_context = context;
		}

		#endregion Creation and disposal

		#region Overrides

		public override object GroupNameFromItem(object item, int level, CultureInfo culture)
		{
			var property = item as IProperty;
			if (property == null)
			{
				return null;
			}

			return GroupName(property, _owner == null ? null : _owner.Target, _context);
		}

		#endregion Overrides

		#region Static

		/// <summary>
		/// An IValue&lt;String&gt; result is unwrapped to its string so groups compare by text; any
		/// other result, null included, is returned as it is.
		/// </summary>
		public static object GroupName(IProperty property, object owner, string context)
		{
			object group;
			if (owner != null)
			{
				group = LorsaRa.Common.Metadata.Group.GetValue(property.Metadata, LorsaRa.Common.PropertyDefinitions.Helper.GetSubPropertyParentValue(owner, property), context);
			}
			else
			{
				group = LorsaRa.Common.Metadata.Group.GetValue(property.Metadata, (object)null, context);
			}

			if (group is IValue<String>)
			{
				return (group as IValue<String>).Value;
			}
			return group;
		}

		#endregion Static

		#region Private members

		private String _context;
		private WeakReference _owner;

		#endregion Private members
	}
}
