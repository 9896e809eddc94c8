/*
 * Builds SQL text fragments for the query builder: comparison clauses for WHERE conditions, SQL
 * Server literal text for single values, the display string attached to an enum member, and a
 * check on table names. The WhereClause extension either hands back a raw expression or unpacks
 * the clause's fields into the long CreateComparisonClause overload. That overload picks the
 * operator text through GetStringValue and renders values through the caller's ISQLValueFormatter.
 * FormatSQLValue2 and ValidateTableName work on their own and share no state with the rest.
 */
using LorsaRa.Data.QueryBuilder.Clauses;
using System;
using LorsaRa.Common;
using LorsaRa.Common.Collections;
using C = System.Collections.Generic;
using System.Linq;

namespace LorsaRa.Data.QueryBuilder
{
    public static class Helper
    {
        /// <summary>
        /// Renders "column op right-side", table-qualifying the left column when fromTableName is
        /// given. The right side is the formatted value when value is non-null; otherwise it is
        /// toColumnName, prefixed with toTableName when that is set. For example, fromTableName
        /// "T", fromColumnName "Id", a null value, toTableName "U" and toColumnName "TId" give
        /// "T.Id &lt;op&gt; U.TId", where &lt;op&gt; is the operator's attribute string.
        /// </summary>
        public static String CreateComparisonClause(String fromColumnName,
            Comparison comparisonOperator, ISQLValueFormatter valueFormater,
            Object value, bool processTimePartOfDateTime,
            String fromTableName = null, String toTableName = null, String toColumnName = null,
            Object fromBetweenValue = null, Object toBetweenValue = null)
        {
            // The formatter is checked up front, so a null formatter throws even for clauses that
            // would never format a value, such as IS NULL.
            LorsaRa.Common.ValidationHelper.ValidateNonNullArgument(valueFormater, nameof(valueFormater));

            // Stays empty when the chosen branch has no case for the operator; Between and
            // NotBetween have no case in the null branch, so they return this empty string there.
            string result = "";
            // value is not DBNull
            if ((!TypeHelper.IsNull(value) || !toColumnName.IsNullOrEmpty() ||
                (!TypeHelper.IsNull(toBetweenValue) && !TypeHelper.IsNull(fromBetweenValue))) && value != DBNull.Value)
            {
                // This branch runs when there is something to compare against: a non-null value, a
                // target column, or both between-bounds. A DBNull value always falls to the IS
                // NULL branch, even when a target column is given.
                switch (comparisonOperator)
                {
                    case Comparison.Equals:
                        // A non-null value takes precedence over toColumnName; the cases down to
                        // LessOrEquals repeat this same shape with their own operator string.
                        result = fromTableName.IsNullOrEmpty()
                            ? String.Format("{0} {1} {2}", fromColumnName, Comparison.Equals.GetStringValue(),
                                TypeHelper.IsNull(value)
                                    ? toTableName.IsNullOrEmpty() ? toColumnName : $"{toTableName}.{toColumnName}"
                                    : valueFormater.ToString(value, processTimePartOfDateTime))
                            : String.Format("{0}.{1} {2} {3}", fromTableName, fromColumnName,
                                Comparison.Equals.GetStringValue(),
                                TypeHelper.IsNull(value)
                                    ? toTableName.IsNullOrEmpty() ? toColumnName : $"{toTableName}.{toColumnName}"
                                    : valueFormater.ToString(value, processTimePartOfDateTime));
                        break;
                    case Comparison.NotEquals:
                        result = fromTableName.IsNullOrEmpty()
                            ? String.Format("{0} {1} {2}", fromColumnName, Comparison.NotEquals.GetStringValue(),
                                TypeHelper.IsNull(value)
                                    ? toTableName.IsNullOrEmpty() ? toColumnName : $"{toTableName}.{toColumnName}"
                                    : valueFormater.ToString(value, processTimePartOfDateTime))
                            : String.Format("{0}.{1} {2} {3}", fromTableName, fromColumnName,
                                Comparison.NotEquals.GetStringValue(),
                                TypeHelper.IsNull(value)
                                    ? toTableName.IsNullOrEmpty() ? toColumnName : $"{toTableName}.{toColumnName}"
                                    : valueFormater.ToString(value, processTimePartOfDateTime));
                        break;
                    case Comparison.GreaterThan:
                        result = fromTableName.IsNullOrEmpty()
                            ? String.Format("{0} {1} {2}", fromColumnName, Comparison.GreaterThan.GetStringValue(),
                                TypeHelper.IsNull(value)
                                    ? toTableName.IsNullOrEmpty() ? toColumnName : $"{toTableName}.{toColumnName}"
                                    : valueFormater.ToString(value, processTimePartOfDateTime))
                            : String.Format("{0}.{1} {2} {3}", fromTableName, fromColumnName,
                                Comparison.GreaterThan.GetStringValue(),
                                TypeHelper.IsNull(value)
                                    ? toTableName.IsNullOrEmpty() ? toColumnName : $"{toTableName}.{toColumnName}"
                                    : valueFormater.ToString(value, processTimePartOfDateTime));
                        break;
                    case Comparison.GreaterOrEquals:
                        result = fromTableName.IsNullOrEmpty()
                            ? String.Format("{0} {1} {2}", fromColumnName, Comparison.GreaterOrEquals.GetStringValue(),
                                TypeHelper.IsNull(value)
                                    ? toTableName.IsNullOrEmpty() ? toColumnName : $"{toTableName}.{toColumnName}"
                                    : valueFormater.ToString(value, processTimePartOfDateTime))
                            : String.Format("{0}.{1} {2} {3}", fromTableName, fromColumnName,
                                Comparison.GreaterOrEquals.GetStringValue(),
                                TypeHelper.IsNull(value)
                                    ? toTableName.IsNullOrEmpty() ? toColumnName : $"{toTableName}.{toColumnName}"
                                    : valueFormater.ToString(value, processTimePartOfDateTime));
                        break;
                    case Comparison.LessThan:
                        result = fromTableName.IsNullOrEmpty()
                            ? String.Format("{0} {1} {2}", fromColumnName, Comparison.LessThan.GetStringValue(),
                                TypeHelper.IsNull(value)
                                    ? toTableName.IsNullOrEmpty() ? toColumnName : $"{toTableName}.{toColumnName}"
                                    : valueFormater.ToString(value, processTimePartOfDateTime))
                            : String.Format("{0}.{1} {2} {3}", fromTableName, fromColumnName,
                                Comparison.LessThan.GetStringValue(),
                                TypeHelper.IsNull(value)
                                    ? toTableName.IsNullOrEmpty() ? toColumnName : $"{toTableName}.{toColumnName}"
                                    : valueFormater.ToString(value, processTimePartOfDateTime));
                        break;
                    case Comparison.LessOrEquals:
                        result = fromTableName.IsNullOrEmpty()
                            ? String.Format("{0} {1} {2}", fromColumnName, Comparison.LessOrEquals.GetStringValue(),
                                TypeHelper.IsNull(value)
                                    ? toTableName.IsNullOrEmpty() ? toColumnName : $"{toTableName}.{toColumnName}"
                                    : valueFormater.ToString(value, processTimePartOfDateTime))
                            : String.Format("{0}.{1} {2} {3}", fromTableName, fromColumnName,
                                Comparison.LessOrEquals.GetStringValue(),
                                TypeHelper.IsNull(value)
                                    ? toTableName.IsNullOrEmpty() ? toColumnName : $"{toTableName}.{toColumnName}"
                                    : valueFormater.ToString(value, processTimePartOfDateTime));
                        break;
                    // Like has no column-to-column form: the value is always passed to the
                    // formatter, even when it is null and only toColumnName was set.
                    case Comparison.Like:
                        result = fromTableName.IsNullOrEmpty()
                            ? String.Format("{0} {1} {2}", fromColumnName, Comparison.Like.GetStringValue(),
                                valueFormater.ToString(value, processTimePartOfDateTime))
                            : String.Format("{0}.{1} {2} {3}", fromTableName, fromColumnName,
                                Comparison.Like.GetStringValue(), valueFormater.ToString(value, processTimePartOfDateTime));
                        break;
                    // NotLike is written as a leading NOT before a LIKE test, not through the
                    // operator's attribute string.
                    case Comparison.NotLike:
                        result = fromTableName.IsNullOrEmpty()
                            ? String.Format("NOT {0} LIKE {1}", fromColumnName,
                                valueFormater.ToString(value, processTimePartOfDateTime))
                            : String.Format("NOT {0}.{1} LIKE {2}", fromTableName, fromColumnName,
                                valueFormater.ToString(value, processTimePartOfDateTime));
                        break;
                    // The value is inserted through its own ToString, without the formatter, so
                    // the caller supplies the list text, e.g. "1,2,3" gives "Col <op> (1,2,3)".
                    // The operator here is formatted from the enum member itself, not from
                    // GetStringValue.
                    case Comparison.In:
                        result = fromTableName.IsNullOrEmpty()
                            ? String.Format("{0} {1} ({2})", fromColumnName, Comparison.In, value)
                            : String.Format("{0}.{1} {2} ({3})", fromTableName, fromColumnName, Comparison.In, value);
                        break;
                    // Like In, the list text is taken as given; the operator text comes from the
                    // attribute string.
                    case Comparison.NotIn:
                        result = fromTableName.IsNullOrEmpty()
                            ? String.Format("{0} {1} ({2})", fromColumnName, Comparison.NotIn.GetStringValue(), value)
                            : String.Format("{0}.{1} {2} ({3})", fromTableName, fromColumnName, Comparison.NotIn.GetStringValue(),
                                value);
                        break;
                    // Both operators share one format and read only the two bound values; value is
                    // ignored. This branch is reached with a null value as long as both bounds are
                    // non-null.
                    case Comparison.Between:
                    case Comparison.NotBetween:
                        result = fromTableName.IsNullOrEmpty()
                            ? String.Format("{0} {1} {2} AND {3}", fromColumnName,
                                comparisonOperator.GetStringValue(),
                                valueFormater.ToString(fromBetweenValue, processTimePartOfDateTime),
                                valueFormater.ToString(toBetweenValue, processTimePartOfDateTime))
                            : String.Format("{0}.{1} {2} {3} AND {4}", fromTableName, fromColumnName,
                                comparisonOperator.GetStringValue(),
                                valueFormater.ToString(fromBetweenValue, processTimePartOfDateTime),
                                valueFormater.ToString(toBetweenValue, processTimePartOfDateTime));
                        break;
                }
            }
            else
            {
                // Reached when value is null or DBNull and there is neither a target column nor a
                // full pair of bounds.
                switch (comparisonOperator)
                {
                    case Comparison.Equals:
                        result = fromTableName.IsNullOrEmpty()
                            ? String.Format("{0} IS NULL", fromColumnName)
                            : String.Format("{0}.{1} IS NULL", fromTableName, fromColumnName);
                        break;
                    case Comparison.NotEquals:
                        // Negation is expressed as a leading NOT before the IS NULL test.
                        result = fromTableName.IsNullOrEmpty()
                            ? String.Format("NOT {0} IS NULL", fromColumnName)
                            : String.Format("NOT {0}.{1} IS NULL", fromTableName, fromColumnName);
                        break;
                    case Comparison.Like:
                    case Comparison.NotLike:
                    case Comparison.GreaterThan:
                    case Comparison.GreaterOrEquals:
                    case Comparison.LessThan:
                    case Comparison.LessOrEquals:
                    case Comparison.In:
                    case Comparison.NotIn:
                        // Operators with no meaning against NULL throw, so a missing value is
                        // reported instead of producing an invalid clause.
                        throw new InvalidOperationException(@"Cannot use comparison operator " + comparisonOperator.ToString() + @" for NULL values.");
                }
            }

            return result;
        }

