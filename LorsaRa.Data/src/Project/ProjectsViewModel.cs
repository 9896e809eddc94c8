/*
 * Keeps a collection of per-document view models in step with the Documents model, and tracks the
 * view model of the current project and the window title. ViewModelCollection turns each IDocument
 * into a view model through CreateProjectViewModel and clears a view model when its document is
 * removed. When Model is replaced, DoOnPropertyChanged moves the PropertyChanged subscription to
 * the new Documents and rebinds the collection. Changes to IsChanged, Current or a document Uri
 * then refresh CurrentProjectViewModel and the title. A static helper builds a compressed XML data
 * source for recent files.
 */
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using LorsaRa.Common;
using LorsaRa.Common.Collections;
using LorsaRa.Common.Documents;
using LorsaRa.Common.Events;
using LorsaRa.Common.IO;
using LorsaRa.Common.MVVM;
using LorsaRa.Common.XML;
using ValidationHelper = LorsaRa.Common.ValidationHelper;

namespace LorsaRa.Data.Project
{
  /// <summary>
  /// The base class for view models that manage <see cref="Project"/> documents.
  /// Derived classes create an <see cref="IViewModel"/> for each document
  /// through <see cref="CreateProjectViewModel"/>.
  /// </summary>
  public abstract class ProjectsViewModel : DocumentsViewModel
  {
    #region fields

    private IViewModel _currentProjectViewModel;
   
    private ViewModelCollection _documentViewModels;

    #endregion fields

    #region constructor

    /// <summary>
    /// Standard constructor.
    /// </summary>
    public ProjectsViewModel()
      : base(new Documents())
    {
      // The collection needs this instance in order to create view models; DoOnPropertyChanged
      // skips rebinding while this field is still null.
      _documentViewModels = new ViewModelCollection(this);
      _documentViewModels.Items = Model;
      // The title is set once here; after that, document events keep it up to date.
      UpdateWindowTitle();
    }

    #endregion constructor

    #region abstract

    public abstract IViewModel CreateProjectViewModel(IDocument document);

    #endregion abstract

    #region properties

    public IViewModel CurrentProjectViewModel
    {
      get { return _currentProjectViewModel; }
      set
      {
        SetValue(nameof(CurrentProjectViewModel), 
          _currentProjectViewModel != value, value, ref _currentProjectViewModel);
      }
    }

    public IList<IViewModel> DocumentViewModels
    {
      get { return _documentViewModels; }
    }

    public IViewModel GetProjectViewModel(IProject project)
    {
      if (project == null)
        return null;
      // The current view model is checked first, which avoids searching the whole list.
      if (CurrentProjectViewModel?.Model == project)
      {
        return CurrentProjectViewModel;
      }
      else
      {
        // Returns null when no view model wraps this project.
        return DocumentViewModels.FirstOrDefault(vm => vm.Model == project);
      }
    }

    public IProject GetCurrentProject()
    {
      // Null when there is no model, no current document, or the data is not an IProject.
      return Model?.Current?.Data as IProject;
    }

    #endregion

    #region public methods

    /// <summary>
    /// A stored file name wins; otherwise the project's Name, picked by CurrentOrDefault, is used,
    /// and the result is null when the document holds no IProject.
    /// </summary>
    public override string GetFileName(IDocument document)
    {
      string fileName = base.GetFileName(document);

      if (!string.IsNullOrEmpty(fileName))
        return fileName;  // there is a document with a valid file name

      // for the default document, the file name comes from the project
      IProject project = document?.Data as IProject;

      if (project == null)
        return null;  // no project found as data source

      return Common.Collections.Helper.CurrentOrDefault(project.Name);
    }

    #endregion

    #region helper methods

