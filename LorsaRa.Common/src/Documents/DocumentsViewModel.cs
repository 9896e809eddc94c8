/*
 * View model that turns the Documents model into UI commands and dialogs. The constructor plugs
 * its dialog methods into the model as callbacks. The model then asks the user through this class
 * when it needs a save location, or a decision about reopening, saving changes, locked files or
 * read-only files. Command handlers call public methods that forward to the model and catch its
 * exceptions, which are logged and reported rather than passed to the UI. The recent-file list is
 * loaded from a writable data source, kept on the model, and written back when the main window
 * closes or the application exits.
 */
using LorsaRa.Common.Collections;
using LorsaRa.Common.MVVM;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;

namespace LorsaRa.Common.Documents
{
    public class DocumentsViewModel : WindowViewModelBase<Documents>
    {
        bool _openReadOnly;
        bool _allowOpenReadOnlySelection;
        bool _allowMultiOpen;
        /// <summary>
        /// When false, the save-changes prompt offers only Yes and No, so closing cannot be
        /// cancelled. OnApplicationExit sets it to false.
        /// </summary>
        bool _allowCancelSaveChangesBeforeClose;
        /// <summary>
        /// Set by LoadRecentFilesAsync and cleared once SaveRecentProjects has written to it; while
        /// it is null, saving recent files does nothing.
        /// </summary>
        IDataSourceWritable _recentFilesDataSource;

        public DocumentsViewModel(Documents documents)
        {
            ValidationHelper.ValidateNonNullArgument(documents, nameof(documents));

            // Multi-select opening and a cancellable save prompt are on by default; the read-only
            // options start off.
            _allowMultiOpen = true;
            _allowCancelSaveChangesBeforeClose = true;

            Model = documents;
            // Hands the model the dialog methods below, which it calls when it needs a save
            // location or a decision from the user.
            documents.GetSaveUriMethod = GetSaveUri;
            documents.ShouldReopenMethod = ShouldReopen;
            documents.ShouldSaveChangesBeforeCloseMethod = ShouldSaveChangesBeforeClose;
            documents.ShouldOpenLockedAsReadOnlyMethod = ShouldOpenLockedAsReadOnly;
            documents.ShouldMakeUnlockedWritableMethod = ShouldMakeUnlockedWritable;
        }

        #region Command methods

        void OnNew()
        {
            Model.Create();
        }
        void OnOpen(RecentFile recentFile)
        {
            // A recent-file entry opens just that file. With no entry, the user picks files in a
            // dialog, and a cancelled dialog returns nothing, so the method stops.
            Uri[] uris = null;

            if (recentFile != null)
                uris = new Uri[] { recentFile.Uri.Value };
            else
                uris = GetOpenUri();

            if (Collections.Helper.IsNullOrEmpty(uris))
                return;

            Open(uris);
        }
        protected virtual void OnSave()
        {
            SaveCurrent();
        }
        protected virtual void OnSaveAs()
        {
            SaveCurrentAs(null);
        }
        protected virtual void OnSaveAll()
        {
            SaveAll();
        }
        void OnClose(IDocument document)
        {
            // A null command parameter falls back to the current document.
            if (document == null)
                document = Model.Current;

            Close(document);
        }
        void OnCloseAll()
        {
            CloseAll();
        }
        void OnCloseAllButCurrent()
        {
            CloseAllButCurrent();
        }

        #endregion

        #region CanCommand methods

        protected virtual bool OnCanNew()
        {
            // New needs at least one document factory to create from.
            return !Collections.Helper.IsNullOrEmpty(Model?.Factories);
        }

        protected virtual bool OnCanSaveAs()
        {
            return Model.HasCurrent;
        }

        protected virtual bool OnCanClose(IDocument document)
        {
            return Model.HasCurrent;
        }

        protected virtual bool OnCanSave()
        {
            return Model.CanSaveCurrent;
        }

        protected virtual bool OnCanSaveAll()
        {
            return Model.IsChanged;
        }

