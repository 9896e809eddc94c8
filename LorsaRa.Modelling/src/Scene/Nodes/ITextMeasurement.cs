/*
 * Measures text for a font. The defaults, dpi 0 and fontRatio 1, are compiled into each calling
 * site.
 */
using LorsaRa.Math.LinearAlgebra;
using LorsaRa.Modelling.Materials;

namespace LorsaRa.Modelling.Scene.Nodes
{
    public interface ITextMeasurement
    {
        Size2 Measure(string text, string fontFamily, 
                                    double fontSize, FontWeights fontWeight, FontStyles fontStyle,
                      double dpi = 0, double fontRatio = 1);
    }
}
