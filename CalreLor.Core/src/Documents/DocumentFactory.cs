/*
 * Opens and saves project documents as XML packages with the ".talratix" extension, and builds WPF
 * reports for them. Reader setup is added on the first open and writer setup runs on the first
 * save; each is guarded by a flag, so it happens once per factory instance. When a changed project
 * is saved, each enclosure item's cabinet is stamped with the current time before the base class
 * writes the package. OnSaveEnd then adds a thumbnail part. After the base save returns,
 * SupressIdRegeneration(false) is called on the project.
 */
using System;
using System.IO;
using System.IO.Packaging;

using LorsaRa.Products;
using System.Drawing;
using System.Drawing.Imaging;

using LorsaRa.Common;
using LorsaRa.Common.Collections;
using LorsaRa.Common.Documents;
using LorsaRa.Common.XML;
using LorsaRa.Data;
using LorsaRa.Math;
using LorsaRa.Modelling;
using LorsaRa.Modelling.Materials;
using LorsaRa.Modelling.WPF;
using LorsaRa.UI.WPF.Reports;

using Helper = CalreLor.Core.Helper;
using Company = LorsaRa.Data.Company;

namespace CalreLor.Core.Documents
{
	// ReSharper disable once ClassNeverInstantiated.Global
	public class DocumentFactory : XMLOpcDocumentFactory
	{
		public const string FileExtension = ".talratix";

		/// <summary>
		/// The base class gets a delegate that wraps a freshly initialized project in a document,
		/// together with the type name and extension.
		/// </summary>
		public DocumentFactory() :
			base(
				() => new Document<Project.Project>(Project.Project.CreateInitialized()),
				new DocumentType("CalreLor project", FileExtension))
		{ }

		/// <summary>
		/// The template selector needs the report settings to be ReportSettingsData and returns no
		/// template otherwise. Each supported TemplateType maps to a XAML file under the
		/// application folder.
		/// </summary>
		public LorsaRa.UI.WPF.Reports.Report CreateReport(IDocument document)
		{
			return new LorsaRa.UI.WPF.Reports.Report(
				r =>
				{
					var reportSettingsData = r.ReportSettings as Report.ReportSettingsData;

					if (TypeHelper.IsNull(reportSettingsData))
						return null;

					// The name stays empty when TemplateType matches neither case, and the
					// selector then returns null.
					string reportTemplateFileName = string.Empty;

					switch (reportSettingsData.TemplateType)
					{
						case Report.ReportTemplateType.Documentation:
							reportTemplateFileName = @"Report/ProjectTemplate.xaml";
							break;

						case Report.ReportTemplateType.TypeLabel:
							reportTemplateFileName = @"Report/TypeLabelTemplate.xaml";
							break;
					}

					// For example, Documentation resolves to an absolute URI for
					// "Report/ProjectTemplate.xaml" inside ApplicationInfo.Instance.Folder.
					if (string.IsNullOrEmpty(reportTemplateFileName))
						return null;
					else
						return ReportTemplate.Load(new Uri(Path.Combine(ApplicationInfo.Instance.Folder, reportTemplateFileName), UriKind.Absolute));
				})
			{
				// The selector above reads this settings object back as r.ReportSettings.
				ReportSettings = (document.Data as Project.Project).ReportSettings,
				DataContext = document
			};
		}

		protected override IDocument DoOpen(Stream stream, ref Boolean readOnly)
		{
			// InitReader is added to the reader's initializer list only on the first open, so
			// repeated opens don't add it twice.
			if (!_readerInitialized)
			{
				Reader.Initializators.Add(InitReader);

				_readerInitialized = true;
			}

			return base.DoOpen(stream, ref readOnly);
		}

		protected override void DoSave(IDocument document, Stream fileStream)
		{
			// Running InitWriter again would register the serializers a second time and replace
			// BinaryDataStream.
			if (!_writerInitialized)
			{
				InitWriter();

				_writerInitialized = true;
			}

			// The stamp is set before base.DoSave so that it is written into the package.
			// Unchanged documents keep their stored production dates.
			if (document.Data is Project.Project project && document.IsChanged)
			{
				foreach (var item in project.EnclosureItems)
				{
					item.Cabinet.SetValueFast(Helper.ProductionDateProperty, DateTime.Now);
				}
			}

			base.DoSave(document, fileStream);

			// This runs after the package has been written, and for every project whether or not
			// it changed.
			if (document.Data is Project.Project projectId)
			{
				projectId.SupressIdRegeneration(false);
			}
			
		}

