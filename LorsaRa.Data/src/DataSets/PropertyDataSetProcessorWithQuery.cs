/*
 * Sets one property of an item from a query result rather than from the row. DoProcess passes the
 * primary key and QueryResult, read as a DataSet, to QueryResultFunc, runs the optional
 * ValueConverter, and assigns the value to the property named by PropertyName.
 */
using System;
using System.ComponentModel;
using System.Data;

namespace LorsaRa.Data.DataSets
{
    public class PropertyDataSetProcessorWithQuery : PropertyDataSetProcessor, IDataSetProcessorWithQuery
    {
        private string _query;

        #region IDataSetProcessorWithQuery Members

        public string Query
        {
            get
            {
                // The check only runs when QueryResultFunc is unset, and then a null or empty
                // stored query throws.
                if (QueryResultFunc == null)
                    if (_query == null || _query == string.Empty)
                        throw new InvalidOperationException("Query is not defined.");

                // GetQueryFunc takes precedence over the stored query, so with PrimaryKey 5 the
                // result is whatever GetQueryFunc(5) returns.
                if (this.GetQueryFunc != null)
                {
                    return this.GetQueryFunc.Invoke(this.PrimaryKey);
                }

                return _query;
            }
            set { _query = value; }
        }

        /// <summary>
        /// Delegate to provide query with data query.
        /// </summary>
        public Func<decimal, string> GetQueryFunc { get; set; }

        public object QueryResult { get; set; }

        public Func<Decimal, DataSet, object> QueryResultFunc { get; set; }

        public string NameOfColumnWithPrimaryKey { get; set; }

        public Decimal PrimaryKey { get; set; }

        #endregion


        protected override DataSetProcessorResult DoProcess(object data, ref object item)
        {
            try
            {
                // The incoming data value is discarded and replaced. If QueryResult is not a
                // DataSet, null is passed in its place.
                data = QueryResultFunc.Invoke(this.PrimaryKey, QueryResult as DataSet);

                PropertyDescriptor member = TypeDescriptor.GetProperties(item)[this.PropertyName];

                if (ValueConverter != null)
                    data = ValueConverter.Invoke(data);

                member.SetValue(item, data);
            }
            catch
            {
                // Any exception reports the item as not changed instead of propagating. This
                // includes an unset QueryResultFunc, or a property name the item lacks, which
                // leaves member null.
                return DataSetProcessorResult.ItemNotChanged;
            }

            return DataSetProcessorResult.ItemChanged;
        }
    }
}
