/*
 * Combines imported-data processing and export data, and also returns existing data.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace LorsaRa.Data;

public interface IExportDataService : IImportedDataProcessor, IDataToExportProvider
{
    Task<IEnumerable<T>> GetExistingData<T>();
}