        protected virtual bool OnCanCloseAll()
        {
            return !Model.IsEmpty;
        }
        protected virtual bool OnCanCloseAllButCurrent()
        {
            return Model.HasCurrentAndMore;
        }

        #endregion

        #region Public properties

        public IEnumerable<RecentFile> Recent
        {
            get { return Model.Recent; }
        }

        public bool OpenReadOnly
        {
            get { return _openReadOnly; }
            set { _openReadOnly = value; }
        }
        public bool AllowOpenReadOnlySelection
        {
            get { return _allowOpenReadOnlySelection; }
            set { _allowOpenReadOnlySelection = value; }
        }
        public bool AllowMultiOpen
        {
            get { return _allowMultiOpen; }
            set { _allowMultiOpen = value; }
        }
        public bool AllowCancelSaveChangesBeforeClose
        {
            get { return _allowCancelSaveChangesBeforeClose; }
            set { _allowCancelSaveChangesBeforeClose = value; }
        }
        public IDataSourceWritable RecentFilesDataSource
        {
            get { return _recentFilesDataSource; }
        }

        #endregion

        #region Public methods

        public virtual void Open(IList<Uri> uris)
        {
            try
            {
                // OpenReadOnly decides read-only opening. A failure is logged and a report is sent
                // with a localized message instead of being thrown.
                Model.Open(OpenReadOnly, uris, true);
            }
            catch (Exception e)
            {
                AppInitialization.Instance.IssueReporter.AddToLogAndSendReportAsync(e,
                    ResourceValue<string>.GetValue("DocumentOpenFailedSendReport"));
            }
        }
        public void Open(params Uri[] uris)
        {
            Open((IList<Uri>)uris);
        }
        public void OpenValid(params string[] uriStrings)
        {
            if (uriStrings == null)
                return;

            // Keeps only the strings the model says it can open; a null result means there is
            // nothing to open.
            var uris = Model.GetCanOpenUris(uriStrings);
            if (uris != null)
                Open(uris);
        }

        public void SaveCurrent()
        {
            try
            {
                Model.SaveCurrent();
            }
            catch (Exception e)
            {
                ProcessException(e);
            }
        }
        public void SaveCurrentAs(DocumentFactory documentFactory = null)
        {
            try
            {
                Model.SaveCurrentAs(documentFactory);
            }
            catch (Exception e)
            {
                ProcessException(e);
            }
        }
        public void SaveAll()
        {
            try
            {
                Model.SaveAll();
            }
            catch (Exception e)
            {
                ProcessException(e);
            }
        }

        public void SaveRecentProjects()
        {
            var dataSource = RecentFilesDataSource;

            if (dataSource == null)
                return;

            try
            {
                // The stored list is replaced wholesale: every stored entry is removed, then the
                // model's current recent list is stored, so the source ends up matching the model.
                foreach (var rf in dataSource.Query<RecentFile>())
                    dataSource.Remove(rf);
                foreach (var rf in Recent)
                    dataSource.Store(rf);
                // Closable sources are closed and the reference is dropped. A second call, for
                // example when both OnMainWindowClosing and OnApplicationExit run, then finds no
                // source and returns.
                if (dataSource is IDataSourceClosable)
                    (dataSource as IDataSourceClosable).Close();

                _recentFilesDataSource = null;
            }
            catch (Exception e)
            {
                // A failure here is only logged, and the data source reference stays in place.
                ApplicationLog.Instance.AddException(e);
            }
        }

        public bool CloseCurrent()
        {
            return Close(Model.Current);
        }
        public virtual bool Close(IDocument document)
        {
            try
            {
                return Model.Close(new IDocument[] { document });
            }
            catch (Exception e)
            {
                ProcessException(e);
                return false;
            }
        }
        public bool CloseAll()
        {
            try
            {
                // An exception is reported and returned as false, meaning not closed.
                // OnMainWindowClosing turns that into cancelling the window close.
                return Model.CloseAll();
            }
            catch (Exception e)
            {
                ProcessException(e);
                return false;
            }
        }
        public bool CloseAllButCurrent()
        {
            try
            {
                return Model.CloseAllButCurrent();
            }
            catch (Exception e)
            {
                ProcessException(e);
                return false;
            }
        }

