/*
 * Exports a project as a sectioned text file with the ".TalratixS.txt" extension; opening such
 * files is not supported. DoSave writes a "[Hlavicka]" header from the project name and supplier
 * name. It then passes each item from ItemsForExcelExport to WriteProduct, sharing one counter by
 * reference, and WriteProduct writes a numbered "[P<n>]" section.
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
	public class TalratixCalculatorFacotry : FileDocumentFactory
	{
		public TalratixCalculatorFacotry() :
			base(
				null,
				null,
				null,
				new[]
				{
					new DocumentType(ResourceValue<string>.GetValue("TalratixCalculatorFile"), ".TalratixS.txt")
				})
		{ }

		// Export only: the factory offers no type to open.
		protected override IDocument DoOpen(Stream fileStream, ref bool readOnly) => throw new System.NotSupportedException();

		protected override void DoSave(IDocument document, Stream fileStream)
		{
			var project = document.Data as CalreLor.Core.Project.Project;

			// Disposing the writer flushes it and, by default, also closes fileStream.
			using (var writer = new StreamWriter(fileStream, Encoding.Default))
			{
				writer.WriteLine("[Hlavicka]");
				writer.WriteLine("Typ={0}", "S");
				writer.WriteLine("Akce={0}", project.Name.Current);
				writer.WriteLine("Autor={0}", (project.Supplier as LorsaRa.Data.Company).Name.CurrentOrDefault());
				writer.WriteLine("Oznaceni={0}", project.Name.Current);
				writer.WriteLine("Poznamka={0}", "CalreLor export");

				// The counter advances only when a section is written, so numbers stay
				// consecutive: if the second of three items lacks a catalogue number, the sections
				// are P1 and P2.
				int index = 1;

				// With no current enclosure items, the file contains only the header.
				if(project.EnclosureItems.Current != null)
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

			// A product without a catalogue number is left out of the file entirely.
			if (!string.IsNullOrEmpty(catalogueNumber))
			{
				sw.WriteLine("[P{0}]", index++);
				sw.WriteLine("OBJC={0}", catalogueNumber);
				sw.WriteLine("Nazev={0}", product.Name.Current);
				sw.WriteLine("Mnozstvi={0}", quantity);
			}

		}
	}
}
