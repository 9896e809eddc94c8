/*
 * Regulator data whose subclasses list the products that make up a compound specification's
 * content.
 */
using System.Collections.Generic;
using LorsaRa.Products.Specifications;

namespace LorsaRa.Products.Regulators
{
	public abstract class CompoundData : Products.Specifications.Data
	{
		public abstract IEnumerable<Product> Components { get; }
	}
}