        /// <summary>
        /// Produces SQL Server literal text for one value, dispatching on the short name of its
        /// runtime type. A string has its single quotes doubled and is wrapped in quotes, so
        /// O'Brien becomes 'O''Brien'. A Boolean becomes 1 or 0.
        /// </summary>
        public static string FormatSQLValue2(object value, 
            IFormatProvider formatProvider,
            bool processTimePartOfDateTime)
        {
            LorsaRa.Common.ValidationHelper.ValidateNonNullArgument(formatProvider, nameof(formatProvider));
            // only for SQL Server

            string result = String.Empty;
            // DBNull is also matched by type name below and gives the same NULL text.
            if (TypeHelper.IsNull(value))
            {
                result = "NULL";
            }
            else
            {
                switch (value.GetType().Name)
                {
                    case nameof(String):
                        result = String.Format("'{0}'", ((System.String)value).Replace("'", "''")).ToString(formatProvider);
                        break;
                    case nameof(DateTime):
                        DateTime dt = (DateTime)value;
                        // With the flag set, all seven parts down to milliseconds are emitted;
                        // without it, only year, month and day are kept and the time of day is
                        // dropped.
                        if (processTimePartOfDateTime)
                            result = String.Format("DATETIMEFROMPARTS({0},{1},{2},{3},{4},{5},{6})", dt.Year, dt.Month, dt.Day, dt.Hour, dt.Minute, dt.Second, dt.Millisecond);
                        else
                            result = String.Format("DATEFROMPARTS({0},{1},{2})", dt.Year, dt.Month, dt.Day);
                        break;
                    case nameof(DBNull):
                        result = "NULL";
                        break;
                    case nameof(Boolean):
                        result = ((Boolean)value) ? "1" : "0";
                        break;
                    default:
                        // Numbers and other IFormattable values use formatProvider, so 1.5 comes
                        // out as 1.5 under the invariant culture but as 1,5 under a culture with a
                        // comma decimal separator.
                        result = (value is IFormattable)
                                   ? ((IFormattable)value).ToString(null, formatProvider)
                                   : value.ToString();
                        break;
                }
            }

            return result;
        }

