/*
 * Shows and assigns a product's position, read as text from its position property. SetPosition
 * climbs to the outermost container, walks every nested part to find the highest numeric position,
 * and writes that maximum plus one to the appearance's own product. Subclasses change the
 * displayed text through GetValue and which parts count through FindNextPosition, since Value
 * itself is sealed.
 */
using LorsaRa.Common;
using LorsaRa.Common.Collections;
using LorsaRa.Common.Events;
using LorsaRa.Data;
using System;

namespace LorsaRa.Products
{
    /// <summary>
    /// A base appearance to display the Position of a Product
    /// </summary>
    public class PositionAppearance : ValueAppearance<IMultiCulture<string>>
    {
        public override bool IsDependent
        {
            get
            {
                return true;
            }
        }

        public virtual void RegisterEventHandlers()
        {
        }

        public Product Product
        {
            get
            {
                // Null when the appearance isn't attached to a product, in which case Value is
                // null too.
                return DependsOnObject as Product;
            }
        }

        public sealed override IMultiCulture<string> Value
        {
            get
            {
                var product = Product;
                if (TypeHelper.IsNull(product))
                    return null;

                return GetValue(product);
            }
        }

        public void SetPosition()
        {
            var product = Product;
            // Climbing to the top makes the new position exceed every position in the whole tree,
            // not just among siblings.
            while (product.Container != null)
                product = product.Container;
            object max = null;
            // max stays null when the tree has no parts.
            FindNextPosition(product, ref max);
            DoSetPosition(Product, max);
        }

        protected virtual void FindNextPosition(Product product, ref object maxPosition)
        {
            foreach (var subPart in product.Content)
            {
                double tmp2;
                try
                {
                    var tmp = (subPart.Item.GetValue(Helper.PositionProperty, true) as IMultiCulture<string>).Current;
                    tmp2 = System.Convert.ToDouble(tmp);
                }
                catch
                {
                    tmp2 = 0;
                }
                // The first part seeds the maximum, and later parts replace it only when larger.
                if (TypeHelper.IsNull(maxPosition))
                    maxPosition = tmp2;
                else if (System.Convert.ToDouble(maxPosition) < tmp2)
                    maxPosition = tmp2;
                FindNextPosition(subPart.Item, ref maxPosition);
            }
        }

        protected virtual void DoSetPosition(Product product, object position)
        {
            try
            {
                // Example: a maximum of 5 writes "6", and a null maximum converts to 0 and writes
                // "1". Conversion or write failures leave the position unchanged.
                var tmp = string.Format("{0}", System.Convert.ToInt32(position) + 1);
                (product[Helper.PositionProperty] as IMultiCultureWritable<string>).Current = tmp;
            }
            catch { }
        }

        protected virtual IMultiCulture<string> GetValue(Product product)
        {
            return product[Helper.PositionProperty] as IMultiCulture<string>;
        }

        /// <summary>
        /// Should return true if the change affects this property
        /// </summary>
        /// <param name="propertyName"></param>
        /// <returns></returns>
        protected virtual bool IsValueChangedByProductChange(string propertyName)
        {
            return Common.Events.Helper.IsPropertyOrSubPropertyName(propertyName, Helper.PositionProperty.Name);
        }
    }
}
