/*
 * Groups IProperty items by their row-group metadata. Each item's RowGroup value is read with the
 * owner's sub-property parent value and the context, and a string value holder is unwrapped to its
 * text.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using LorsaRa.Common;
using LorsaRa.Common.PropertyDefinitions;

namespace LorsaRa.UI.WPF.PropertyDefinitions
{
	/// <summary>Groups items by the row-group metadata of each property, as GroupMetadataDescription does with the group metadata.</summary>
	public class RowGroupMetadataDescription : PropertyGroupDescription
	{
		private readonly string _context;
		/// <summary>
		/// Held weakly so grouping does not keep the owner alive; a null or collected owner passes
		/// a null parent value.
		/// </summary>
		private readonly WeakReference _owner;

		public RowGroupMetadataDescription(object owner, string context)
		{
			if (owner != null)
				_owner = new WeakReference(owner);
			_context = context;
		}

		public override object GroupNameFromItem(object item, int level, CultureInfo culture)
		{
			if (!(item is IProperty property))
				return null;
			object owner = _owner?.Target;
			object group = LorsaRa.Common.Metadata.RowGroup.GetValue(property.Metadata,
				owner == null ? null : LorsaRa.Common.PropertyDefinitions.Helper.GetSubPropertyParentValue(owner, property), _context);
			return group is IValue<string> value ? value.Value : group;
		}
	}
}