        /// <summary>
        /// A non-empty WhereExpression is returned verbatim and every other field of the clause is
        /// ignored; otherwise the clause's fields are passed positionally to the long overload.
        /// </summary>
        public static String CreateComparisonClause(this WhereClause whereClause, ISQLValueFormatter valueFormatter)
        {
            ValidationHelper.ValidateNonNullArgument(whereClause, nameof(whereClause));
            ValidationHelper.ValidateNonNullArgument(valueFormatter, nameof(valueFormatter));

            if (whereClause.WhereExpression.IsNullOrEmpty())
                return CreateComparisonClause(whereClause.FromColumnName, whereClause.ComparisonOperator, valueFormatter, whereClause.Value, whereClause.ProcessTimePartOfDateTimeValue, whereClause.FromTableName, whereClause.ToTableName, whereClause.ToColumnName, whereClause.FromBetweenValue, whereClause.ToBetweenValue);
            else
                return whereClause.WhereExpression;
        }

        /// <summary>
        /// Reads the StringValueAttribute on the enum member's field. The result is null when the
        /// member has no such attribute, or when the value is not a single named member, because
        /// ToString then yields digits or a combined list and GetField finds no field.
        /// </summary>
        public static string GetStringValue(this Enum value)
        {
            var field = value.GetType().GetField(value.ToString());
            var attribute = field?.GetCustomAttributes(typeof(StringValueAttribute), false).FirstOrDefault() as StringValueAttribute;
            return attribute?.StringValue;
        }

        /// <summary>
        /// Only names containing a space are rejected; other characters pass. In the message, a
        /// name longer than 50 characters is cut to its first 47 plus "...", so a 60-character name
        /// shows as 50 characters.
        /// </summary>
        public static void ValidateTableName(this string tableName)
        {
            if (tableName.Contains(' '))
            {
                if (tableName.Length > 50)
                {
                    tableName = tableName.Substring(0, 47) + "...";
                }
                throw new ArgumentException($"{tableName} is not valid table name");
            }
        }
    }
}
