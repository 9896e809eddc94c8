namespace LorsaRa.Common.WPF
{
  #region Using Directives

  using LorsaRa.Common.Documents;
  using LorsaRa.Common.XML;
  using System;
  using System.Collections.Generic;
  using System.IO;
  using System.IO.Packaging;

  #endregion

  /// <summary>
  /// Implements a document factory for XML packages (.opc).
  /// </summary>
  public class XMLOpcDocumentFactory : LorsaRa.Common.XML.DocumentFactory
  {
    #region Constants

    /// <summary>
    /// The uri of the part that is has the document database.
    /// </summary>
    public const string DocumentDatabasePartName = "Document.db";

    #endregion

    #region Fields

    /// <summary>
    /// The compression option used for the document database part.
    /// </summary>
    public CompressionOption Compression;

    #endregion

    #region Construction

    /// <summary>
    /// Initializes a new instance of the <see cref="XMLOpcDocumentFactory"/> class.
    /// </summary>
    /// <param name="baseFactory">The method used for importing selected document types.</param>
    /// <param name="importTypes">The types to import files of.</param>
    /// <param name="exportTypes">The types to export files to.</param>
    /// <exception cref="ArgumentException">
    /// Argument <paramref name="importTypes"/> or <paramref name="exportTypes"/> is null or empty.
    /// </exception>
    public XMLOpcDocumentFactory(LorsaRa.Common.Documents.DocumentFactory baseFactory, IList<DocumentType> importTypes, IList<DocumentType> exportTypes)
      : base(baseFactory, importTypes, exportTypes) { }

    /// <summary>
    /// Initializes a new instance of the <see cref="XMLOpcDocumentFactory"/> class.
    /// </summary>
    /// <param name="createMethod">The method for creating new documents.</param>
    /// <param name="baseType">The base document type.</param>
    /// <param name="importTypes">The types to import files of.</param>
    /// <param name="exportTypes">The types to export files to.</param>
    /// <exception cref="ArgumentNullException">
    /// Argument <paramref name="createMethod"/> or <paramref name="baseType"/> is null.
    /// </exception>
    /// <exception cref="ArgumentException">
    /// Argument <paramref name="importTypes"/> or <paramref name="exportTypes"/> is null or empty.
    /// </exception>
    public XMLOpcDocumentFactory(Func<IDocument> createMethod, DocumentType baseType, IList<DocumentType> importTypes, IList<DocumentType> exportTypes)
      : base(createMethod, baseType, importTypes, exportTypes) { }

    #endregion
    #region Methods & Properties

    /// <summary>
    /// Gets a value indicating whether to close the package during <see cref="DoSave"/>.
    /// </summary>
    /// <value>The close package during document database creation;</value>
    protected virtual bool ClosePackageDuringDocumentDatabaseCreation
    {
      // False keeps the package open while the database is written; overriding with true closes
      // and reopens it around that step in SaveDocument.
      get { return false; }
    }

    /// <summary>
    /// Does the open.
    /// </summary>
    /// <param name="stream">The stream.</param>
    /// <param name="readOnly">if set to true then only open the document readonly. </param>
    /// <returns>The opened document.</returns>
    protected override IDocument DoOpen(Stream stream, ref bool readOnly)
    {
      // The package is disposed before returning, so the returned document must not keep any
      // reference to the package streams.
      using (Package package = Package.Open(stream))
      {
        this.OnOpenStart(package);
        // Start and end hooks wrap the read, so subclasses can read extra parts before and after
        // the database is loaded.
        IDocument document = this.OpenDocument(package, ref readOnly);
        this.OnOpenEnd(package, document);
        return document;
      }
    }

    /// <summary>
    /// Does the save.
    /// </summary>
    /// <param name="document">The document.</param>
    /// <param name="filePath">The file path.</param>
    protected override void DoSave(IDocument document, string filePath)
    {
      // FileMode.Create truncates any existing file at the path before anything is written.
      Package package = OpenPackageWrite(filePath, FileMode.Create);
      try
      {
        OnSaveStart(package, document);
        // Passed by reference because SaveDocument may close the package and replace it with a
        // reopened one.
        this.SaveDocument(ref package, document, filePath);
        OnSaveEnd(package, document);
      }
      finally
      {
        package.Close();
      }
    }

    /// <summary>
    /// Opens the package write.
    /// </summary>
    /// <param name="filePath">The file path.</param>
    /// <param name="mode">The mode.</param>
    /// <returns>The opened package.</returns>
    protected static Package OpenPackageWrite(string filePath, FileMode mode)
    {
      // FileShare.None locks the file against all other access until the package is closed.
      return Package.Open(filePath, mode, FileAccess.ReadWrite, FileShare.None);
    }

    /// <summary>
    /// Called when opening of a package part begins.
    /// </summary>
    /// <param name="package">The package.</param>
    protected virtual void OnOpenStart(Package package) { }
    /// <summary>
    /// Called when opening of a package part ends.
    /// </summary>
    /// <param name="package">The package.</param>
    /// <param name="document">The opened document.</param>
    protected virtual void OnOpenEnd(Package package, IDocument document) { }
    /// <summary>
    /// Called when saving of a package part begins.
    /// </summary>
    /// <param name="package">The package.</param>
    /// <param name="document">The document.</param>
    protected virtual void OnSaveStart(Package package, IDocument document) { }
    /// <summary>
    /// Called when saving of a package part ends.
    /// </summary>
    /// <param name="package">The package.</param>
    /// <param name="document">The document.</param>
    protected virtual void OnSaveEnd(Package package, IDocument document) { }

    private IDocument OpenDocument(Package package, ref bool readOnly)
    {
      Stream stream = null;
      try
      {
        // The document database is stored as one package part, with a fixed name, inside the
        // package.
        stream = PackStreamHelper.GetPart(package, DocumentDatabasePartName);
        // The base factory reads the database from the part stream, just as it would from a plain
        // file.
        return base.DoOpen(stream, ref readOnly);
      }
      finally
      {
        if (stream != null)
        {
          // Disposed even when opening fails, so the part stream does not stay open inside the
          // package.
          stream.Dispose();
        }
      }
    }

    /// <summary>
    /// The base factory can only write to a file path, so the database is written to a temporary
    /// file first and then copied into the package.
    /// </summary>
    private void SaveDocument(ref Package package, IDocument document, string filePath)
    {
      string dbFilePath = System.IO.Path.GetTempFileName();
      try
      {
        // Closing here releases the exclusive lock in case writing the database needs the package
        // file.
        if (this.ClosePackageDuringDocumentDatabaseCreation)
        {
          package.Close();
        }

        // The temporary file GetTempFileName makes already exists with zero length, and the base
        // save overwrites it.
        base.DoSave(document, dbFilePath);

        // Reopened with FileMode.Open so that parts written by the start hook are kept.
        if (this.ClosePackageDuringDocumentDatabaseCreation)
        {
          package = OpenPackageWrite(filePath, FileMode.Open);
        }

        PackStreamHelper.AddPart(package, DocumentDatabasePartName, "application/octet-stream", dbFilePath, Compression);
      }
      finally
      {
        // The temporary file is deleted whether or not the part was added, so a failed save leaves
        // no file behind.
        File.Delete(dbFilePath);
      }
    }
    #endregion
  }
}
