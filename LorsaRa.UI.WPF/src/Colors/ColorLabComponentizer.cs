/*
 * Sets up a CIE Lab editor with five components: L, a and b, then Cab and HabDeg, in the order the
 * Lab converter indexes them. HasDependentComponents is on because the a/b pair and the Cab/HabDeg
 * pair are alternative inputs, so editing one pair must refresh the other.
 */
using LorsaRa.Common.Colors;

namespace LorsaRa.UI.WPF.Colors
{
	public class ColorLabComponentizer : ColorComponentizer
	{
		public ColorLabComponentizer ()
		{
			Header = "L ab/Ch";
			HasDependentComponents = true;
			var colorComponents = new ColorComponentCollection (5);
			colorComponents.Add (new ColorComponent (ColorLab.CIE_LComponent, null));
			colorComponents.Add (new ColorComponent (ColorLab.CIE_aComponent, null));
			colorComponents.Add (new ColorComponent (ColorLab.CIE_bComponent, null));
			colorComponents.Add (new ColorComponent (ColorLab.CIE_CabComponent, null));
			colorComponents.Add (new ColorComponent (ColorLab.CIE_HabDegComponent, null));
			ColorComponents = colorComponents;
			ColorComponentsConverter = new ColorLabComponentsConverter ();
		}
	}
}
