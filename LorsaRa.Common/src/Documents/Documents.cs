/*
 * Keeps an observable list of open documents with one current document, and runs the create, open,
 * save and close workflows for it. File work is handed to registered DocumentFactory objects, and
 * user decisions go to optional callback delegates. Create and Open pick a factory, use it
 * directly when only one fits and otherwise ask SelectFactory, then add the resulting document and
 * make it current. Save and Close use each document's own Factory, so that link must stay set
 * while the document is in the list. A recent-files list is capped at RecentMaxCount and reordered
 * when pins change. Derived flags such as HasCurrent, IsChanged and CanSaveAll are raised from
 * overrides of the base list's notification hooks.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.ComponentModel;
using System.Windows;

using LorsaRa.Common.Collections;
using System.IO;
using LorsaRa.Common.Events;
using LorsaRa.Common.MVVM;

namespace LorsaRa.Common.Documents
{
    #region Documents

    /// <summary>
    /// The list of open documents, where the current item is the active document. Every document
    /// added through Create or Open gets its Factory set before it is added, and Close clears that
    /// link again after removal.
    /// </summary>
    public class Documents : NotifyChangeListWithCurrent<IDocument>
    {
        /// <summary>
        /// Called only when more than one factory qualifies. Returning null makes Create do nothing
        /// and makes Open skip that URI with a message.
        /// </summary>
        public delegate DocumentFactory   SelectFactoryDelegate       (IList<DocumentFactory>            factories,
                                                                       FactoryPurposes                   factoryPurpose);

        /// <summary>
        /// Returns the target URI and, through the out parameter, the factory that will write it. A
        /// null URI makes Save skip that document without an error.
        /// </summary>
        public delegate Uri               GetSaveUriDelegate          (IDocument                         document,
                                                                       IEnumerable<DocumentFactory>      documentFactory,
                                                                       out DocumentFactory               selectedFactory);

        /// <summary>
        /// Read through the protected internal ShouldOpenLockedAsReadOnly, which treats a missing
        /// delegate as yes.
        /// </summary>
        public delegate bool              ShouldOpenLockedAsReadOnlyDelegate
                                                                      (Uri                               uri);

        /// <summary>
        /// Read through ShouldMakeUnlockedWritable, which also treats a missing delegate as yes.
        /// </summary>
        public delegate bool              ShouldMakeUnlockedWritableDelegate
                                                                      (IDocument                         document);

        /// <summary>
        /// Asked by Open when a URI is already open and that document has unsaved changes. True
        /// discards the changes and loads the file again.
        /// </summary>
        public delegate bool              ShouldReopenDelegate        (IDocument                         document);

        /// <summary>
        /// Receives only the changed documents. Null cancels the close, true saves them first, and
        /// false closes them without saving.
        /// </summary>
        public delegate bool?             ShouldSaveChangesBeforeCloseDelegate
                                                                      (IList<IDocument>                  documents);



        /// <summary>
        /// Passed to SelectFactory so the callback can tell a create choice from an open choice.
        /// </summary>
        public enum FactoryPurposes
        {
            Create                                                  ,
            Open
        };



        SelectFactoryDelegate                   _selectFactoryMethod;
        GetSaveUriDelegate                      _getSaveUriMethod;
        ShouldOpenLockedAsReadOnlyDelegate      _shouldOpenLockedAsReadOnlyMethod;
        ShouldMakeUnlockedWritableDelegate      _shouldMakeUnlockedWritableMethod;
        ShouldReopenDelegate                    _shouldReopenMethod;
        ShouldSaveChangesBeforeCloseDelegate    _shouldSaveChangesBeforeCloseMethod;

        /// <summary>
        /// Incremented for each new unnamed document that is added, so default names are numbered
        /// 1, 2, 3 and so on. It is never decremented, so closing a document does not free its
        /// number.
        /// </summary>
        int                                     _newDocumentCounter;

        /// <summary>
        /// Builds an empty document list and wraps the given factories in a FactoryList. That
        /// list's containment hook points each added factory's Parent at this collection.
        /// </summary>
        public Documents                        (params DocumentFactory[] factories)
            : base                              ((IList<IDocument>)null,
                                                 true)
        {
            //! Recent
            _recent = new OrderedList<RecentFile>();
            // Needed so that pin changes reorder the recent list and additions trim it back to
            // RecentMaxCount.
            _recent.PropertyChanged += OnRecentPropertyChanged;

            //! Factories
            _factories = new FactoryList(this, factories);
        }


        #region Properties

        /// <summary>
        /// When null, SelectFactory returns null whenever more than one factory qualifies. Create
        /// then aborts and Open skips the URI.
        /// </summary>
        public SelectFactoryDelegate             SelectFactoryMethod
        {
            get { return _selectFactoryMethod; }
            set { _selectFactoryMethod = value; }
        }

        /// <summary>
        /// When null, GetSaveUri yields no URI. SaveAs, and plain saves of new or read-only
        /// documents, then skip those documents.
        /// </summary>
        public GetSaveUriDelegate                GetSaveUriMethod
        {
            get { return _getSaveUriMethod; }
            set { _getSaveUriMethod = value; }
        }

        /// <summary>
        /// A null value is treated as yes.
        /// </summary>
        public ShouldOpenLockedAsReadOnlyDelegate
                                                  ShouldOpenLockedAsReadOnlyMethod
        {
            get { return _shouldOpenLockedAsReadOnlyMethod; }
            set { _shouldOpenLockedAsReadOnlyMethod = value; }
        }

        /// <summary>
        /// Should convert the <paramref name="document"/> to writable for saving.
        /// </summary>
        public ShouldMakeUnlockedWritableDelegate  ShouldMakeUnlockedWritableMethod
        {
            // A null value is treated as yes.
            get { return _shouldMakeUnlockedWritableMethod; }
            set { _shouldMakeUnlockedWritableMethod = value; }
        }

        /// <summary>
        /// When null, an open changed document is never reloaded. Opening its URI again just makes
        /// it current.
        /// </summary>
        public ShouldReopenDelegate              ShouldReopenMethod
        {
            get { return _shouldReopenMethod; }
            set { _shouldReopenMethod = value; }
        }

        /// <summary>
        /// When null, ShouldSaveChangesBeforeClose returns true, so changed documents are saved
        /// before closing without any prompt.
        /// </summary>
        public ShouldSaveChangesBeforeCloseDelegate  ShouldSaveChangesBeforeCloseMethod
        {
            get { return _shouldSaveChangesBeforeCloseMethod; }
            set { _shouldSaveChangesBeforeCloseMethod = value; }
        }

        public INotifyChangeList<DocumentFactory> Factories
        { get { return _factories; } }

        /// <summary>
        /// CurrentIndex is negative when no document is current.
        /// </summary>
        public bool  HasCurrent                                   { get { return CurrentIndex >= 0; } }
        /// <summary>
        /// Needs a current document and at least one other one. OnItemsChanged and SetCurrentIndex
        /// raise the change.
        /// </summary>
        public bool  HasCurrentAndMore                            { get { return HasCurrent && Count > 1; } }

        /// <summary>
        /// Scans every document on each read and is true as soon as one has unsaved changes.
        /// OnItemSubChanged raises it whenever a document's IsChanged changes.
        /// </summary>
        public bool  IsChanged
        {
            get
            {
                for (int a= 0; a < Count; a++)
                {
                    if (this[a].IsChanged)
                        return true;
                }

                return false;
            }
        }

        /// <summary>
        /// True only when a current document exists and is new or changed, following CanSave.
        /// </summary>
        public bool  CanSaveCurrent                               { get { return HasCurrent && CanSave(Current); } }
        /// <summary>
        /// True when at least one document is new or changed. GetCanSaveDocuments returns null
        /// rather than an empty list when there are none.
        /// </summary>
        public bool  CanSaveAll                                   { get { return GetCanSaveDocuments(this) != null; } }

        public IEnumerable<RecentFile>  Recent                    { get { return _recent; } }

        OrderedList<RecentFile> _recent;

        /// <summary>
        /// The most recent-file entries kept. A negative value throws, and setting the same value
        /// does nothing. Lowering it trims at once: going from 12 to 5 with 8 entries removes
        /// indices 7, 6 and 5.
        /// </summary>
        public int    RecentMaxCount
        {
            get { return _recentMaxCount; }
            set
            {
                if (value < 0)
                    throw new ArgumentOutOfRangeException("RecentMaxCount", value, "Must be >= 0.");
                if (_recentMaxCount == value)
                    return;

                var oldValue = _recentMaxCount;

                _recentMaxCount = value;
                EnsureRecentMaxCount();

                OnPropertyChanged(   nameof(RecentMaxCount),
                                     value,
                                     oldValue);
            }
        }

        /// <summary>
        /// Guard for Create: with no registered factory there is nothing that can build a document.
        /// </summary>
        protected void              EnsureFactory()
        {
            if (Factories.Count == 0)
                throw new NotSupportedException("At least one DocumentFactory must be "
                                              + "in Factories.");
        }

        /// <summary>
        /// Guard for Save and Close, which call the document's own Factory and need it to be set.
        /// </summary>
        protected void              EnsureFactory(IDocument document)
        {
            if (document == null)   throw new ArgumentNullException("document");
            if (document.Factory == null)
                throw new ArgumentException("IDocument.Factory cannot be null.", "document");
        }

        FactoryList _factories;

        /// <summary>
        /// Default cap on the recent list.
        /// </summary>
        int                         _recentMaxCount                                 = 12;

        #endregion //Properties



        #region Public operations

        /// <summary>
        /// Picks a factory, possibly through the selection callback, and asks it for a new
        /// document. A null factory or a null document ends the call quietly. Factory is set before
        /// Add, so the containment hook can give the new document its default name and later saves
        /// can find its factory.
        /// </summary>
        public void                     Create                              ()
        {
            var factory = SelectFactoryForCreate();
            if (factory == null)
                return;

            var document = factory.Create();
            if (document == null)
                return;

            document.Factory = factory;
            Add(document);
            Current = document;
        }

        /// <summary>
        /// True when at least one factory reports it can open the URI. A null URI throws
        /// ArgumentNullException from GetCanOpenFactories.
        /// </summary>
        public bool                     CanOpen                             (Uri                       uri)
        { return GetCanOpenFactories(uri) != null; }

        /// <summary>
        /// Handles each URI on its own. A failure for one URI is recorded and the loop goes on, and
        /// after all URIs are done a single ArgumentException is thrown whose Data maps each failed
        /// URI to its exception. The readOnly flag is the requested mode, and the factory may
        /// change it per file.
        /// </summary>
        public void                     Open                                (bool                      readOnly,
                                                                             IList<Uri>                uris,
                                                                             bool                      addToRecent
                                                                                                        = true)
        {
            // A null or empty list returns without doing anything.
            if (uris.IsNullOrEmpty())
                return;

            // Created up front so that errors for each URI can be collected in its Data. It is
            // thrown only if at least one entry was added.
            ArgumentException   exception    = new ArgumentException(ResourceValue<String>.GetValue("Documents_OpenFailed")); //! Prepare exception, will raised only on error.

            IDocument           document     = null;
            DocumentFactory     factory;

            for (int indexOfCollectedUri = 0; indexOfCollectedUri < uris.Count; indexOfCollectedUri++)
            {
                //! Get uri
                Uri         uri     = uris[indexOfCollectedUri]; //!  Keep it after the try block.

                // Everything for one URI runs inside this try, so any failure rolls back that
                // URI's document and is recorded under its key.
                try
                {
                    //! Check already exists
                    document        = this[uri];
                    // When the URI is already open: if that document is changed and a reopen is
                    // accepted, IsChanged is cleared so Close doesn't prompt, the document is
                    // closed, and the code falls through to load it again. Otherwise the existing
                    // document simply becomes current. The else belongs to the inner if.
                    if (document != null)
                        //  This document is modified and reopen is accepted
                        if (    document.IsChanged
                            &&  ShouldReopen (document))
                            {
                                //! Make document unmodified
                                document.IsChanged = false; //! Close doesn't ask user because of this and we know reopen is OK.
                                
                                //! Remove document
                                Close (document);
                            }
                        else
                            //! Set document as current document
                            {
                                //! Set current as document
                                Current = document;
                                //! Open next candidate
                                continue;
                            }

                    //! Get factory for open
                    factory         = SelectFactoryForOpen(uri);
                    // No suitable factory, or the selection callback declined. This is reported by
                    // message box when a navigation service exists and is otherwise skipped
                    // silently; it is never recorded in the aggregated exception.
                    if (factory == null)
                    {
                        INavigationService navigationService = NavigationService.Current;

                        if (navigationService == null)  continue;

                        navigationService.ShowMessageBox(
                                                        ResourceValue<String>.GetValue("Documents_NoFactoryForOpen"),
                                                        ApplicationInfo.Instance?.Name,
                                                        BradazaMessageBoxButton.OK,
                                                        BradazaMessageBoxImage.Hand,
                                                        BradazaMessageBoxResult.None);
                        continue;
                    }

                    // A per-URI copy, so that a factory which changes the read-only state through
                    // ref (for example when it opens the file read-only) does not change the
                    // request for the URIs that follow.
                    bool            readOnlyResult  = readOnly;

                    //! Open
                    document        = factory.Open(uri, ref readOnlyResult);
                    // A null document from the factory is handled like a missing factory: a
                    // message, then the next URI.
                    if (document == null)
                    {
                        INavigationService navigationService = NavigationService.Current;

                        if (navigationService == null)  continue;

                        navigationService.ShowMessageBox(
                                                        ResourceValue<String>.GetValue("Documents_NoFactoryForOpen"),
                                                        ApplicationInfo.Instance?.Name,
                                                        BradazaMessageBoxButton.OK,
                                                        BradazaMessageBoxImage.Hand,
                                                        BradazaMessageBoxResult.None);
                        continue;
                    }
                        

                    //! Documents must have a factory.
                    document.Factory = factory;

                    //! Imported files aren't distinct by their Uri.
                    if (factory.IsImport(uri))
                                                  document.IsChanged = true;
                    else
                    { //! Set Uri.
                        // Only non-import documents get a Uri and a read-only state. Imported
                        // documents keep no Uri, so the indexer never finds them by this URI. They
                        // are marked changed so they count for IsChanged, CanSave and the save
                        // prompt on close.
                        document.Uri = uri;       //! Notify other containers only if it's not import.
                      //! Set IsReadOnly
                        document.IsReadOnly = readOnlyResult;
                    }

                    //! Add to this list and make it current.
                    Add(document);
                    // Made current only after Add, so the document is already in the list when the
                    // current item changes.
                    Current = document;

                    //! Add to recent files
                    if (addToRecent)
                        AddToRecent(new RecentFile(new UriContainer(new Uri(uri.AbsoluteUri, UriKind.Absolute))));
                }
                catch (Exception e)
                {
                    //! Remove document from list if any and rollback document's state.
                    if (document != null)
                        try { Remove(document); } catch { }


                    //! Add failed uri with it's exception
                    if (uri != null)
                        exception.Data[uri] = e;
                    else
                        exception.Data[indexOfCollectedUri] = e;
                }
            }

            // Thrown only after every URI was tried, so the URIs that opened successfully stay
            // open.
            if (exception.Data.Count > 0)
                throw exception;
        }



        /// <summary>
        /// Strings that fail to parse, or that no factory can open, are dropped silently. For
        /// example, "a.txt" has no scheme, so new Uri throws and the string is skipped. Returns
        /// null rather than an empty list when nothing qualifies.
        /// </summary>
        public IList<Uri>               GetCanOpenUris                      (params String[]           uriStrings)
        {
            List<Uri>       uris    = new List<Uri>(uriStrings.Length);
            Uri             uri;

            foreach (String uriString in uriStrings)
                try
                {
                    uri             = new Uri(uriString);
                    if (CanOpen(uri))
                        uris.Add(uri);
                }
                catch
                {
                }

            return (uris.Count > 0) ?
                    uris :
                    null;
        }


        /// <summary>
        /// Plain save: documents that are neither new nor read-only and have no changes are
        /// skipped.
        /// </summary>
        public void                     Save                                (IList<IDocument>          documents)
        { Save(null, documents, false); }

        /// <summary>
        /// Params form of the plain save.
        /// </summary>
        public void                     Save                                (params IDocument[]        documents)
        { Save((IList<IDocument>)documents); }

        /// <summary>
        /// Asks for a new target for every document. A null documentFactory lets the save callback
        /// choose among all registered factories.
        /// </summary>
        public void                     SaveAs                              (DocumentFactory           documentFactory,
                                                                             IList<IDocument>          documents)
        { Save(documentFactory, documents, true); }

        public void                     SaveAs                              (DocumentFactory           documentFactory,
                                                                             params IDocument[]        documents)
        { SaveAs(documentFactory, (IList<IDocument>)documents); }

        /// <summary>
        /// With no current document, this passes a single null entry, which the core Save records
        /// as a failure.
        /// </summary>
        public void                     SaveCurrent                         ()
        { Save(Current); }

        public void                     SaveCurrentAs                       (DocumentFactory           documentFactory)
        { SaveAs(documentFactory, Current); }

        /// <summary>
        /// Saves only documents that are new or changed. When there are none, nothing is saved and
        /// nothing is thrown.
        /// </summary>
        public void                     SaveAll                             ()
        {
            IList<IDocument>            documents                           = GetCanSaveDocuments(this);

            if (documents != null)
                Save(documents);
        }



        /// <summary>
        /// Returns false only when the user cancels at the save prompt, and true after closing. A
        /// null or empty list throws. If saving before the close fails, Save's exception escapes
        /// and nothing is closed.
        /// </summary>
        public bool                     Close                               (IList<IDocument>          documents)
        {
            if (documents == null)
                throw new ArgumentNullException("documents");
            if (documents.Count == 0)
                throw new ArgumentNullException("documents", "No document specified.");


            //! If some changes exists, get changed ones and save.
            {
                // Only changed documents are offered to the prompt. GetChangedDocuments returns
                // null when there are none, and then no prompt is shown.
                IList<IDocument>        documentsChanged                    = GetChangedDocuments(documents);

                if (documentsChanged != null)
                {
                    //! Get answer
                    bool?               answer                              = ShouldSaveChangesBeforeClose(documentsChanged);

                    //! Do nothing on 'Cancel'
                    if (answer == null)
                        return false;

                    //! Save if 'Yes'
                    if (   answer == true
                        && documentsChanged.Count > 0)
                        Save(documentsChanged);
                }
            }


            //! Do actual close
            for (int indexOfDocument = documents.Count - 1;
                         indexOfDocument >= 0;
                         indexOfDocument--)
            {
                // The loop walks backwards because CloseAll passes this list itself, and each
                // Remove shifts the later items. Going from the end keeps the indices not yet
                // visited valid.
                IDocument   document  = documents[indexOfDocument];


                if (document != null)
                {
                  //! Close new documents doesn't have a factory loaded, and should be cleaned.
                    if (!document.IsNew)
                    {
                      //! Factory must be assigned before close operation!
                        EnsureFactory(document);
                        // Only documents that were loaded or saved have file state for the factory
                        // to release. New documents are just removed.
                        document.Factory.Close(document);
                    }
                }


                //! Remove this document
                Remove(document);

                if (document != null)
                {
                    // Change tracking and the factory link are dropped only after removal, so the
                    // closed document keeps no tie to this collection.
                    document.UnRegisterDataChanges();

                    document.Factory = null;
                }
            }

            return true;
        }


        /// <summary>
        /// Params form; see the list overload for cancel and error behaviour.
        /// </summary>
        public bool                     Close                               (params IDocument[]       documents)              { return Close((IList<IDocument>)documents); }
        public bool                     CloseCurrent                        ()                                                { return Close(Current); }
        /// <summary>
        /// An empty list returns true without a prompt, since Close throws on an empty list.
        /// </summary>
        public bool                     CloseAll                            ()                                                { return IsEmpty ? true : Close(this); }

        /// <summary>
        /// Closes every document except the current one. Returns true when there was nothing else
        /// to close, and otherwise returns Close's result, which is false on cancel.
        /// </summary>
        public bool                     CloseAllButCurrent                  ()
        {
            //! If there is no current document return CloseAll.
            if (Current == null)
                return CloseAll();

            //! Copy documents to be closed to a list, since closing an updating this.
            var keptText                                                    = new List<IDocument>(Count - 1);

            // The others are copied first because Close removes items from this list, and that
            // cannot happen while it is being enumerated.
            foreach (IDocument document in this)
            {
                //! Get identical reference, supports null
                if (    document       !=
                        Current)
                    //! Collect all but current.
                    keptText.Add(document);
            }


            //! Close documents
            return keptText.Count <= 0 || Close(keptText);
        }

        #endregion //Public operations

        #region Overide(s)

        /// <summary>
        /// When the base reports that the current index changed, HasCurrent and HasCurrentAndMore
        /// are raised with their new value and its negation as the old value.
        /// </summary>
        protected override bool         SetCurrentIndex                     (int                       index)
        {
            bool                retVal                                      = base.SetCurrentIndex(index);

            if (retVal)
            {
                bool            currentExists                               = HasCurrent;

                OnPropertyChanged(nameof(HasCurrent)                        , currentExists , !currentExists);

                bool haveCurrentAndMore = HasCurrentAndMore;
                OnPropertyChanged(nameof(HasCurrentAndMore)                 , haveCurrentAndMore, !haveCurrentAndMore);
            }

            return retVal;
        }

        /// <summary>
        /// When a new document with no name is added, it gets a name from the default-name format
        /// filled with the next counter value. For example, the third such document gets counter 3.
        /// The name is set before the base raises the addition, so listeners already see it.
        /// </summary>
        protected override void OnItemContainmentChanged                    (int                        index,
                                                                             IDocument                  item,
                                                                             bool                       added)
        {
            if (added)
            {
                //! Set initial Name and TimeStamp, if it's new document
                if (    item.IsNew
                    &&  string.IsNullOrEmpty(item.Name))
                {
                    String      defaultName    = ResourceValue<String>.GetValue("Document_DefaultNameFormat");
                    string      newName        = String.Format(defaultName, ++_newDocumentCounter);
                    item.SetInitialName(newName);
                }

                base.OnItemContainmentChanged(index, item, added);
            }
            else
                base.OnItemContainmentChanged(index, item, added);
        }

        /// <summary>
        /// HasCurrentAndMore can only flip when the count moves between 1 and 2: an Add that
        /// reaches 2, a Remove that leaves 1, or any Reset. Going from 3 items to 2 raises nothing.
        /// </summary>
        protected override void OnItemsChanged(IndexedItemsChangedEventArgs<int> e)
        {
            bool    hasCurrentAndMoreChanged                            = false;

            switch (e.Change)
            {
                case ItemsChanges.Add:
                    hasCurrentAndMoreChanged                             = Count == 2;
                    break;
                case ItemsChanges.Remove:
                    hasCurrentAndMoreChanged                             = Count == 1;
                    break;
                case ItemsChanges.Reset:
                    hasCurrentAndMoreChanged                             = true;
                    break;
            }

            // The base runs first, so the count and current state are up to date when the flag is
            // raised after it.
            base.OnItemsChanged(e);

            if (hasCurrentAndMoreChanged)
            {
                bool haveCurrentAndMore = HasCurrentAndMore;
                OnPropertyChanged(nameof(HasCurrentAndMore), haveCurrentAndMore, !haveCurrentAndMore);
            }
        }

        /// <summary>
        /// Turns property changes of single documents into changes of the aggregate flags.
        /// IsChanged and IsNew changes can affect IsChanged, CanSaveAll and, for the current
        /// document only, CanSaveCurrent.
        /// </summary>
        protected override void OnItemSubChanged                            (IDocument                  item,
                                                                             EventArgs                  e)
        {
            base.OnItemSubChanged(item, e);

            // Empty or null unless the event names exactly one property, so multi-property events
            // match none of the checks below.
            string  propertyName                            = e.SinglePropertyName();


            //! Notify IsChanged change on this
            if (propertyName == nameof(IDocument.IsChanged))
            {
                {
                    var a = IsChanged;
                    OnPropertyChanged(nameof(IsChanged), a, !a);
                }
            }


            //! Notify CanSaveAll and conditionally CanSaveCurrent
            if (    propertyName    == nameof(IDocument.IsNew)
                ||  propertyName    == nameof(IDocument.IsChanged))
            {
                {
                    var a = CanSaveAll;
                    OnPropertyChanged(nameof(CanSaveAll), a, !a);
                }
                    
                if (item == Current)
                {
                    var a = CanSaveCurrent;
                    OnPropertyChanged(nameof(CanSaveCurrent), a, !a);
                }
            }
        }

        #endregion //Overide(s)



        #region Overloadables

        /// <summary>
        /// Override point for choosing among several factories without setting the delegate. By
        /// default it returns the delegate's answer, or null when no delegate is set.
        /// </summary>
        protected virtual
            DocumentFactory             SelectFactory                       (IList<DocumentFactory>    factories,
                                                                             FactoryPurposes           factoryPurpose)
        {
            if (SelectFactoryMethod != null)
                return SelectFactoryMethod(factories, factoryPurpose);
            else
                return null;
        }


        /// <summary>
        /// Without a delegate it returns null and no factory, which makes the save loop skip the
        /// document.
        /// </summary>
        protected Uri                   GetSaveUri                          (IDocument                 document,
                                                                             IEnumerable<DocumentFactory>
                                                                                                        documentFactories,
                                                                         out DocumentFactory            selectedFactory)
        {
            if (GetSaveUriMethod != null)
                return GetSaveUriMethod(document, documentFactories, out selectedFactory);

            selectedFactory = null;
            return  null;
        }


        /// <summary>
        /// A missing delegate means never reopen.
        /// </summary>
        protected bool                  ShouldReopen                        (IDocument                 document)
        { return ShouldReopenMethod != null && ShouldReopenMethod(document); }


        /// <summary>
        /// A missing delegate means yes.
        /// </summary>
        protected internal bool         ShouldOpenLockedAsReadOnly          (Uri                       uri)
        { return ShouldOpenLockedAsReadOnlyMethod == null || ShouldOpenLockedAsReadOnlyMethod(uri); }


        /// <summary>
        /// A missing delegate means yes.
        /// </summary>
        protected internal bool         ShouldMakeUnlockedWritable          (IDocument                 document)
        { return ShouldMakeUnlockedWritableMethod == null ||  ShouldMakeUnlockedWritableMethod(document); }


        /// <summary>
        /// A missing delegate counts as Yes, so changed documents are saved before they are closed.
        /// </summary>
        protected bool?                 ShouldSaveChangesBeforeClose        (IList<IDocument>          documents)
        { return ShouldSaveChangesBeforeCloseMethod != null ? ShouldSaveChangesBeforeCloseMethod(documents) : true; }

        #endregion //Overloadables

        #region Helpers

        /// <summary>
        /// Throws NotSupportedException when no factory is registered. A single factory is used
        /// without asking.
        /// </summary>
        protected DocumentFactory       SelectFactoryForCreate              ()
        {
            EnsureFactory();

            //! Only one factory, no need to select.
            if (Factories.Count == 1)
                return Factories[0];

            return SelectFactory(Factories, FactoryPurposes.Create);
        }


        /// <summary>
        /// Returns null when no factory can open the URI. A single match is used directly, and more
        /// than one goes to SelectFactory.
        /// </summary>
        protected DocumentFactory       SelectFactoryForOpen                (Uri                       uri)
        {
            IList<DocumentFactory>      factories                           = GetCanOpenFactories(uri);

            if (factories == null)
                return null;

            //! Only one factory, no need to select.
            if (factories.Count == 1)
                return factories[0];

            return SelectFactory(factories, FactoryPurposes.Open);
        }


        /// <summary>
        /// Keeps the registration order of Factories. Returns null rather than an empty list, which
        /// callers such as CanOpen rely on.
        /// </summary>
        protected IList<DocumentFactory> GetCanOpenFactories                (Uri                       uri)
        {
            if (uri == null)
                throw new ArgumentNullException("uri");

            List<DocumentFactory>       factories                           = new List<DocumentFactory>(Factories.Count);

            foreach (DocumentFactory factory in Factories)
                if (factory.CanOpen(uri))
                    factories.Add(factory);

            return factories.Count == 0 ? null : factories;
        }


        /// <summary>
        /// Core of every save. Each document is tried on its own: a save may need a new URI, the
        /// target is validated in a loop, the file is written, and the document's state is updated.
        /// Errors are logged and the loop goes on, and one ArgumentException is thrown at the end
        /// if any document failed. A null or empty list throws at once.
        /// </summary>
        protected void                  Save                                (DocumentFactory           documentFactory,
                                                                             IList<IDocument>          documents,
                                                                             bool                      saveAs)
        {
            if (documents == null)
                throw new ArgumentNullException("documents");
            if (documents.Count == 0)
                throw new ArgumentNullException("documents", "No document specified.");


            Uri                 uri;
            IDocument           document;
            bool                hasFailed                                   = false;

            // Failures do not stop the loop; each document gets its own try.
            for (int indexOfModified = 0;
                     indexOfModified < documents.Count;
                     indexOfModified++)
            {
                document                                                    = documents[indexOfModified];

                try
                {
                    // A null entry counts as a failed save rather than being skipped.
                    if (document == null)
                        throw new ArgumentNullException("document");


                    //! Prepare.
                    uri                                                     = document.Uri;
                    // A new URI is needed for SaveAs, for documents never saved, and for read-only
                    // documents, which must not overwrite their source.
                    bool                saveAsRequired                      = saveAs
                                                                              || document.IsNew
                                                                              || document.IsReadOnly;


                    //! Save modified documents.
                    {
                        //! If save operation is Save and document hasn't changed, go to next document.
                        if (    !saveAsRequired
                            &&  !document.IsChanged)
                            continue;


                        //! Get factory for save, because in 'new or read-only' cases we update it.
                        DocumentFactory factory                             =   documentFactory;

                        //! Try to get factory from existing factories.
                        if (TypeHelper.IsNull(factory))
                        {
                            // With no explicit factory, the document's own factory is used, and it
                            // must be set.
                            EnsureFactory(document);
                            factory                                         = document.Factory;
                        }


                        // In save-as mode, each pass asks the callback for a URI. In plain mode,
                        // the existing URI is validated first. A rejected URI switches to save-as,
                        // so the next pass asks for another one. For example, if the folder of a
                        // saved document was deleted, Validate fails and the user is asked for a
                        // new path. A null URI ends the loop.
                        while (true)
                        {
                            //! If there is a difference or the document is read-only,
                            //  get new Uri.
                            if (saveAsRequired)
                            {
                                // The explicit documentFactory, not the derived one, decides which
                                // factories are offered. The factory chosen by the callback then
                                // replaces the current factory.
                                GetSaveUriAndFactory(   document,
                                                        documentFactory,
                                                    out uri,
                                                    out factory);

                                //! Break if user selects skip or can not select a valid path.
                                if (uri == null)
                                    break;
                            }


                            // Covers a plain save of a document that has no Uri. There is nothing
                            // to validate, so the document is skipped.
                            if (uri == null)
                                break;


                            //! Accept, if new uri is proper otherwise loop for an another path.
                            if (Validate(document, factory, uri))
                                break;

                            saveAsRequired = true;
                        }

                        //! Skip this document, if no path was selected.
                        if (uri == null)
                            continue;

                        factory.Validate(uri);

                        //! Do before file operation to make saved file unlocked when closing it
                        bool            isExportRequested                   = factory.IsExport(uri);

                        //! If save mode is SaveAs, close current file to release lock on the file.
                        if (    saveAs
                            &&  !isExportRequested)
                            factory.Close(document);

                        // For SaveAs that is not an export, the factory has just closed the
                        // document's old file before this write.
                        factory.Save(document, uri);

                        //! Set new uri as current.
                        if (!isExportRequested)
                        {
                            // Only a real save rebinds the document to the target factory and URI
                            // and clears its changed and read-only state. An export leaves the
                            // document tied to its previous file and still changed.
                            document.Factory = factory;
                            document.Uri = uri;
                            document.IsChanged = false;
                            //! After saving, the readonly status is no longer applicable.
                            document.IsReadOnly = false;

                            //! Add to recent file
                            RecentFile recentFile = new RecentFile(new UriContainer(uri));
                            AddToRecent(recentFile);
                        }
                    }
                }
                catch (Exception e)
                {
                    // Logged and remembered; the remaining documents are still saved.
                    ApplicationLog.Instance.AddException(e);
                    hasFailed = true;
                }
            }



            //! Throw if failed at least one save operation
            if (hasFailed)
                throw new ArgumentException(ResourceValue<String>.GetValue("Documents_SaveFailed"));

        }


        /// <summary>
        /// Returns null when no document matches.
        /// </summary>
        public IList<IDocument>         GetDocuments                        (Predicate<IDocument>      filter)
        { return GetDocuments(this, filter); }


        /// <summary>
        /// Null when nothing has unsaved changes.
        /// </summary>
        public IList<IDocument>         GetChangedDocuments                 ()
        { return GetChangedDocuments(this); }


        /// <summary>
        /// Null entries are skipped and never passed to the filter. Returns null instead of an
        /// empty list, which callers test for.
        /// </summary>
        protected IList<IDocument>      GetDocuments                        (IList<IDocument>          documents,
                                                                             Predicate<IDocument>      filter)
        {
            //! Validate
            if (documents == null)  throw new ArgumentNullException("documents");
            if (filter == null)     throw new ArgumentNullException("filter");

            var docs = new List<IDocument>(documents.Count);

            foreach (var document in documents)
                if (    document != null
                    &&  filter(document))
                    docs.Add(document);

            return docs.Count > 0 ? docs : null;
        }


        /// <summary>
        /// Only documents with unsaved changes.
        /// </summary>
        protected IList<IDocument>      GetChangedDocuments                 (IList<IDocument>          documents)
        { return GetDocuments(documents, document => document.IsChanged); }


        /// <summary>
        /// Documents that are new or changed, following CanSave.
        /// </summary>
        protected IList<IDocument>      GetCanSaveDocuments                 (IList<IDocument>          documents)
        { return GetDocuments(documents, CanSave); }


        /// <summary>
        /// True when a document with this Uri is in the list.
        /// </summary>
        public bool                     Contains                            (Uri                       uri)
        {
            return this[uri] != null;
        }

        /// <summary>
        /// Linear scan that returns the first match. Uri's overloaded == compares by value, so an
        /// equal URI built separately still matches. Documents with a null Uri match only a null
        /// argument.
        /// </summary>
        public IDocument  this[Uri uri]
        {
            get
            {
                foreach (IDocument document in this)
                    if (document.Uri == uri)
                        return document;

                return null;
            }
        }


        /// <summary>
        /// The read-only format is applied first and the changed format wraps its result. A changed
        /// read-only document therefore shows both states, with the changed marking outermost.
        /// </summary>
        public static
            string                      GetNameWithState                    (IDocument                 document)
        {
            if (document == null)
                throw new ArgumentNullException("document");

            string  name    = document.Name;

            if (document.IsReadOnly)
                name = String.Format(ResourceValue<String>.GetValue("Document_ReadOnlyNameFormat"), name);

            if (document.IsChanged)
                name = String.Format(ResourceValue<String>.GetValue("Document_ChangedNameFormat"), name);

            return name;
        }

        /// <summary>
        /// New documents count as savable even with no changes, so they can be given a path.
        /// </summary>
        public bool                     CanSave                             (IDocument                 document)
        {
            return document != null && (document.IsNew || document.IsChanged);
        }

        /// <summary>
        /// Every equal entry is removed before the file is added, so it appears only once.
        /// Notifications are held back while that happens, and the list is ordered afterwards.
        /// </summary>
        public void                     AddToRecent                         (RecentFile                file)
        {
            using (_recent.SuppressChangeNotifications())
            {
                //! Remove existing
                RemoveFromRecent(file);

                //! Add
                _recent.Add(file);
            }

            //! Order
            _recent.Order();
        }


        /// <summary>
        /// A null list is ignored. All removals run before all additions, so duplicates inside the
        /// batch don't remove each other's freshly added entries.
        /// </summary>
        public void                     AddToRecent                         (List<RecentFile>          files)
        {
            if (files == null)
                return;

            //! Suppress order changes
            using (_recent.SuppressChangeNotifications())
            {
                //! Remove existing
                foreach (var file in files)
                    RemoveFromRecent(file);

                //! Add
                foreach (var file in files)
                    _recent.Add(file);
            }

            //! Order
            _recent.Order();
        }


        /// <summary>
        /// Repeats until Remove returns false, so every entry equal to the file is removed, not
        /// just the first.
        /// </summary>
        public void                     RemoveFromRecent                    (RecentFile                file)
        {
            while(_recent.Remove(file));
        }


        /// <summary>
        /// Formats an exception for display. When its Data is not empty, as with the aggregated
        /// error from Open, each entry is written as its key on one line and its value's text on
        /// the next line, indented by a tab. Document keys show their Name; other keys use
        /// ToString.
        /// </summary>
        public String                   GetExceptionMessage                 (Exception                 e)
        {
            StringBuilder       text = new StringBuilder(Helper.ToText(e));


            if (e.Data.Count > 0)
            {
                text.AppendLine();

                string          key;

                foreach (System.Collections.DictionaryEntry entry in e.Data)
                {
                    if (entry.Key is IDocument) key = (entry.Key as IDocument).Name;
                    else                        key =  entry.Key.ToString();

                    text.AppendFormat
                                        ("{0}\n\t{1}\n",
                                         key,
                                         entry.Value is Exception ? Helper.ToText(entry.Value as Exception) : entry.Value);
                }
            }

            return text.ToString();
        }


        /// <summary>
        /// With an explicit factory, the save callback may only pick that one. Otherwise all
        /// registered factories are offered.
        /// </summary>
        void                            GetSaveUriAndFactory                (IDocument                 document,
                                                                             DocumentFactory           documentFactory,
                                                                         out Uri                       uri,
                                                                         out DocumentFactory           factory)
        {
            IEnumerable<DocumentFactory>
                                availableFactories = documentFactory != null
                                                     ? (IEnumerable<DocumentFactory>)new DocumentFactory[] { documentFactory }
                                                     : Factories;

            uri = GetSaveUri(document, availableFactories, out factory);
        }

        #endregion //Helpers

        #region Recent

        /// <summary>
        /// Pin changes reorder the list. Additions and resets enforce the cap. Contains is used, so
        /// any property name that includes IsPinned triggers reordering.
        /// </summary>
        void                    OnRecentPropertyChanged                     (object                     sender,
                                                                             System.ComponentModel.PropertyChangedEventArgs   e)
        {
            if (e.PropertyName.Contains(nameof(RecentFile.IsPinned)))
            {
                _recent.Order(true);
            }
            else
            if (e is IndexedItemsChangedEventArgs<int>)
            {
                var eIndexed = e as IndexedItemsChangedEventArgs<int>;

                switch (eIndexed.Change)
                {
                    case ItemsChanges.Add:
                    case ItemsChanges.Reset:
                        EnsureRecentMaxCount();
                        break;
                }
            }
        }


        /// <summary>
        /// Removes entries from the end until Count is at most RecentMaxCount. With 14 entries and
        /// a cap of 12, indices 13 and 12 are removed. The handler is detached so these removals
        /// don't re-enter it, and finally reattaches it even if a removal throws.
        /// </summary>
        void                    EnsureRecentMaxCount                        ()
        {
            try
            {
                //! Remove listener. Otherwise a removing item further down the list
                //  will need reordering, since the list is resorting for every change.
                _recent.PropertyChanged -= OnRecentPropertyChanged;

                // Walking down from the end keeps the remaining indices stable while entries are
                // removed.
                for (int index = _recent.Count - 1; index >= RecentMaxCount; index--)
                    _recent.RemoveAt(index);
            }
            finally
            {
                _recent.PropertyChanged += OnRecentPropertyChanged;
            }
        }

        #endregion //Recent

        #region Validate URI

        /// <summary>
        /// Rejects a URI that is not absolute, whose folder doesn't exist, or whose file is locked.
        /// </summary>
        bool                    ShouldSelectNewUri                  (bool isUriAbsolute, bool isUriDirectoryExists, bool isFileLocked)
        {
            return !isUriAbsolute || !isUriDirectoryExists || isFileLocked;
        }



        /// <summary>
        /// Checks for locks only when the folder exists. The factory's own lock check runs only
        /// when the target differs from the document's current Uri, so saving over a file the
        /// document itself holds is not rejected by it. The two lock results are combined with OR.
        /// </summary>
        void                    DoValidateUri                                       (IDocument         document,
                                                                                     DocumentFactory   factory,
                                                                                     Uri               uri,
                                                                                 out bool              isAbsolute,
                                                                                 out bool              uriDirectoryExists,
                                                                                 out bool              isFileLocked)
        {
            ValidationHelper.ValidateNonNullArgument(uri, "uri");


            //! Accept, if new uri's target directory exists and does not exists in the list.
            isAbsolute                                  = uri.IsAbsoluteUri;
            String  localDir                            = isAbsolute ?
                                                              Path.GetDirectoryName(uri.LocalPath) :
                                                              null;
            uriDirectoryExists                          = isAbsolute &&
                                                          Directory.Exists(localDir);
            if (uriDirectoryExists)
            {
                //  Check if selected file is in special path or locked by another process
                isFileLocked                            = IsLockedByAnotherProcess(uri.LocalPath);

                if (document.Uri != uri)
                {
                    //! Check if selected file is in the list and locked.
                    isFileLocked                       |= factory.Exists(uri) &&
                                                          factory.IsLocked(uri);
                }
            }
            else
                isFileLocked = false;
        }


        /// <summary>
        /// Tries to open the file for exclusive read-write. A file or folder that does not exist
        /// counts as not locked, and any other IOException counts as locked. The two not-found
        /// handlers must stay before the IOException handler, because both are IOException
        /// subclasses.
        /// </summary>
        bool                    IsLockedByAnotherProcess            (String                             file)
        {
            FileStream                      stream      = null;
            try
            {
                stream = File.Open(file, FileMode.Open, FileAccess.ReadWrite, FileShare.None);
                return false;
            }
            catch (DirectoryNotFoundException)
            {//Should not happened
                return false;
            }
            catch (FileNotFoundException)
            {//Should not happened
                return false;
            }
            catch (IOException)
            {
                return true;
            }
            finally
            {
                // The probe stream is always closed, so the check itself never leaves the file
                // locked.
                if (stream != null) stream.Close();
            }
        }



        /// <summary>
        /// Returns true when the URI can be used. Otherwise it shows one warning and returns false,
        /// and the save loop then asks for another path. The message is chosen in priority order:
        /// not absolute, folder missing, then locked.
        /// </summary>
        bool                    Validate                                    (IDocument                              document,
                                                                             DocumentFactory                        documentFactory,
                                                                             Uri                                    uri)
        {
            //! Get validation result
            bool            isUriAbsolute,
                            isUriDirectoryExists,
                            isFileLocked;

      DoValidateUri         (document,
                             documentFactory,
                             uri,
                             out isUriAbsolute,
                             out isUriDirectoryExists,
                             out isFileLocked);


            //! Continue to selecting a new file, if it's wrong.
            bool            retVal      = ShouldSelectNewUri
                                                               (isUriAbsolute,
                                                                isUriDirectoryExists,
                                                                isFileLocked);

            
            //! Show warning message.
            if (retVal)
            {
                String          message = null;


                if (!isUriAbsolute)
                    message = String.Format(ResourceValue<String>.GetValue("Documents_PathIsNotValid"), uri.OriginalString);
                else
                if (!isUriDirectoryExists)
                    message = String.Format(ResourceValue<String>.GetValue("Documents_PathNotExistsFormat"), uri.LocalPath);
                else
                if (isFileLocked)
                    message = String.Format(ResourceValue<String>.GetValue("Documents_FileLockedFormat"), uri.LocalPath);
                else
                    message = ResourceValue<string>.GetValue("Documents_SaveFailed");

                // Without a navigation service the URI is still rejected, only without a message.
                INavigationService navigationService = NavigationService.Current;

                if (navigationService != null)
                    navigationService.ShowMessageBox(
                                                    message,
                                                    ApplicationInfo.Instance?.Name,
                                                    BradazaMessageBoxButton.OK,
                                                    BradazaMessageBoxImage.Hand,
                                                    BradazaMessageBoxResult.None);
            }

            return !retVal;
        }

        #endregion //Validate URI

        #region FactoryList

        /// <summary>
        /// Factory list owned by a Documents collection. Each factory added to it gets its Parent
        /// set, and each one removed has it cleared.
        /// </summary>
        public class FactoryList : NotifyChangeListWithCurrent<DocumentFactory>
        {
            Documents                   _parent;

            public FactoryList          (Documents                  parent,
                                         params DocumentFactory[]   factories)
                : base                  ((IList<DocumentFactory>)factories,
                                         false)
            {
                ValidationHelper.ValidateNonNullArgument(parent, "parent");
                _parent = parent;
            }

            public Documents            Parent
            { get { return _parent; } }

            /// <summary>
            /// Parent is set before the addition is raised, so handlers see the factory attached.
            /// It is cleared only after the removal is raised, so removal handlers can still reach
            /// the owner.
            /// </summary>
            protected override void OnItemContainmentChanged                (int                        index,
                                                                             DocumentFactory            item,
                                                                             bool                       added)
            {
                if (added)
                {
                    //! Attach factory to its owner before notifying.
                    item.Parent = Parent;
                    base.OnItemContainmentChanged(index, item, added);
                }
                else
                {
                    base.OnItemContainmentChanged(index, item, added);
                    //! Detach factory after notifying.
                    item.Parent = null;
                }
            }
        }

        #endregion //FactoryList
    }

    #endregion //Documents
}
