/*
 * Checks that QueryBuilder writes each WHERE value as a numbered parameter, @p0 then @p1 in clause
 * order, and that its SQLValueFormatter holds those values by name.
 */
using System;
using System.Globalization;
using LorsaRa.Data.QueryBuilder;
using LorsaRa.Data.QueryBuilder.Clauses;
using Microsoft.VisualStudio.TestTools.UnitTesting;

namespace CalreLor.Tests.Data
{
    [TestClass]
    public class QueryBuilderTests
    {
        [TestMethod]
        public void WhereValuesAreWrittenAsParameters()
        {
            var formatter = new SQLValueFormatter(CultureInfo.InvariantCulture);
            var builder = new QueryBuilder(formatter);
            builder.SelectColumns("Id", "Name");
            builder.SelectFromTable("Products", "p");
            // Quote, semicolon and comment marker must appear only among the parameters, never in
            // the query text.
            builder.AddWhere(new WhereClause("p", "Name", Comparison.Equals, "O'Brien; --", false));
            builder.AddWhere(new WhereClause("p", "Created", Comparison.GreaterOrEquals, new DateTime(2020, 5, 6, 7, 8, 9), false));
            builder.SetOrderBy(new OrderByClause("Name"));

            Assert.AreEqual("\nSELECT \nId,\nName \nFROM \nProducts AS p \nWHERE p.Name = @p0 AND p.Created >= @p1\nORDER BY Name ASC ", builder.Query);
            Assert.AreEqual(2, formatter.Parameters.Count);
            Assert.AreEqual("O'Brien; --", formatter.Parameters["@p0"]);
            // The clause's time, 07:08:09, is expected to be dropped, leaving the date.
            Assert.AreEqual(new DateTime(2020, 5, 6), formatter.Parameters["@p1"]);
        }
    }
}
