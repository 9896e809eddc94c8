/*
 * Drives a settings window whose Model is an array of ApplicationSettings.Item groups.
 * InitialGroup selects a group by its Id. SetSettingsValue writes a value into the first group
 * that holds a given property. OK and Apply pass the edited Model to
 * ApplicationSettings.Instance.SetDataFromEditor. OK and Cancel then navigate back and clear the
 * view model, while Apply leaves the window open.
 */
using System;
using LorsaRa.Common.Collections;
using LorsaRa.Common.MVVM;

namespace LorsaRa.Common
{
  public class ApplicationSettingsViewModel : WindowViewModelBase<ApplicationSettings.Item[]>
  {
    private string _initialGroup;
    private int _selectedGroupIndex;

    #region ctor

    public ApplicationSettingsViewModel()
    {
      WindowTitle = ResourceValue<string>.GetValue("Group_Settings");
      WindowIcon = "Settings";
    }

    #endregion

    #region Public properties

    public string InitialGroup
    {
      get { return _initialGroup; }
      set { SetValue(nameof(InitialGroup), (_initialGroup != value), value, ref _initialGroup, true); }
    }

    public int SelectedGroupIndex
    {
      get { return _selectedGroupIndex; }
      set { SetValue(nameof(SelectedGroupIndex), (_selectedGroupIndex != value), value, ref _selectedGroupIndex, true); }
    }

    #endregion

    #region Public methods

    /// <summary>
    /// Returns false when there is no Model or no group contains the property. Otherwise only the
    /// first matching group is updated, even if later groups also contain the property.
    /// </summary>
    public bool SetSettingsValue(DynamicProperty property, object value)
    {
      if (Model == null)
        return false;
      foreach (var item in Model)
        if (item.Contains(property))
        {
          item.SetValue(property, value);
          return true;
        }
      return false;
    }

    #endregion

    #region WindowViewModelBase overrides

    protected override void InitCommands()
    {
      MVVM.Helper.AddCancelCommand(Commands, OnCancel, null);
      MVVM.Helper.AddOKCommand(Commands, OnOk, null);
      MVVM.Helper.AddApplyCommand(Commands, OnApply, null);
      // The SetDefaults command receives the group to reset as its parameter and ignores a null
      // one.
      Commands.Add<ApplicationSettings.Item>(OnSetDefaults, null, "SetDefaults",
        ResourceValue<string>.GetValue("SetDefaults"));
    }

    protected override void DoOnPropertyChanged(string propertyName, object newValue = null, object oldValue = null)
    {
      base.DoOnPropertyChanged(propertyName, newValue, oldValue);
      // Setting InitialGroup moves the selection. For example, if Model holds groups with Ids
      // "General" and "View", setting InitialGroup to "View" sets SelectedGroupIndex to 1. A
      // missing Model, a null or empty group name, or an Id that is not found leaves the selection
      // unchanged.
      if (propertyName == nameof(InitialGroup))
      {
        if (Model == null) return;
        string group = newValue as string;
        if (string.IsNullOrEmpty(group))
          return;
        int index = Collections.Helper.IndexOf(Model, i => string.Equals(i.Id, group), true);
        if (index < 0)
          return;
        SelectedGroupIndex = index;
      }
    }

    #endregion

    #region Commands handlers

    private void OnOk()
    {
      ApplicationSettings.Instance.SetDataFromEditor(Model);
      NavigateBack(true);
      Clear();
    }

    private void OnCancel()
    {
      NavigateBack(false);
      Clear();
    }

    private void OnSetDefaults(ApplicationSettings.Item item)
    {
      if (item == null) return;
      ApplicationSettings.Instance.SetDefaultValues(item);
    }

    private void OnApply()
    {
      ApplicationSettings.Instance.SetDataFromEditor(Model);
    }

    #endregion
  }
}
