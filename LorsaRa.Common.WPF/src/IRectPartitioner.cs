/*
 * Declares a contract for splitting one rectangle into a sequence of rectangles.
 */
namespace LorsaRa.Common.WPF
{
    using System.Collections.Generic;
    using System.Windows;

    public interface IRectPartitioner : ITransformer<Rect>
    {
        IEnumerable<Rect> Partition(Rect region);
    }
}
