/*
 * Supplies group keys for ProjectTemplate items: per level, the group at that depth of the
 * template's group chain plus a left indent, or null when there is none.
 */
using LorsaRa.Data;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Globalization;

namespace CalreLor.Core.Project.Templates
{
public class ProjectTemplateGroupDescription : System.ComponentModel.GroupDescription
{
    #region Public Methods

    public override object GroupNameFromItem(object item, int level, CultureInfo culture)
	{
		if (item is not ProjectTemplate)
			return null;

		ProjectTemplate template = (ProjectTemplate)item;

		List<Group> lineage = new(4);
		Group grp = template.Group;
		// Walks up from the template's group, inserting at the front and stopping at four entries.
		// Example: C under B under A gives [A, B, C]; level 2 yields C with indent 15, level 3
		// yields null.
		while (grp != null)
		{
			lineage.Insert(0, grp);
			grp = grp.Parent;

			// only up to 4 levels
			if (lineage.Count == 4)
				break;
		}

		if (level > lineage.Count - 1)
			return null;

		Thickness thickness = default(Thickness);
		// left thickness for child levels
		if (level > 0)
			thickness = new Thickness(15, 0, 0, 0);

		return new Tuple<Group, Thickness>(lineage[level], thickness);
	}
    #endregion
}
}
