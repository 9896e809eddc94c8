namespace LorsaRa.Data.QueryBuilder.Clauses
{
}
