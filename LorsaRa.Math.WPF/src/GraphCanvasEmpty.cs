/*
 * Graph canvas whose item creation and per-item range update overrides both do nothing.
 */
using System.Windows;

namespace LorsaRa.Math.WPF;

public class GraphCanvasEmpty : GraphCanvas
{
    protected override void DoCreateItems() { /* Voliuntarily empty */}
    protected override void UpdateRange(UIElement item) { /* Voliuntarily empty */}
}
