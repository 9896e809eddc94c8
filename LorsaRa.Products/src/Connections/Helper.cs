/*
 * Registers a bool dynamic property with a default of true, and adds extension methods that read
 * and write it on any IHaveDynamicProperties through its DP store.
 */
using LorsaRa.Common.Collections;

namespace LorsaRa.Products.Connections
{
	public static class Helper
	{
		public static readonly DynamicProperty CanBeTransformedProperty =
			DynamicProperty.Register<bool>(nameof(CanBeTransformed), true,
				true, null, true);

        public static bool CanBeTransformed(this IHaveDynamicProperties dp)
			=> dp.DP.Value<bool>(CanBeTransformedProperty);

		public static void SetCanBeTransformed(this IHaveDynamicProperties dp,
			bool canBeTransformed)
			=> dp.DP.SetValue(CanBeTransformedProperty, canBeTransformed);
	}
}
