/*
 * Axes canvas whose InitializeAxes override deliberately does nothing.
 */
namespace LorsaRa.Math.WPF;

public class UnitializedGraphCanvasAxes : GraphCanvasAxes
{
    protected override void InitializeAxes() { /* Voliuntarily empty */ }
}
