/*
 * Read-only bundle of a drag payload with an optional item and index, which default to null and
 * -1.
 */
using System;

namespace LorsaRa.Common.MVVM
{
    public class DragDropData
    {
        public DragDropData(DataContainer data, object item = null, int index = -1)
        {
            Data = data;
            Item = item;
            Index = index;
        }
        public DataContainer Data { get; private set; }
        public object Item { get; private set; }
        public int Index { get; private set; }
    }
}
