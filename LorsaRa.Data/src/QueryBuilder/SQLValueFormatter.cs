using System;
using System.Collections.Generic;
using System.Linq;

namespace LorsaRa.Data.QueryBuilder
{
    /// <summary>
    /// Puts each value into Parameters and writes its name (@p0, @p1...) into the SQL text. An equal
    /// value reuses its parameter, so rebuilding a query keeps the names.
    /// </summary>
    public class SQLValueFormatter : ISQLValueFormatter
    {
        public SQLValueFormatter(IFormatProvider formatProvider)
        {
            FormatProvider = formatProvider;
        }

        public IFormatProvider FormatProvider { get; }

        public IDictionary<string, object> Parameters { get; } = new Dictionary<string, object>();

        public string ToString(object value, bool processTimePartOfDateTime)
        {
            if (value == null || value is DBNull)
                return "NULL";

            if (value is DateTime dateTime && !processTimePartOfDateTime)
                value = dateTime.Date;

            var name = Parameters.FirstOrDefault(p => p.Value.Equals(value)).Key;
            if (name == null)
                Parameters.Add(name = "@p" + Parameters.Count, value);

            return name;
        }
    }
}
