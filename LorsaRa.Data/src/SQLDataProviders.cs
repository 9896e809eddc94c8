/*
 * Lists the supported ADO.NET data providers with fixed numeric values zero to three, each with a
 * display name in its StringValue attribute.
 */
namespace LorsaRa.Data
{
    public enum SQLDataProviders
    {
        [StringValue("Odbc Data Provider")]
        ODBC = 0,

        [StringValue("OleDb Data Provider")]
        OleDB = 1,

        [StringValue("SqlClient Data Provider")]
        SqlClient = 2,

        [StringValue("Microsoft SQL Server Compact Data Provider")]
        MSSqlServerCompact = 3,
    }
}