        public void ProcessCommandLine()
        {
            // Command-line arguments are opened only when some factory exists, and any failure is
            // swallowed so startup continues.
            if (Model.Factories.Count > 0)
            {
                try
                {
                    OpenValid(ApplicationInfo.Instance.ActivationArgs);
                }
                catch { }
            }
        }

        public virtual string GetOpenFilter()
        {
            StringBuilder filter = new StringBuilder();

            // Builds one filter section per factory and joins the sections with '|', skipping
            // factories that yield an empty filter. For example, sections X and Y give "X|Y".
            foreach (var dtf in Model.Factories)
            {
                string testFilter = DocumentFactory.GetDocumentTypeFilter(Collections.Helper.ToEnumerable(dtf), true, true, false, true);
                if (!string.IsNullOrEmpty(testFilter))
                {
                    if (filter.Length > 0)
                        filter.Append('|');

                    filter.Append(testFilter);
                }
            }

            return filter.ToString();
        }
        public virtual string GetSaveFilter(IEnumerable<DocumentFactory> documentFactories)
        {
            ValidationHelper.ValidateNonNullOrEmptyArgument(documentFactories, nameof(documentFactories));

            // The save filter comes from all the given factories in one call. GetSaveUri maps the
            // chosen filter index back to a factory by counting types in the same order.
            return DocumentFactory.GetDocumentTypeFilter(documentFactories, true, false, true, false);
        }
        public async Task LoadRecentFilesAsync(IDataSourceWritable recentDataSource)
        {
            // Loads only once. It returns without touching the source when no source is given,
            // when the model has no factories, or when the model already holds recent entries.
            if (recentDataSource == null)
                return;

            Documents model = Model;
            if (model == null || Collections.Helper.IsNullOrEmpty(model.Factories))
                return;

            if (!Collections.Helper.IsNullOrEmpty(model.Recent))
                return;

            // Remembered before the query so that SaveRecentProjects writes back to the same
            // source.
            _recentFilesDataSource = recentDataSource;

            // The query runs through Helper.ProcessAsync, and its results are added to the model
            // after the await completes.
            List<RecentFile> recentFiles = await Helper.ProcessAsync<List<RecentFile>, IDataSourceWritable>(
                recentDataSource, ds => ds.Query<RecentFile>().ToList());

            model.AddToRecent(recentFiles);
        }
        public virtual string GetFileName(IDocument document)
        {
            // Only a document with a URI has a file name to suggest; any other document gets null.
            if (document?.Uri != null)
                return document.Name;
            return null;
        }
        #endregion

        #region Documents methods

        protected Uri[] GetOpenUri()
        {
            string[] uriStrings = null;

            // The two branches differ only in the multi-select flag passed to the dialog. A
            // missing NavigationService yields null, which is handled like a cancelled dialog.
            if (AllowMultiOpen)
                uriStrings = NavigationService.Current?.ShowOpenDialog(
                    new OpenDialogData(ResourceValue<string>.GetValue("UIDocuments_OpenCommand"),
                    GetOpenFilter(), true, null));
            else
                uriStrings = NavigationService.Current?.ShowOpenDialog(
                    new OpenDialogData(ResourceValue<string>.GetValue("UIDocuments_OpenCommand"),
                    GetOpenFilter(), false, null));

            Uri[] uris = null;

            if (!Collections.Helper.IsNullOrEmpty(uriStrings))
            {
                uris = new Uri[uriStrings.Length];
                for (int i = uriStrings.Length - 1; i >= 0; i--)
                {
                    uris[i] = new Uri("file:///" + uriStrings[i]);
                }
            }

            return uris;
        }