		/// <inheritdoc/>
		protected override void OnSaveEnd(Package package, IDocument document)
		{
			base.OnSaveEnd(package, document);

			// SaveThumbnail skips a null Thumbnail.
			SaveThumbnail(package, (document.Data as Project.Project).Thumbnail);
		}

		private void SaveThumbnail(Package package, Bitmap bitmap)
		{
			if (bitmap == null)
				return;

			// A failure while writing the thumbnail is logged and swallowed, so the save goes on
			// without it.
			try
			{
				// The part goes at "/Thumbnail.bmp" with an octet-stream content type and the
				// factory's Compression setting.
				using (var stream = package.CreatePart(new Uri("/Thumbnail.bmp", UriKind.Relative), System.Net.Mime.MediaTypeNames.Application.Octet, Compression).GetStream())
				{
					bitmap.Save(stream, ImageFormat.Bmp);
				}
			}
			catch (Exception e)
			{
				ApplicationLog.Instance.AddException(e);
			}
		}

		private void InitWriter()
		{
			// The writer gets serializers from each library in turn, from the common layers up to
			// this project's Helper.
			LorsaRa.Common.Helper.AddXMLSerializators(Writer);
			LorsaRa.Common.Helper.AddXMLBasicTypeSerializators(Writer);

			LorsaRa.Common.WPF.Helper.AddXMLSerializators(Writer);
			LorsaRa.Math.Helper.AddXMLSerializators(Writer);

			LorsaRa.Modelling.Helper.AddXMLSerializators(Writer);
			LorsaRa.Modelling.WPF.Helper.AddXMLSerializators(Writer);

			Core.Helper.AddXmlSerializators(Writer);

			// CurveDashStyle values are compared with Equals.
			Writer.EqualityComparers[typeof(LorsaRa.Modelling.Materials.CurveDashStyle)] = (a, b) => a.Equals(b);
			// The writer gets a new memory stream for its binary data.
			Writer.BinaryDataStream = new MemoryStream();
		}

		/// <summary>
		/// Each registration receives reader.Version along with the activator and parser tables it
		/// fills.
		/// </summary>
		private static void InitReader(IReader reader)
		{
			LorsaRa.Common.Helper.AddXMLBasicTypeDeserializators(reader.Version, reader.Activators, reader.XmlParsers);
			LorsaRa.Common.Helper.AddXMLActivators(reader.Version, reader.Activators, reader.XmlParsers);

			LorsaRa.Common.WPF.Helper.AddXMLActivators(reader.Version, reader.Activators, reader.XmlParsers);
			LorsaRa.Data.Helper.AddXMLActivators(reader.Version, reader.Activators, reader.XmlParsers);
			LorsaRa.Math.Helper.AddXMLActivators(reader.Version, reader.Activators, reader.XmlParsers);
			LorsaRa.Modelling.Helper.AddXMLActivators(reader.Version, reader.Activators, reader.XmlParsers);
			LorsaRa.Modelling.WPF.Helper.AddXMLActivators(reader.Version, reader.Activators, reader.XmlParsers);

			LorsaRa.Products.Helper.AddXMLActivators(reader.Version, reader.Activators, reader.XmlParsers);
			Core.Helper.AddXmlActivators(reader);

			// One activator is shared under two type-name keys, so a file whose document is
			// recorded under either name loads as Document<Project>.
			Document<Project.Project>.Activator documentActivator = new Document<Project.Project>.Activator();

			reader.Activators[typeof(Document<Project.Project>).ToString()] = documentActivator;
			reader.Activators["LorsaRa.UI.WPF.Documents.UIDocument`1[CalreLor.Core.Project.Project]"] = documentActivator;

			reader.Activators[typeof(Project.Project).ToString()] = new Project.Project.Activator();
			reader.Activators["LorsaRa.Modelling.WPF.Materials.ImageSourceBrush"] = new ImageSourceBrush.Activator();
		}

		private bool _readerInitialized;
		private bool _writerInitialized;
	}
}
