/*
 * Enumerations the query builder uses for logical operators, sort direction, TOP units, join kinds
 * and comparisons. Members with a StringValue attribute hold the SQL text for that member.
 */
using System;

namespace LorsaRa.Data.QueryBuilder
{
    public enum LogicOperator
    {
        [StringValue("AND")]
        And,
        [StringValue("OR")]
        Or
    }

    /// <summary>
    /// OrderDirection and TopUnit carry no StringValue text, unlike the other enums in this file.
    /// </summary>
    public enum OrderDirection
    {
        Ascending,
        Descending
    }

    public enum TopUnit
    { 
        Records,
        Percent
    }

    public enum JoinType
    {
        [StringValue("INNER JOIN")]
        InnerJoin,

        /// <summary>
        /// OuterJoin carries the FULL OUTER JOIN text, not a left or right outer join.
        /// </summary>
        [StringValue("FULL OUTER JOIN")]
        OuterJoin,

        [StringValue("LEFT JOIN")]
        LeftJoin,

        [StringValue("RIGHT JOIN")]
        RightJoin,
    }

    public enum Comparison
    {
        [StringValue("=")]
        Equals,

        [StringValue("<>")]
        NotEquals,

        [StringValue("LIKE")]
        Like,

        [StringValue("NOT LIKE")]
        NotLike,

        [StringValue(">")]
        GreaterThan,

        [StringValue(">=")]
        GreaterOrEquals,

        [StringValue("<")]
        LessThan,

        [StringValue("<=")]
        LessOrEquals,

        [StringValue("IN")]
        In,

        [StringValue("BETWEEN")]
        Between,

        [StringValue("NOT BETWEEN")]
        NotBetween,

        [StringValue("NOT IN")]
        NotIn
    }
}
