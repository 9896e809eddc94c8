/*
 * Describes a join by its type, the joined query text, its alias and its where condition.
 */
using System;

namespace LorsaRa.Data.QueryBuilder.Clauses
{
    public interface IJoinClause
    {
        JoinType Type { get; }
        string Query { get;}
        string Alias { get; }
        WhereStatement WhereStatement { get; }
    }
}
