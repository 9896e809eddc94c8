/*
 * Sorts products by position text: numeric positions come first, then the position prefix is
 * compared as a string, then the numeric value.
 */
using LorsaRa.Common;
using LorsaRa.Common.Collections;
using LorsaRa.Data;
using LorsaRa.Products;
using System;
using System.Collections.Generic;
using System.Globalization;

namespace CalreLor.Core.Project
{
	public class ProductPositionTextComparer : IComparer<Product>
	{
		static private CultureInfo _csCulture = new CultureInfo("cs");

		public int Compare(Product x, Product y)
		{
			string xPosition = x.Value<IMultiCulture<string>>(Helper.PositionProperty)?.Value ?? string.Empty;
			string yPosition = y.Value<IMultiCulture<string>>(Helper.PositionProperty)?.Value ?? string.Empty;

			bool xLargerThanY;
			double xVal;

			// Tries the Czech culture first, then the invariant culture; if neither parses, xVal
			// stays 0.
			xLargerThanY = double.TryParse(xPosition, System.Globalization.NumberStyles.Any, _csCulture, out xVal) ||
						   double.TryParse(xPosition, NumberStyles.Any, CultureInfo.InvariantCulture, out xVal);

			bool yLargerThanX;
			double yVal;

			yLargerThanX = double.TryParse(yPosition, NumberStyles.Any, _csCulture, out yVal) ||
						   double.TryParse(yPosition, NumberStyles.Any, CultureInfo.InvariantCulture, out yVal);

			// numeric positions first
			int comparisonResult = yLargerThanX.CompareTo(xLargerThanY);

			if (comparisonResult == 0)
			{
				// Compare as strings
				comparisonResult = string.Compare(x.Value<string>(Helper.PositionPrefixProperty), y.Value<string>(Helper.PositionPrefixProperty));

				if (comparisonResult == 0)
				{
					// Compare as double
					comparisonResult = xVal.CompareTo(yVal);
				}
			}

			return comparisonResult;
		}
	}
}
