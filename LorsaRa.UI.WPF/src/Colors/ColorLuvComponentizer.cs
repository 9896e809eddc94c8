/*
 * Sets up a CIE Luv editor with five components: L, u and v, then Cuv and HuvDeg, in the order the
 * Luv converter indexes them. HasDependentComponents is on because the u/v pair and the Cuv/HuvDeg
 * pair are alternative inputs, so editing one pair must refresh the other.
 */
using LorsaRa.Common.Colors;

namespace LorsaRa.UI.WPF.Colors
{
	public class ColorLuvComponentizer : ColorComponentizer
	{
		public ColorLuvComponentizer ()
		{
			Header = "L uv/Ch";
			HasDependentComponents = true;
			var colorComponents = new ColorComponentCollection (5);
			colorComponents.Add (new ColorComponent (ColorLuv.CIE_LComponent, null));
			colorComponents.Add (new ColorComponent (ColorLuv.CIE_uComponent, null));
			colorComponents.Add (new ColorComponent (ColorLuv.CIE_vComponent, null));
			colorComponents.Add (new ColorComponent (ColorLuv.CIE_CuvComponent, null));
			colorComponents.Add (new ColorComponent (ColorLuv.CIE_HuvDegComponent, null));
			ColorComponents = colorComponents;
			ColorComponentsConverter = new ColorLuvComponentsConverter ();
		}
	}
}
