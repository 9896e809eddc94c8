using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace LorsaRa.Common.Documents
{
  /// <summary>
  /// A factory that creates, opens, saves, and closes a document of a particular type or set of types.
  /// </summary>
  public abstract class DocumentFactory : IParentWritable<Documents>
  {
    #region Constructor

    /// <summary>
    /// Constructs a new instance of the class with the specified list of supported document types.
    /// </summary>
    /// <param name="createMethod">
    /// The method that creates a new document suitable for this factory.
    /// Passing null indicates that new documents are not supported.
    /// </param>
    /// <param name="baseType">The base type for this factory, or null if none is supported.</param>
    /// <param name="importTypes">The import types for this factory, or null if none are supported.</param>
    /// <param name="exportTypes">The export types for this factory, or null if none are supported.</param>
    /// <exception cref="ArgumentException">
    /// <para>A defined document type is null.</para>
    /// <para>-or-</para>
    /// <para>A defined document type has an extension that is already defined.</para>
    /// </exception>
    public DocumentFactory(Func<IDocument> createMethod, DocumentType baseType,
      IList<DocumentType> importTypes, IList<DocumentType> exportTypes)
    {
      CreateMethod = createMethod;
      DocumentType = baseType;
      List<DocumentType> tempTypes;
      {
        // Each list is a fresh copy that is never null: passing null yields an empty list. Later
        // changes to the caller's list do not reach this factory.
        tempTypes = new List<DocumentType>();
        if (importTypes != null)
          foreach (DocumentType type in importTypes)
          {
            ValidateType(type, tempTypes, "importTypes");
            tempTypes.Add(type);
          }
      }
      _importTypes = tempTypes;
      {
        tempTypes = new List<DocumentType>();
        if (exportTypes != null)
          foreach (DocumentType type in exportTypes)
          {
            ValidateType(type, tempTypes, "exportTypes");
            tempTypes.Add(type);
          }
      }
      _exportTypes = tempTypes;
    }

    private static IList<DocumentType> MergeTypes(IList<DocumentType> list1, IList<DocumentType> list2)
    {
      if (list2 == null || list2.Count == 0)
        return list1;

      List<DocumentType> mergedList = new List<DocumentType>(list1.Count + list2.Count);
      foreach (DocumentType type in list1)
        mergedList.Add(type);
      foreach (DocumentType type in list2)
        mergedList.Add(type);
      return mergedList;
    }

    private void ValidateType(DocumentType type, IList<DocumentType> list, string listName)
    {
      if (type == null)
        throw new ArgumentException("Document type is null.", listName);

      // Duplicate checking is keyed on the base type. Without one, every non-null type is
      // accepted.
      if (DocumentType.IsNull())
        return;

      // An extension is checked against the base type and earlier entries of the same list only.
      // Import and export lists are checked separately, so one extension may appear in both.
      bool validated = (DocumentType.Extension == type.Extension);
      if (!validated)
        foreach (DocumentType type2 in list)
          if (type2.Extension == type.Extension)
          {
            validated = true;
            break;
          }
      if (validated)
        throw new ArgumentException(string.
          Format("Document type with extension \"{0}\" already exists.", type.Extension), listName);
    }

    #endregion

    #region Properties

    private Func<IDocument> _createMethod;
    /// <summary>
    /// Gets the method for creating a new document suitable for this factory
    /// </summary>
    public Func<IDocument> CreateMethod
    {
      get { return _createMethod; }
      private set { _createMethod = value; }
    }

    #region IParentWritable<Documents>

    private Documents _parent;
    public Documents Parent
    {
      get { return _parent; }
      set { _parent = value; }
    }

    /// <summary>
    /// The parent is simply replaced; removeFromOldParent has no effect in this class.
    /// </summary>
    void IParentWritable<Documents>.SetParent(Documents parent, bool removeFromOldParent)
    {
      Parent = parent;
    }

    #endregion

    private DocumentType _documentType;
    /// <summary>
    /// Gets the base document type handled by this factory, or null if none.
    /// </summary>
    public DocumentType DocumentType
    {
      get { return _documentType; }
      private set { _documentType = value; }
    }

    private IList<DocumentType> _importTypes;
    /// <summary>
    /// Gets a list of the import document types handled by this factory.
    /// </summary>
    public IList<DocumentType> ImportTypes
    {
      get { return _importTypes; }
    }

    private IList<DocumentType> _exportTypes;
    /// <summary>
    /// Gets a list of the export document types handled by this factory.
    /// </summary>
    public IList<DocumentType> ExportTypes
    {
      get { return _exportTypes; }
    }

    private string _backupExtension = ".bak";
    /// <summary>
    /// Gets or sets the extension to use when a backup file is generated.
    /// The default is ".bak".
    /// </summary>
    /// <exception cref="ArgumentNullException">The property is set to null or empty. </exception>
    public string BackupExtension
    {
      get { return _backupExtension; }
      set
      {
        if (string.IsNullOrEmpty(value))
          throw new ArgumentNullException("BackupExtension");
        // Setting the current value again does nothing.
        if (_backupExtension == value)
          return;
        _backupExtension = value;
      }
    }

    #endregion

    #region Filters

    public static string GetDocumentTypeFilter(IEnumerable<DocumentFactory> documentFactories,
      bool baseType, bool importTypes, bool exportTypes, bool groupedType)
    {
      StringBuilder filter = new StringBuilder();
      DocumentType[] types = documentFactories.SelectMany(factory =>
        factory.GetDocumentTypes(baseType, importTypes, exportTypes)).ToArray();
      // The grouped entry is added only when there are at least two types. For example, .txt and
      // .csv give "<AllSupportedFiles> (*.txt, *.csv)|*.txt;*.csv", followed by each type's own
      // filter.
      if (types.Length > 1 & groupedType)
      {
        string[] extensions = types.Select(t => "*" + t.Extension).ToArray();
        filter.Append(Collections.ResourceValue<string>.GetValue("AllSupportedFiles"));
        filter.Append(" (");
        filter.Append(extensions.Aggregate((a, b) => a + ", " + b));
        filter.Append(")|");
        filter.Append(extensions.Aggregate((a, b) => a + ";" + b));
      }
      foreach (DocumentType type in types)
      {
        // The separator goes between pairs only, so the result has no leading or trailing '|'.
        if (filter.Length > 0)
          filter.Append('|');
        filter.Append(type.Filter);
      }
      return filter.ToString();
    }

    #endregion

    #region Document Types

    public IEnumerable<DocumentType> GetDocumentTypes(bool baseType, bool importTypes, bool exportTypes)
    {
      // Types are yielded as base, then import, then export. Dialog filters follow this order, and
      // a null base type is left out.
      if (baseType && !DocumentType.IsNull())
        yield return DocumentType;
      if (importTypes)
        foreach (DocumentType type in ImportTypes)
          yield return type;
      if (exportTypes)
        foreach (DocumentType type in ExportTypes)
          yield return type;
    }

    public IEnumerable<DocumentType> GetDocumentTypes(Uri uri, bool baseType, bool importTypes,
      bool exportTypes)
    {
      foreach (DocumentType type in GetDocumentTypes(baseType, importTypes, exportTypes))
        if (type.Handles(uri))
          yield return type;
    }

    #endregion

    #region Methods

    /// <summary>
    /// Creates a new document suitable for this factory, which is an instance of this factory's DocumentType.
    /// </summary>
    /// <returns>The new document, or null if new documents are not supported.</returns>
    public IDocument Create()
    {
      IDocument doc = DoCreate();
      // The factory link is set only when a document was actually created. A null CreateMethod
      // gives null here.
      if (doc != null)
        doc.Factory = this;
      return doc;
    }

    public void EnsureExists(Uri uri)
    {
      Validate(uri);
      if (!Exists(uri))
        throw new ArgumentException("Document at uri does not exist.", "uri");
    }

    public bool CanOpen(Uri uri)
    {
      if (uri == null)
        throw new ArgumentNullException("uri");

      // Any exception from the existence or handler checks is reported as "cannot open" rather
      // than passed on.
      try
      {
        return Exists(uri) && DoCanOpen(uri);
      }
      catch
      {
        return false;
      }
    }

    /// <summary>Opens the document at the specified uri.</summary>
    /// <param name="uri">Uri of the document.</param>
    /// <param name="readOnly">Whether to open the document in read-only mode.</param>
    /// <returns>An instance of the document.</returns>
    public IDocument Open(Uri uri, ref bool readOnly)
    {
      return DoOpen(uri, ref readOnly);
    }

    public void Save(IDocument document, Uri uri)
    {
      // Uri's != operator compares by value, so an equal uri built separately still counts as
      // unchanged.
      bool uriChanged = document.Uri != uri;
      bool isExport = IsExport(uri);
      // Saving in place to a file this factory holds locked must release the lock first so the
      // file can be written, then take it again afterwards. Exports and saves to a different uri
      // skip this, since the document's own lock is not on the target.
      bool doUnlockAndLockSave = !isExport && !uriChanged && IsLockedAndWritable(document);
      if (doUnlockAndLockSave)
        Lock(document, false, true);
      DoSave(document, uri);
      if (doUnlockAndLockSave)
        Lock(document, true, true);
      // A save-as to a non-export uri moves the document to the new uri and locks it there. An
      // export writes a copy and leaves the document's uri and lock unchanged.
      if (!isExport && uriChanged)
      {
        if (IsLockedAndWritable(document))
          Lock(document, false, false);
        document.Uri = uri;
        Lock(document, true, false);
      }
    }

    public void Backup(IDocument document, Uri uri)
    {
      DoSave(document, uri);
    }

    public void Close(IDocument document)
    {
      DoClose(document);
    }

    public void Validate(Uri uri)
    {
      if (uri == null)
        throw new ArgumentNullException("uri");
      DoValidate(uri);
    }

    public bool Exists(Uri uri)
    {
      DoValidate(uri);
      return DoesExist(uri);
    }

    public bool IsLockedAndWritable(IDocument document)
    {
      if (document == null)
        throw new ArgumentNullException("document");
      // A new document has no file yet, and a read-only one was opened without a lock, so neither
      // counts as holding one.
      return !document.IsNew && !document.IsReadOnly && IsLocked(document.Uri);
    }

    public bool IsImport(Uri uri)
    {
      Validate(uri);
      return DoneIsImport(uri);
    }

    public bool IsExport(Uri uri)
    {
      Validate(uri);
      return DoneIsExport(uri);
    }

    /// <summary>Determines whether the factory handles the base type by for the uri.</summary>
    /// <param name="uri">A Uri.</param>
    /// <returns>True if the factory handles the base type; otherwise, false.</returns>
    public bool IsBaseType(Uri uri)
    {
      return !DocumentType.IsNull() && DocumentType.Handles(uri);
    }

    /// <summary>Determines whether the factory handles an import type for the uri.</summary>
    /// <param name="uri">A Uri.</param>
    /// <returns>True if the factory handles an import type; otherwise, false.</returns>
    public bool IsImportType(Uri uri)
    {
      foreach (DocumentType type in ImportTypes)
        if (type.Handles(uri))
          return true;
      return false;
    }

    /// <summary>Determines whether the factory handles an export type for the uri.</summary>
    /// <param name="uri">A Uri.</param>
    /// <returns>True if the factory handles an export type; otherwise, false.</returns>
    public bool IsExportType(Uri uri)
    {
      foreach (DocumentType type in ExportTypes)
        if (type.Handles(uri))
          return true;
      return false;
    }

    public bool Handles(Uri uri, bool baseType, bool importTypes, bool exportTypes)
    {
      // && binds tighter than ||, so each flag gates only its own check.
      return baseType && IsBaseType(uri) ||
        importTypes && IsImportType(uri) ||
        exportTypes && IsExportType(uri);
    }

    public bool Handles(Uri uri)
    {
      return Handles(uri, true, true, true);
    }

    #endregion

    #region Methods Called by Public Members

    protected virtual IDocument DoCreate()
    {
      if (CreateMethod != null)
        return CreateMethod();
      return null;
    }

    protected virtual bool DoCanOpen(Uri uri)
    {
      // Export types are excluded, so a file matching only an export type cannot be opened.
      return Handles(uri, true, true, false);
    }

    public virtual IDocument DoOpen(Uri uri, ref bool readOnly)
    {
      bool isImport = IsImport(uri);
      // Imports are never locked, and read-only opens ignore locks. Only a writable open of a
      // locked base document needs the parent's decision.
      if (!isImport && !readOnly && IsLocked(uri))
      {
        // Open as read only because it already exists and is locked?
        if (Parent != null && Parent.ShouldOpenLockedAsReadOnly(uri))
          readOnly = true;
        else
          return null;
      }
      IDocument doc = DoOpenIt(uri, ref readOnly);
      // Only a writable, non-import open takes a lock. The document is given its uri before
      // locking so it carries the uri it was opened from.
      if (!isImport && doc != null && !readOnly)
      {
        doc.Uri = uri;
        Lock(doc, true, false);
      }
      return doc;
    }

    protected virtual void DoClose(IDocument document)
    {
      // Only a document that may hold a lock is unlocked. New and read-only documents skip this
      // step.
      if (IsLockedAndWritable(document))
        Lock(document, false, false);
      DoCloseIt(document);
    }

    protected virtual void DoCloseIt(IDocument document)
    {
    }

    protected virtual Uri GetBackupUri(Uri uri)
    {
      return new Uri(uri.AbsoluteUri + BackupExtension);
    }

    protected virtual void DoValidate(Uri uri)
    {
    }

    #endregion

    #region Methods

    protected bool Lock(IDocument document, bool doLock, bool resaving)
    {
      return DoLock(document, doLock, resaving);
    }

    #endregion

    #region Methods to Override

    protected abstract IDocument DoOpenIt(Uri uri, ref bool readOnly);

    protected abstract void DoSave(IDocument document, Uri uri);

    protected abstract void DoBackup(Uri sourceUri, Uri targetUri);

    protected abstract bool DoesExist(Uri uri);

    public abstract bool IsLocked(Uri uri);

    /// <summary>
    /// By default no locking takes place and false is returned, so MakeUnlockedWritable never
    /// clears read-only unless this is overridden.
    /// </summary>
    protected virtual bool DoLock(IDocument document, bool doLock, bool resaving)
    {
      return false;
    }

    protected virtual void OnDocumentUnlocked(IDocument document)
    {
      if (Parent.ShouldMakeUnlockedWritable(document))
        MakeUnlockedWritable(document);
    }

    protected virtual void MakeUnlockedWritable(IDocument document)
    {
      // Read-only is cleared only when the lock is actually obtained.
      if (Lock(document, true, false))
        document.IsReadOnly = false;
    }

    protected virtual bool DoneIsImport(Uri uri)
    {
      return IsImportType(uri);
    }

    protected virtual bool DoneIsExport(Uri uri)
    {
      return IsExportType(uri);
    }

    #endregion
  }
}
