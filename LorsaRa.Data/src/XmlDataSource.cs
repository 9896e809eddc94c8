using System.IO;
using System.Xml;
using LorsaRa.Common;
using LorsaRa.Common.XML;

namespace LorsaRa.Data
{
    ///<summary>
    ///Interprets xml file as a data source.
    ///</summary>
    public class XMLDataSource : XMLDataSourceBase
    {
        private string _fileName;

        /// <summary>
        /// Initializes new instance of the XMLDataSource.
        /// </summary>
        /// <param name="readOnly">Defines if a source is avaliable only for reading and not writing.</param>
        /// <param name="fileName">File name of the xml file.</param>
        public XMLDataSource(bool readOnly, string fileName = null)
            : base(readOnly)
        {
            _fileName = fileName;
        }

        /// <summary>
        /// Gets or sets the file name of the xml file.
        /// </summary>
        public string FileName
        {
            get { return _fileName; }
            // A change is handled in DoOnPropertyChanged of the base class, which saves pending
            // changes for the old file before the new file is used.
            set { SetValue(nameof(FileName), value != _fileName, value, ref _fileName); }
        }

        /// <summary>
        /// Determines if a particular instance is available for writing.
        /// </summary>
        public override bool IsAvailableForWriting
        {
            // A writer alone is not enough; without a file name there is nowhere to save.
            get { return base.IsAvailableForWriting && !string.IsNullOrEmpty(_fileName); }
        }

        protected override bool GetIsAvailable()
        {
            // A writable source counts as available even before its file exists, because saving
            // will create the file.
            return this.IsAvailableForWriting || File.Exists(this.FileName);
        }

        #region implementation...
        protected override XmlTextReader PrepareReader(out Stream stream)
        {
            stream = File.OpenRead(_fileName);
            // Resolving external XML resources is switched off, so only the file itself is read.
            return new XmlTextReader(stream) { XmlResolver = null };
        }

        protected override void WriteXml(IWriter writer)
        {
            using (var stringWriter = new StringWriter())
            {
                using (var xmlWriter = new XmlTextWriter(stringWriter))
                {
                    this.Writer.Write(xmlWriter);
                    // The file is always written as UTF-16 text, whatever encoding it was read in.
                    File.WriteAllText(_fileName, stringWriter.ToString(), System.Text.Encoding.Unicode);
                }
            }
        }

        protected override bool CanRead()
        {
            return !string.IsNullOrEmpty(this.FileName);
        }
        #endregion
    }
}
