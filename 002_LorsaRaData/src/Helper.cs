using System;
using System.Collections;
using System.Threading.Tasks;
using LorsaRa.Common;

namespace LorsaRa.Data
{
    public static class Helper
    {
        /// <summary>
        /// Stores every item of the sequence into the data source.
        /// </summary>
        public static void StoreEnumerable(this IDataSourceWritable dataSource, IEnumerable items)
        {
            foreach (var item in items)
                dataSource.Store(item);
        }

        /// <summary>
        /// Runs the function in the background; an exception is logged instead of thrown.
        /// </summary>
        public static async Task TryProcessAsync<Input>(this Input input, Action<Input> function)
        {
            try
            {
                await input.ProcessAsync(function);
            }
            catch (Exception exception)
            {
                ApplicationLog.Instance.AddException(exception);
            }
        }

        /// <summary>
        /// Runs the function in the background; an exception is logged and gives false.
        /// </summary>
        public static async Task<bool> TryProcessAsync<Input>(this Input input, Func<Input, bool> function)
        {
            try
            {
                return await input.ProcessAsync(function);
            }
            catch (Exception exception)
            {
                ApplicationLog.Instance.AddException(exception);
                return false;
            }
        }
    }
}
