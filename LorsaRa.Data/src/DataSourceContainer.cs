/*
 * Resolves a data source from its Guid against DataSource.AvailableDataSources, giving the
 * id-and-provider base class a lookup it can call.
 */
namespace LorsaRa.Data
{
    using LorsaRa.Common;
    using System;

    public class DataSourceContainer : ValueWithIdAndProviderInternal<IDataSource, Guid>
    {
        public DataSourceContainer(Guid valueId, bool validateId = true)
            : base(valueId, validateId)
        {
        }

        public override bool GetValue(Guid id, out IDataSource value, bool throwException)
        {
            // In non-throwing mode an unknown id returns false with a null value. When
            // throwException is true the indexer below is used directly, so a missing id is left
            // to the indexer.
            if (!throwException && !DataSource.AvailableDataSources.Contains(id))
            {
                value = null;
                return false;
            }

            value = DataSource.AvailableDataSources[id];
            return true;
        }
    }
}
