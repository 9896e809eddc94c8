/*
 * Processes imported records of any element type, returning a boolean result asynchronously.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace LorsaRa.Data
{
    public interface IImportedDataProcessor
    {
        Task<bool> ProcessImportedData<T>(IEnumerable<T> importedData);
    }
}