        protected Uri GetSaveUri(IDocument document, IEnumerable<DocumentFactory> documentFactories,
            out DocumentFactory selectedFactory)
        {
            string title = string.Format(ResourceValue<string>.GetValue("UIDocuments_GetSaveUriTitleFormat"), document.Name);
            string filter = GetSaveFilter(documentFactories);
            // GetFolder returns the document's file path itself, so GetDirectoryName strips the
            // file name to leave the folder that seeds the dialog.
            string fileName = GetFileName(document);
            string folder = GetFolder(document);
            if (!string.IsNullOrEmpty(folder))
                folder = System.IO.Path.GetDirectoryName(folder);

            SaveDialogResult dlgResult = NavigationService.Current?.ShowSaveDialog(new SaveDialogData(title, filter, fileName, folder));
            // A null result, from a cancelled dialog or a missing navigation service, returns null
            // with no factory selected.
            if (dlgResult == null)
            {
                selectedFactory = null;
                return null;
            }

            selectedFactory = null;
            // FilterIndex is treated as 1-based. Types are counted per factory in filter order
            // until the count passes the index. With factory A having 2 types and B having 1,
            // index 3 gives selectedType 2; A brings cnt to 2 and B brings it to 3, so B is
            // chosen.
            int selectedType = dlgResult.FilterIndex - 1;
            int cnt = 0;
            foreach (var dtf in documentFactories)
            {
                cnt += dtf.GetDocumentTypes(true, false, true).Count();
                if (cnt > selectedType)
                {
                    selectedFactory = dtf;
                    break;
                }
            }

            return new Uri("file:///" + dlgResult.Path);
        }
        /// <summary>
        /// The default button is No, and any answer other than Yes counts as no.
        /// </summary>
        protected bool ShouldReopen(IDocument document)
        {
            string message = string.Format(ResourceValue<string>.GetValue("UIDocuments_ShouldReopenFormat"),
                document.Uri, document.Name);

            BradazaMessageBoxResult result = MVVM.Helper.ShowMessageBox(NavigationService.Current, message, string.Empty,
                BradazaMessageBoxButton.YesNo, BradazaMessageBoxImage.Question, BradazaMessageBoxResult.No);

            return result == BradazaMessageBoxResult.Yes;
        }
        /// <summary>
        /// Gives the model a three-way answer: true to save, false to discard, null to cancel
        /// closing. The message lists every document, new ones by name only and the others by name
        /// plus local path on an indented second line.
        /// </summary>
        protected bool? ShouldSaveChangesBeforeClose(IList<IDocument> documents)
        {
            StringBuilder fileNames = new StringBuilder();
            foreach (var item in documents)
            {
                if (item.IsNew)
                {
                    fileNames.Append(item.Name);
                }
                else
                {
                    fileNames.AppendFormat("{0}\n\t\"{1}\"",
                          item.Name, item.Uri.LocalPath);
                }
                fileNames.AppendLine();
            }

            string message = string.Format(ResourceValue<string>.GetValue("UIDocuments_ShouldSaveChangesBeforeCloseFormat"),
                fileNames.ToString());

            // Without a Cancel button the user must choose Yes or No, which is how application
            // exit forces closing to finish.
            BradazaMessageBoxButton buttons = AllowCancelSaveChangesBeforeClose ?
                BradazaMessageBoxButton.YesNoCancel : BradazaMessageBoxButton.YesNo;

            BradazaMessageBoxResult result = MVVM.Helper.ShowMessageBox(NavigationService.Current, message,
                ApplicationInfo.Instance?.Name, buttons, BradazaMessageBoxImage.Question, BradazaMessageBoxResult.Yes);

            if (result == BradazaMessageBoxResult.Cancel)
                return null;

            return result == BradazaMessageBoxResult.Yes;
        }
        /// <summary>
        /// Only OK counts as agreement to open the locked file read-only.
        /// </summary>
        protected bool ShouldOpenLockedAsReadOnly(Uri uri)
        {
            string message = string.Format(ResourceValue<string>.GetValue("UIDocuments_ShouldOpenLockedAsReadOnlyFormat"),
                uri);

            BradazaMessageBoxResult result = MVVM.Helper.ShowMessageBox(NavigationService.Current, message, string.Empty,
                BradazaMessageBoxButton.OKCancel, BradazaMessageBoxImage.Question, BradazaMessageBoxResult.None);

            return result == BradazaMessageBoxResult.OK;
        }
        /// <summary>
        /// Only Yes counts as agreement to make the document writable.
        /// </summary>
        protected bool ShouldMakeUnlockedWritable(IDocument document)
        {
            string message = string.Format(ResourceValue<string>.GetValue("UIDocuments_ShouldMakeUnlockedWritableFormat"),
                document.Uri, document.Name);

            BradazaMessageBoxResult result = MVVM.Helper.ShowMessageBox(NavigationService.Current, message, string.Empty,
                BradazaMessageBoxButton.YesNo, BradazaMessageBoxImage.Question, BradazaMessageBoxResult.None);

            return result == BradazaMessageBoxResult.Yes;
        }

