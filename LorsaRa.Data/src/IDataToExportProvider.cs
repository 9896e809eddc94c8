/*
 * Says per element type whether export data can be provided, and supplies it.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace LorsaRa.Data;

public interface IDataToExportProvider
{
    bool CanProvideDataToExport<T>();
    Task<IEnumerable<T>> GetDataToExport<T>();
}
