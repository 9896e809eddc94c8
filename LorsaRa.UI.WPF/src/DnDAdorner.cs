/*
 * Draws over an element in one of two ways: an outline of the whole element for Inside, or one
 * edge line for a side placement.
 */
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;

namespace LorsaRa.UI.WPF
{
	/// <summary>Marks where a dragged item would be dropped: around the element or at one of its sides.</summary>
	public class DnDAdorner : Adorner
	{
		public enum Placement
		{
			Inside,
			Left,
			Top,
			Right,
			Bottom,
		}

		/// <summary>
		/// Fixed at construction; showing another placement needs a new adorner.
		/// </summary>
		private readonly Placement _placement;

		public DnDAdorner(UIElement adornedElement, Placement placement)
			: base(adornedElement)
		{
			_placement = placement;
			// Not hit-testable, so mouse and drag input reach the element underneath.
			IsHitTestVisible = false;
		}

		public Pen Pen { get; set; } = new Pen(SystemColors.HighlightBrush, 2);

		protected override void OnRender(DrawingContext drawingContext)
		{
			// Local coordinates of the adorned element, from (0,0) to its render size.
			Rect r = new Rect(AdornedElement.RenderSize);
			switch (_placement)
			{
				case Placement.Inside: drawingContext.DrawRectangle(null, Pen, r); break;
				case Placement.Left: drawingContext.DrawLine(Pen, r.TopLeft, r.BottomLeft); break;
				case Placement.Top: drawingContext.DrawLine(Pen, r.TopLeft, r.TopRight); break;
				case Placement.Right: drawingContext.DrawLine(Pen, r.TopRight, r.BottomRight); break;
				case Placement.Bottom: drawingContext.DrawLine(Pen, r.BottomLeft, r.BottomRight); break;
			}
		}
	}
}
