/*
 * Read-only string column "PositionText", labelled with the "Position" resource. For a Product
 * owner it returns Helper.GetPositionText. For any other owner it sets the value to null and
 * reports false.
 */
using LorsaRa.Common;
using LorsaRa.Products;


namespace CalreLor.Core.Report
{
    internal class PositionTextProperty : SimleReadonlyProperty<string, Product>
    {
        private PositionTextProperty()
            : base("PositionText")
        {
            LorsaRa.Common.Metadata.Name[Metadata] = LorsaRa.Common.Collections.ResourceValue<string>.GetValue("Position");
        }

        /// <summary>
        /// The constructor is private, so Instance is the only object of this type.
        /// </summary>
        public static PositionTextProperty Instance = new PositionTextProperty();

        protected override bool GetValue(object owner, out object value, bool throwExceptionIfNotFound)
        {
            var product = owner as Product;
            if (product != null)
            {
                value = Helper.GetPositionText(product);
                return true;
            }
            else
            {
                value = null;
                return false;
            }
        }
    }
}
