/*
 * Measures the size of text, either from a whole text node or from a string with its material;
 * when dpi is not given it defaults to zero.
 */
using LorsaRa.Math.LinearAlgebra;
using LorsaRa.Modelling.Scene.Materials;

namespace LorsaRa.Modelling.Scene.Nodes
{
    // ---------------------------------------------------------

    public interface ITextMeasurement<V> where V : struct, IVector<V, double> 
    {
        Size2 Measure(TextNode<V> textNode, double dpi = 0.0);
        Size2 Measure(string text, TextMaterial<V> material, double dpi = 0.0);
    }
}
