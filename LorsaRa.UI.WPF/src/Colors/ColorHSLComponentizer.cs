/*
 * Sets up an HSL editor with four components, H, HDeg, S and L, in the order the HSL converter
 * indexes them. HasDependentComponents is on because H and HDeg are alternative hue inputs, so
 * editing one must refresh the other.
 */
using LorsaRa.Common.Colors;

namespace LorsaRa.UI.WPF.Colors
{
	public class ColorHSLComponentizer : ColorComponentizer
	{
		public ColorHSLComponentizer ()
		{
			Header = "HSL";
			HasDependentComponents = true;
			var colorComponents = new ColorComponentCollection (4);
			colorComponents.Add (new ColorComponent (ColorHSL.HComponent, null));
			colorComponents.Add (new ColorComponent (ColorHSL.HDegComponent, null));
			colorComponents.Add (new ColorComponent (ColorHSL.SComponent, null));
			colorComponents.Add (new ColorComponent (ColorHSL.LComponent, null));
			ColorComponents = colorComponents;
			ColorComponentsConverter = new ColorHSLComponentsConverter ();
		}
	}
}
