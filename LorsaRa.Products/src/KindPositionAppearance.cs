/*
 * Displays a product's kind followed by its position and, when numbering, counts only parts that
 * share the kind of the appearance's own product. It extends the position appearance by prefixing
 * the value with the kind, by also reacting to kind changes and by filtering the maximum search.
 */
using LorsaRa.Common;
using LorsaRa.Common.Collections;
using LorsaRa.Common.Events;

namespace LorsaRa.Products
{
    public class KindPositionAppearance : PositionAppearance
    {
        public override void RegisterEventHandlers()
        {
            base.RegisterEventHandlers();
        }

        #region Methods

        protected override IMultiCulture<string> GetValue(Product product)
        {
            // Example: kind "W" and position "3" format as "W3".
            return Common.Collections.Helper.MultiCultureFormat("{0}{1}", new object[] { product[Helper.KindProperty], base.GetValue(product) });
        }

        /// <summary>
        /// Should return true if the change affects this property
        /// </summary>
        /// <param name="propertyName"></param>
        /// <returns></returns>
        protected override bool IsValueChangedByProductChange(string propertyName)
        {
            // Changes to either the position or the kind refresh the value.
            return base.IsValueChangedByProductChange(propertyName) || Common.Events.Helper.IsPropertyOrSubPropertyName(propertyName, Helper.KindProperty.Name);
        }

        protected override void FindNextPosition(Product product, ref object maxPosition)
        {
            foreach (var subPart in product.Content)
            {
                double tmp2;
                try
                {
                    var tmp = (subPart.Item.GetValue(Helper.PositionProperty, true) as IMultiCulture<string>).Current;
                    // Any missing, non-text or unparsable position counts as 0; the text is parsed
                    // with the current culture.
                    tmp2 = System.Convert.ToDouble(tmp);
                }
                catch
                {
                    tmp2 = 0;
                }

                bool sameKind = false;
                try
                {
                    // Compared with this appearance's product, not the product being walked, so
                    // the whole tree is matched against one kind.
                    var kind = this.Product.GetValue(Helper.KindProperty, true) as IMultiCulture<string>;
                    var subKind = subPart.Item.GetValue(Helper.KindProperty, true) as IMultiCulture<string>;
                    if (kind != null && subKind != null && kind.Current == subKind.Current)
                        sameKind = true;
                }
                catch { sameKind = false; }

                if (sameKind)
                {
                    if (TypeHelper.IsNull(maxPosition))
                        maxPosition = tmp2;
                    else if (System.Convert.ToDouble(maxPosition) < tmp2)
                        maxPosition = tmp2;
                }
                // Recursion covers every subpart, even those of another kind, so matching parts
                // nested beneath them are still found.
                FindNextPosition(subPart.Item, ref maxPosition);
            }
        }

        #endregion
    }
}
