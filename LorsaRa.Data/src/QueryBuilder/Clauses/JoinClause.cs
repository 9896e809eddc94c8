/*
 * Holds the type, text, alias and condition of one join; JoinQueryClause supplies its text from
 * another builder as a parenthesised subquery.
 */
namespace LorsaRa.Data.QueryBuilder.Clauses
{
    public class JoinClause : IJoinClause
    {
        public JoinClause(JoinType type, string query, string alias, WhereStatement whereStatement)
        {
            Type = type;
            _query = query;
            Alias = alias;
            WhereStatement = whereStatement;
        }

        private string _query;

        public JoinType Type { get; }
        /// <summary>
        /// Virtual so that a subclass can compute the text instead of returning the stored field.
        /// </summary>
        public virtual string Query => _query;
        public string Alias { get; }
        public WhereStatement WhereStatement { get; }
    }

    /// <summary>
    /// Joins the result of another query; its text is read when the join is written.
    /// </summary>
    public class JoinQueryClause : JoinClause
    {
        /// <summary>
        /// The base receives null text, so only the override below supplies Query.
        /// </summary>
        public JoinQueryClause(JoinType type, QueryBuilder queryBuilder, string alias, WhereStatement whereStatement)
            : base(type, null, alias, whereStatement)
        {
            QueryBuilder = queryBuilder;
        }

        public QueryBuilder QueryBuilder { get; }
        /// <summary>
        /// For example, inner text SELECT * FROM t becomes (SELECT * FROM t).
        /// </summary>
        public override string Query => $"({QueryBuilder.Query})";
    }
}
