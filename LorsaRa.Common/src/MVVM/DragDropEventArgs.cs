/*
 * Drag-and-drop event data: the payload, the operation, the source and original source objects,
 * and the pointer position as two doubles.
 */
using System;

namespace LorsaRa.Common.MVVM
{
    public class DragDropEventArgs : EventArgs
    {
        public DragDropEventArgs(DataContainer data, DragDropOperation operation, object source, object originalSource, double pointX, double pointY)
        {
            Data = data;
            Operation = operation;
            Source = source;
            OriginalSource = originalSource;
            PointX = pointX;
            PointY = pointY;
        }

        public DataContainer Data { get; private set; }
        /// <summary>
        /// The only property with a public setter, so a handler can change the operation after
        /// construction.
        /// </summary>
        public DragDropOperation Operation { get; set; }
        public object Source { get; private set; }
        public object OriginalSource { get; private set; }
        public double PointX { get; private set; }
        public double PointY { get; private set; }
    }
}
