/*
 * Concrete regulator data that adds nothing to the base specification data.
 */
using LorsaRa.Products.Specifications;

namespace LorsaRa.Products.Regulators
{
	public class Data : Products.Specifications.Data { }
}
