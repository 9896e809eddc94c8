/*
 * Builds a dialog view model that pairs each main fuse with an RCCB by position and holds that
 * pair list as its model. The full RCCB array is kept in Rccbs, and the dialog closes through OK
 * or Cancel, which navigate back with true and false respectively.
 */
using System.Collections.Generic;
using LorsaRa.Common;
using LorsaRa.Common.Collections;
using LorsaRa.Common.Events;
using LorsaRa.Common.MVVM;
using LorsaRa.Products;

namespace CalreLor.Core.SchemeDrafting
{
  public class MainFuseConnectionsViewModel : WindowViewModelBase<List<MainFuseConnectionsViewModel.Item>>
  {
    #region Construtors

    public MainFuseConnectionsViewModel(Product[] mainFuses, Product[] rccbs)
    {
      ValidationHelper.ValidateNonNullOrEmptyArgument(mainFuses, "mainFuses");
      ValidationHelper.ValidateNonNullOrEmptyArgument(rccbs, "rccbs");

      var connections = new List<Item>();

      // i advances only when an RCCB is taken. With 3 fuses and 2 RCCBs the pairs are (F0,R0),
      // (F1,R1), (F2,null); any surplus RCCBs stay unpaired but remain in Rccbs.
      int i = 0;
      foreach (var mainFuse in mainFuses)
      {
        if (i < rccbs.Length)
        {
          connections.Add(new Item(mainFuse, rccbs[i++]));
        }
        else
        {
          connections.Add(new Item(mainFuse, null));
        }
      }

      Model = connections;
      Rccbs = rccbs;

      WindowTitle = ResourceValue<string>.GetValue("MainFuseConfiguration");
    }

    #endregion

    #region Properties

    public Product[] Rccbs { get; private set; }

    #endregion

    #region Overrides

    protected override void InitCommands()
    {
      LorsaRa.Common.MVVM.Helper.AddCancelCommand(Commands, OnCancel);
      LorsaRa.Common.MVVM.Helper.AddOKCommand(Commands, OnOk);
    }

    #endregion

    #region Methods

    private void OnCancel()
    {
      NavigateBack(false);
    }

    private void OnOk()
    {
      NavigateBack(true);
    }

    #endregion

    #region Nested Types

    /// <summary>
    /// One row of the dialog: the fuse is fixed, while the RCCB is settable and passes to SetValue
    /// whether the new value differs from the current one.
    /// </summary>
    public class Item : NotifyPropertyChangeSimple
    {
      private Product _rccb;
      #region Construtors

      public Item(Product mainFuse, Product rccb)
      {
        MainFuse = mainFuse;
        _rccb = rccb;
      }

      #endregion

      #region Properties

      public Product MainFuse { get; private set; }

      public Product Rccb
      {
        get { return _rccb; }
        set
        {
          SetValue(nameof(Rccb), _rccb != value, value, ref _rccb);
        }
      }

      #endregion
    }

    #endregion
  }
}
