/*
 * Fills the inherited Colors list with the fixed RGB values below, in table order.
 */
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Media;

namespace LorsaRa.UI.WPF.Colors
{
	/// <summary>A colour list of common RAL classic colours (approximate sRGB values), by RAL number.</summary>
	public class RALColorList : ColorList
	{
		/// <summary>
		/// Each entry packs red, green and blue as 0xRRGGBB; the trailing comment is its RAL
		/// number.
		/// </summary>
		private static readonly uint[] s_ral =
		{
			0xF3DA0B /*1021*/, 0xF7B500 /*1023*/, 0xF44611 /*2004*/, 0xAF2B1E /*3000*/, 0xCC0605 /*3020*/,
			0x0E294B /*5010*/, 0x3B83BD /*5012*/, 0x2271B3 /*5015*/, 0x2F4538 /*6005*/, 0x57A639 /*6018*/,
			0x20603D /*6029*/, 0x8A9597 /*7001*/, 0x293133 /*7016*/, 0x23282B /*7021*/, 0x8B8C7A /*7030*/,
			0xB8B799 /*7032*/, 0xD7D7D7 /*7035*/, 0xB5B8B1 /*7038*/, 0x9DA1AA /*7040*/, 0x45322E /*8017*/,
			0x0A0A0A /*9005*/, 0xA5A5A5 /*9006*/, 0x8F8F8F /*9007*/, 0xFFFFFF /*9010*/, 0x1C1C1C /*9011*/,
			0xF6F6F6 /*9016*/,
		};

		public RALColorList()
		{
			// Shifts bring red (bits 16-23) and green (bits 8-15) down, and the byte cast keeps
			// the low 8 bits; for example, 0x123456 gives 0x12, 0x34, 0x56.
			Colors = new ObservableCollection<Color>(s_ral.Select(c => Color.FromRgb((byte)(c >> 16), (byte)(c >> 8), (byte)c)));
		}
	}
}
