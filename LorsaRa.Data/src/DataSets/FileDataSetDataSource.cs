/*
 * Ties data sets to a file named by a URI: the source is available only when the URI is set and
 * names an existing file, and changing the URI invalidates data sets and re-announces
 * availability.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using LorsaRa.Common;
using LorsaRa.Common.Collections;
using LorsaRa.Common.Events;
using LorsaRa.Common.IO;

namespace LorsaRa.Data.DataSets
{
  public abstract class FileDataSetDataSource : DataSetDataSource, IDataSourceWithUri
  {
    private IUri _dataUri;
    
    public FileDataSetDataSource(CultureInfo cultureInfo) :
      base(cultureInfo)
    {
    }

    public IUri DataUri 
    { 
      get { return _dataUri; } 
      set 
      { 
        // The change flag compares references, so a new IUri object with an equal value still
        // counts as a change.
        SetValue(
          nameof(DataUri), value != _dataUri, value, ref _dataUri);
      }
    }

    protected override bool GetIsAvailable()
    {
      if (DataUri == null)
        return false;

      return File.Exists(DataUri.Value.LocalPath);
    }
    protected override void DoOnPropertyChanged(System.ComponentModel.PropertyChangedEventArgs e)
    {
      base.DoOnPropertyChanged(e);

      string propName = e.PropertyName;

      // The prefix match also catches any property name that begins with DataUri, and a null name
      // is skipped.
      if (propName != null && propName.StartsWith(nameof(DataUri)))
      {
        InvalidateDataSets();
        OnPropertyChanged(nameof(IsAvailable));
      }
    }

  }
}
