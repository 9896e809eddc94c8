/*
 * Exports the project's items as a tab-separated ".txt" file; opening such files is not supported.
 * Each item becomes one line with a running index, catalogue number, name, quantity, power loss
 * and weight, written by WriteProduct with a counter shared by reference.
 */
using System.IO;
using System.Text;

using LorsaRa.Common;
using LorsaRa.Common.Collections;
using LorsaRa.Common.Documents;
using LorsaRa.Products;
using static LorsaRa.Common.Collections.Helper;

using Helper = CalreLor.Core.Helper;

namespace CalreLor.Core.Documents
{
	public class TxtExportFactory : FileDocumentFactory
	{
		public TxtExportFactory() :
			base(
				null,
				null,
				null,
				new[]
				{
					new DocumentType(
						ResourceValue<string>.GetValue("TxtFile"),
						".txt")
				}
				)
		{ }
		// Export only: the factory offers no type to open.
		protected override IDocument DoOpen(Stream fileStream, ref bool readOnly) => throw new System.NotSupportedException();

		protected override void DoSave(IDocument document, Stream fileStream)
		{
			var project = document.Data as CalreLor.Core.Project.Project;

			using (var writer = new StreamWriter(fileStream, Encoding.Default))
			{
				// The index starts at 1 and grows by one for every line written.
				int index = 1;

				// With no current enclosure items, the file is empty.
				if (project.EnclosureItems.Current != null)
				{
					foreach (var item in project.EnclosureItems.Current.ItemsForExcelExport)
					{
						WriteProduct(writer, item.Item, item.Quantity, ref index);
					}
				}
			}
		}

		private void WriteProduct(StreamWriter sw, Product product, double quantity, ref int index)
		{
			string catalogueNumber = product.Value<string>(Helper.CatalogNumberProperty);
			string powerLossString, weightString;

			// Power loss and weight are formatted with one decimal and a unit, e.g. 12.345 becomes
			// "12.3 W". F1 uses the current culture's decimal separator.
			var powerLoss = product.Value<double>(Helper.PowerLossProperty);
			powerLossString = powerLoss.ToString("F1") + " W";

			var weight = product.Value<double>(LorsaRa.Products.Helper.WeightProperty);
			weightString = weight.ToString("F1") + " Kg";


			// Unlike the calculator export, a product without a catalogue number still gets a line
			// with an empty second column, and the index still advances.
			if (!string.IsNullOrEmpty(catalogueNumber))
			{
				sw.WriteLine("{0}\t{1}\t{2}\t{3}\t{4}\t{5}",
					index++, catalogueNumber, product.Name.CurrentOrDefault(), quantity, powerLossString, weightString);
			}
			else
			{
				sw.WriteLine("{0}\t{1}\t{2}\t{3}\t{4}\t{5}",
					index++, string.Empty, product.Name.CurrentOrDefault(), quantity, powerLossString, weightString);
			}
		}
	}
}