        #endregion

        #region Application events

        public void OnApplicationExit()
        {
            // Cancel is disabled first so the user cannot stop closing during exit; the recent
            // list is stored afterwards.
            AllowCancelSaveChangesBeforeClose = false;
            CloseAll();
            SaveRecentProjects();
        }
        public virtual void OnMainWindowClosing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // A cancellation already set by another handler is respected. Otherwise the window
            // stays open if any close was refused or failed, and the recent list is saved only
            // when closing goes ahead.
            if (e.Cancel)
                return;

            e.Cancel = !CloseAll();
            if (!e.Cancel)
                SaveRecentProjects();
        }

        #endregion

        /// <summary>
        /// Logs the exception and sends a report with no custom message; the returned task is not
        /// awaited.
        /// </summary>
        private void ProcessException(Exception e)
        {
            AppInitialization.Instance.IssueReporter.AddToLogAndSendReportAsync(e, null);
        }

        /// <summary>
        /// Registers each command with its handler, availability check, key and localized label.
        /// Open passes null instead of an availability check.
        /// </summary>
        protected override void InitCommands()
        {
            Commands.Add(OnNew, OnCanNew, "New",
                ResourceValue<string>.GetValue("UIDocuments_NewCommand"));
            Commands.Add<RecentFile>(OnOpen, null, "Open",
                ResourceValue<string>.GetValue("UIDocuments_OpenCommand"));
            Commands.Add(OnSave, OnCanSave, "Save",
                ResourceValue<string>.GetValue("UIDocuments_SaveCommand"));
            Commands.Add(OnSaveAs, OnCanSaveAs, "SaveAs",
                ResourceValue<string>.GetValue("UIDocuments_SaveAsCommand"));
            Commands.Add(OnSaveAll, OnCanSaveAll, "SaveAll",
                ResourceValue<string>.GetValue("UIDocuments_SaveAllCommand"));
            Commands.Add<IDocument>(OnClose, OnCanClose, "Close",
                ResourceValue<string>.GetValue("Close"));
            Commands.Add(OnCloseAll, OnCanCloseAll, "CloseAll",
                ResourceValue<string>.GetValue("UIDocuments_CloseAllCommand"));
            Commands.Add(OnCloseAllButCurrent, OnCanCloseAllButCurrent, "CloseAllButCurrent",
                ResourceValue<string>.GetValue("UIDocuments_CloseAllButCurrentCommand"));
        }

        /// <summary>
        /// Returns the local path of an absolute document URI, an empty string when there is none,
        /// and null, after logging, if reading the path throws.
        /// </summary>
        static string GetFolder(IDocument document)
        {
            try
            {
                return (document.Uri != null && document.Uri.IsAbsoluteUri) ? document.Uri.LocalPath : String.Empty;
            }
            catch (Exception e)
            {
                ApplicationLog.Instance.AddException(e);
                return null;
            }
        }
    }
}
