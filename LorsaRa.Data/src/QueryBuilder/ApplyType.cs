/*
 * Lists the SQL APPLY operators, each with its keyword text in a StringValue attribute.
 */
namespace LorsaRa.Data.QueryBuilder
{
    public enum ApplyType
    { 
        [StringValue("CROSS APPLY")]
        CrossApply,

        [StringValue("OUTER APPLY")]
        OuterApply
    }
}
