/*
 * Lists aggregate functions for the query builder, stored as byte values.
 */
namespace LorsaRa.Data.QueryBuilder
{
    public enum AggregateFunctions:byte
    {
        Sum,
        Count,
        Min,
        Max,
        First,
        Last,
        Mid,
        Avg,
        Len
    }
}
