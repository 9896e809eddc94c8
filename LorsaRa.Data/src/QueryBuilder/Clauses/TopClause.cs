/*
 * Describes a TOP limit as a quantity plus a unit, records or percent, with value equality on both
 * parts.
 */
namespace LorsaRa.Data.QueryBuilder.Clauses
{
    public struct TopClause
    {
        /// <summary>
        /// Default is quantity 100 with unit Percent.
        /// </summary>
        public static TopClause Default = new TopClause(100, TopUnit.Percent);

        private TopUnit _unit;
        private int _quantity;

        /// <summary>
        /// A quantity alone means records: TopClause(10) equals new TopClause(10, TopUnit.Records).
        /// </summary>
        public TopClause(int quantity)
        {
            _quantity = quantity;
            _unit = TopUnit.Records;
        }

        public TopClause(int quantity, TopUnit unit)
        {
            _quantity = quantity;
            _unit = unit;
        }

        public static bool operator ==(TopClause tp1, TopClause tp2)
        {
            // Both parts must match, so 10 Records and 10 Percent are unequal.
            return tp1.Quantity == tp2.Quantity && tp1.Unit == tp2.Unit;
        }

        public static bool operator !=(TopClause tp1, TopClause tp2)
        {
            return !(tp1 == tp2);
        }

        public TopUnit Unit
        {
            get
            {
                return _unit;
            }
        }

        public int Quantity
        {
            get
            {
                return _quantity;
            }
        }
    } 
}
