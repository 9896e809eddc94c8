/*
 * Holders for the parts of a SQL query built by QueryBuilder: ordering, row range, HAVING and
 * WHERE conditions, APPLY joins and DELETE targets. WhereClause has setters for all its parts.
 * WhereStatement is a change-notifying list that renders its clauses and nested statements into
 * SQL text, joined by its logic operator.
 */
using System.Linq;
using System.Text;
using LorsaRa.Common.Collections;

namespace LorsaRa.Data.QueryBuilder.Clauses
{
    public class OrderByClause
    {
        /// <summary>
        /// The direction is ascending unless given.
        /// </summary>
        public OrderByClause(string fieldName, OrderDirection sortDirection = OrderDirection.Ascending)
        {
            FieldName = fieldName;
            SortDirection = sortDirection;
        }

        public string FieldName { get; }
        public OrderDirection SortDirection { get; }
    }

    /// <summary>
    /// Rows to fetch: Quantity from Offset on. int.MaxValue records means no limit.
    /// </summary>
    public struct RangeClause
    {
        public static RangeClause Default = new RangeClause(0, int.MaxValue);

        public RangeClause(int offset, int quantity, TopUnit unit = TopUnit.Records)
        {
            Offset = offset;
            Quantity = quantity;
            Unit = unit;
        }

        public int Offset { get; }
        public int Quantity { get; }
        public TopUnit Unit { get; }

        /// <summary>
        /// Equality uses the struct's default Equals, which compares Offset, Quantity and Unit; for
        /// example, new RangeClause(0, int.MaxValue) == Default is true.
        /// </summary>
        public static bool operator ==(RangeClause r1, RangeClause r2) => r1.Equals(r2);
        public static bool operator !=(RangeClause r1, RangeClause r2) => !r1.Equals(r2);
    }

    public class HavingClause
    {
        public HavingClause(AggregateFunctions aggregateFunction, string columnName, Comparison comparison, object value, bool processTimePartOfDateTime)
        {
            AggregateFunction = aggregateFunction;
            ColumnName = columnName;
            Comparison = comparison;
            Value = value;
            ProcessTimePartOfDateTime = processTimePartOfDateTime;
        }

        public AggregateFunctions AggregateFunction { get; }
        public string ColumnName { get; }
        public Comparison Comparison { get; }
        public object Value { get; }
        public bool ProcessTimePartOfDateTime { get; }
    }

    public class ApplyClause
    {
        private QueryBuilder _queryBuilder;

        public ApplyClause(ApplyType applyType, QueryBuilder queryBuilder, string applyAlias)
        {
            ApplyType = applyType;
            _queryBuilder = queryBuilder;
            ApplyAlias = applyAlias;
        }

        public ApplyType ApplyType { get; }
        /// <summary>
        /// Reads the nested builder's Query on each access, so changes made to that builder after
        /// construction show up here.
        /// </summary>
        public string ApplyExpression => _queryBuilder.Query;
        public string ApplyAlias { get; }
    }

    public class DeleteStatement
    {
        public DeleteStatement(string tableName)
        {
            TableName = tableName;
        }

        public string TableName { get; }
    }

    /// <summary>
    /// One condition: a column compared with a value, with another column (ToColumnName) or with a
    /// range (Between); or a ready WhereExpression.
    /// </summary>
    public class WhereClause
    {
        /// <summary>
        /// The column-to-column, Between and WhereExpression parts are set afterwards through their
        /// setters.
        /// </summary>
        public WhereClause(string fromTableName, string fromColumnName, Comparison comparisonOperator, object value, bool processTimePartOfDateTimeValue)
        {
            FromTableName = fromTableName;
            FromColumnName = fromColumnName;
            ComparisonOperator = comparisonOperator;
            Value = value;
            ProcessTimePartOfDateTimeValue = processTimePartOfDateTimeValue;
        }

        public string FromTableName { get; set; }
        public string FromColumnName { get; set; }
        public Comparison ComparisonOperator { get; set; }
        public object Value { get; set; }
        public bool ProcessTimePartOfDateTimeValue { get; set; }
        public string ToTableName { get; set; }
        public string ToColumnName { get; set; }
        public object FromBetweenValue { get; set; }
        public object ToBetweenValue { get; set; }
        public string WhereExpression { get; set; }
    }

    /// <summary>
    /// Clauses joined by LogicOperator; each child statement is joined as one more, bracketed,
    /// condition.
    /// </summary>
    public class WhereStatement : NotifyChangeList<WhereClause>
    {
        public WhereStatement(LogicOperator logicOperator) : base(false)
        {
            LogicOperator = logicOperator;
            // Registers Children with this statement under the name "Children".
            RegisterSubChange(true, Children, nameof(Children));
        }

        public LogicOperator LogicOperator { get; }
        public NotifyChangeList<WhereStatement> Children { get; private set; } = new NotifyChangeList<WhereStatement>(false);

        /// <summary>
        /// The check is recursive: a child counts only if it or some descendant holds at least one
        /// clause, so chains of empty statements are skipped.
        /// </summary>
        public bool HasChildren() => Children.Any(c => c.Count > 0 || c.HasChildren());

        public void AppendWhereStatement(StringBuilder query, ISQLValueFormatter valueFormatter)
        {
            // Own clauses come first in list order, then the non-empty children, each rendered
            // recursively inside parentheses. If this operator's string value is AND and the
            // child's is OR, clauses A and B plus a child holding C and D give "A AND B AND (C OR
            // D)".
            var conditions = this.Select(w => w.CreateComparisonClause(valueFormatter)).Concat(
                Children.Where(c => c.Count > 0 || c.HasChildren()).Select(c =>
                {
                    var child = new StringBuilder("(");
                    c.AppendWhereStatement(child, valueFormatter);
                    return child.Append(")").ToString();
                }));
            // With no clauses and no non-empty children, an empty string is appended.
            query.Append(string.Join($" {LogicOperator.GetStringValue()} ", conditions));
        }

        protected override object DoClone(object context)
        {
            var clone = (WhereStatement)base.DoClone(context);
            // The clone gets its own cloned Children list and registers it on itself, not on the
            // original.
            clone.Children = (NotifyChangeList<WhereStatement>)Children.Clone(context);
            clone.RegisterSubChange(true, clone.Children, nameof(Children));
            return clone;
        }
    }
}