    public static IDataSourceWritable CreateXMLRecentFileDataSource(string fileName)
    {
      // The source keeps only RecentFile items. Its reader gets the basic type deserializers plus
      // activators for RecentFile and UriContainer, and its writer gets the basic serializers.
      var ds = new CompressedXmlDataSource(CompressedXmlDataSource.WriteFormat.Package, fileName)
      {
        ItemPredicate = i => i is RecentFile,
        Reader =
        {
          Initializators =
          {
            (reader) =>
            {
              LorsaRa.Common.Helper.AddXMLBasicTypeDeserializators(
                reader.Version, reader.Activators, reader.XmlParsers);

              // Activators are keyed by the full type name that Type.ToString returns.
              reader.Activators[typeof(RecentFile).ToString()] = new RecentFile.Activator();
              reader.Activators[typeof(UriContainer).ToString()] = new UriContainer.Activator();
            }
          }
        }
      };

      LorsaRa.Common.Helper.AddXMLBasicTypeSerializators(ds.Writer);
      return ds;
    }

    #endregion helper methods

    #region overrides

    protected override void DoOnPropertyChanged(string propertyName, object newValue = null, object oldValue = null)
    {
      base.DoOnPropertyChanged(propertyName, newValue, oldValue);

      if (propertyName == nameof(Model))
      {
        Documents documents = oldValue as Documents;

        if (documents != null)
        {
          // The old Documents is unsubscribed so that events from a replaced model no longer
          // update this view model.
          documents.PropertyChanged -= OnDocumentsPropertyChanged;
        }
        
        documents = newValue as Documents;

        if (documents != null)
        {
          documents.PropertyChanged += OnDocumentsPropertyChanged;
        }

        if (_documentViewModels != null)
        {
          // When the new value is not a Documents, the collection is rebound to null.
          _documentViewModels.Items = documents;
        }
      }
    }

    #endregion overrides

    #region private methods

    /// <summary>
    /// Mirrors the document list as view models, creating one per document on translation.
    /// </summary>
    class ViewModelCollection : TranslatingObservableCollection<IDocument, IViewModel>
    {
      private ProjectsViewModel _projectsViewModel;

      public ViewModelCollection(ProjectsViewModel projectsViewModel)
        : base(null)
      {
        ValidationHelper.ValidateNonNullArgument(projectsViewModel, nameof(projectsViewModel));

        _projectsViewModel = projectsViewModel;
      }
      public override IViewModel TranslateItem(IDocument item)
      {
        return _projectsViewModel.CreateProjectViewModel(item);
      }
      protected override void RemoveItem(int index)
      {
        IViewModel viewModel = this[index];
        base.RemoveItem(index);
        // The view model is cleared only after it has left the collection.
        viewModel.Clear();
      }
    }

    private void OnDocumentsPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
      string propName = e.SinglePropertyName();

      if (propName == nameof(Documents.IsChanged))
      {
        UpdateWindowTitle(); // no parameter is required
      }
      else if (propName == nameof(Documents.Current))
      {
        // After the current document switches, the view model is looked up again; it is null when
        // the new document holds no project or has no view model.
        CurrentProjectViewModel = GetProjectViewModel(Model?.Current?.Data as IProject);
        UpdateWindowTitle(); // no parameter is required
      }
      else if (propName == null)
      {
        // When the change has no single name, the property name is taken from the arguments that
        // LastSubArguments returns, so a document's Uri change still refreshes the title.
        propName = e.LastSubArguments()?.SinglePropertyName();

        if (propName == nameof(LorsaRa.Common.Documents.IDocument.Uri))
        {
          UpdateWindowTitle();
        }
      }
    }

    private void UpdateWindowTitle()
    {
      // For an application named "App" and a current document named "Plan", the title becomes "App
      // - Plan"; without application info it becomes " - Plan".
      string winTitle = ApplicationInfo.Instance?.Name ?? string.Empty;

      Documents documents = Model;

      if (!documents.IsNull() && !documents.Current.IsNull())
      {
        // A null name from GetNameWithState leaves only the " - " separator after the application
        // name.
        winTitle += " - " + (Documents.GetNameWithState(documents.Current) ?? string.Empty);
      }

      WindowTitle = winTitle;
    }

    #endregion
  }
}
