namespace LorsaRa.Products.Regulators
{
	/// <summary>
	/// Specification whose owner's content is made of the components of its data.
	/// </summary>
	public interface ICompoundSpecification : Specifications.ISpecification
	{
	}
}
