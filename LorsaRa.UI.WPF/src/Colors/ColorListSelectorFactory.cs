/*
 * Two factories pass a header text and the list control's Color property to the generic picker
 * factory: "Colors" for ColorList and "RAL" for RALColorList.
 */
namespace LorsaRa.UI.WPF.Colors
{
	public class ColorListSelectorFactory : ColorPickerSelectorFactory<ColorList>
	{
		public ColorListSelectorFactory () : base("Colors", ColorList.ColorProperty)
		{
		}
	}

	public class RALColorListSelectorFactory : ColorPickerSelectorFactory<RALColorList>
	{
		public RALColorListSelectorFactory () : base ("RAL", RALColorList.ColorProperty)
		{
		}
	}
}
