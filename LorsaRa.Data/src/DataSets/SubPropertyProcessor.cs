/*
 * Builds one value by running several child processors over the same row and returns it from
 * ReadData as this property processor's data. Init passes the table to the base class and then to
 * each child, so Init must run before any row is read.
 */
using System;
using System.Data;
using System.Linq;

namespace LorsaRa.Data.DataSets
{
    public class SubPropertyProcessor : PropertyDataSetProcessor
    {
        private IDataSetProcessor[] _propertyProcessors;
        private string[] _propertyColumnNames;

        public SubPropertyProcessor(string[] propertyColumnNames, IDataSetProcessor[] propertyProcessors)
        {
            _propertyColumnNames = propertyColumnNames;
            _propertyProcessors = propertyProcessors;
        }

        public SubPropertyProcessor(params IDataSetProcessorWithColumnName[] propertyProcessors)
        {
            // Column names are taken from the children in order, so they line up with the
            // processors array.
            _propertyColumnNames = propertyProcessors.Select(p => p.ColumnName).ToArray();
            _propertyProcessors = propertyProcessors;
        }

        public override void Init(System.Data.DataTable table)
        {
            base.Init(table);

            foreach (var p in _propertyProcessors)
                p.Init(table);
        }

        protected override object ReadData(System.Data.DataRow row)
        {
            // If the table has none of the listed columns, null is returned and no child runs.
            if (_propertyColumnNames.Any(name => row.Table.Columns.Contains(name)) == false)
                return null;

            // The item starts null and is passed by reference through each child in turn, so any
            // child may create or replace it.
            object item = null;

            foreach (var p in _propertyProcessors)
            {
                p.Process(row, ref item);
            }

            return item;
        }
    }
}
