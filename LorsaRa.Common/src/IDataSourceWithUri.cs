/*
 * Adds a readable and settable IUri DataUri to the IDataSource contract.
 */
namespace LorsaRa.Common
{
	public interface IDataSourceWithUri : IDataSource
	{
		IUri DataUri { get; set; }
	}
}
