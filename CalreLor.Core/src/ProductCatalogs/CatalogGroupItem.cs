/*
 * Grouping support for catalog views. UserGroupGroupDescription places each product under the
 * first of its groups that Helper.IsUserGroup accepts, wrapped in a CatalogGroupItem carrying
 * padding and the owning catalog. Products with no such group get a null group name. Because
 * CatalogGroupItem equality and hashing depend only on Group, separately created items for the
 * same group count as one view group, whatever their padding or catalog.
 */
using LorsaRa.Common;
using LorsaRa.Common.Collections;
using LorsaRa.Common.Conditions;
using LorsaRa.Common.Events;
using LorsaRa.Common.PropertyDefinitions;
using LorsaRa.Common.Text;
using LorsaRa.Data;
using LorsaRa.Products;
using LorsaRa.UI.WPF.PropertyDefinitions;
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Threading;

namespace CalreLor.Core.ProductCatalogs
{
    public class CatalogGroupItem
    {
        public CatalogGroupItem(Group group,
            Thickness padding,
            CatalogBase catalog)
        {
            // Group must be non-null because Equals and GetHashCode dereference it; catalog may be
            // null.
            ValidationHelper.ValidateNonNullArgument(group, "group");
            this.Group = group;
            this.Padding = padding;
            this.Catalog = catalog;
        }

        public Group Group { get; private set; }
        public Thickness Padding { get; private set; }
        public CatalogBase Catalog { get; private set; }


        /// <summary>
        /// Must agree with Equals, which compares only Group.
        /// </summary>
        public override int GetHashCode()
        {
            return Group.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            var item = obj as CatalogGroupItem;
            return item != null && item.Group.Equals(Group);
        }
    }


    public class UserGroupGroupDescription
        : GroupDescription
    {
        public UserGroupGroupDescription(CatalogBase catalog)
        {
            _catalog = catalog;
        }

        public override object GroupNameFromItem(object item, int level, System.Globalization.CultureInfo culture)
        {
            var product = (item as Product);

            // Earlier groups take precedence; later user groups of the same product are ignored.
            foreach (var gr in product.Groups)
                if (Helper.IsUserGroup(gr))
                    return new CatalogGroupItem(gr, _smallMargin, _catalog);

            return null;
        }

        #region private fields

        private Thickness _smallMargin;
        private CatalogBase _catalog;

        #endregion private fields
    }


}
