/*
 * Extends a data set processor with a query, a decimal primary key and its column name, a function
 * building the query from that key, and a stored query result.
 */
using System;

namespace LorsaRa.Data.DataSets
{
    public interface IDataSetProcessorWithQuery:IDataSetProcessor
    {
        Decimal PrimaryKey { get; set; }

        string NameOfColumnWithPrimaryKey { get; set; }
        string Query { get; set; }
        Func<Decimal, string> GetQueryFunc { get; set; }
        object QueryResult { get; set; }
    }
}
