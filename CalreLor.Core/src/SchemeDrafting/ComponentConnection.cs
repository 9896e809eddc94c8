/*
 * Wraps a Product as a view model and keeps the array of products offered as candidates, which the
 * constructor checks with ValidateNonNullOrEmptyArgument before storing; it defines no commands.
 */
using LorsaRa.Common;
using LorsaRa.Common.MVVM;
using LorsaRa.Products;

namespace CalreLor.Core.SchemeDrafting
{
  public class ComponentConnection : SimpleViewModelBase<Product>
  {
    #region Construtors

    public ComponentConnection(Product model, Product[] availableComponents) : base(model)
    {
      ValidationHelper.ValidateNonNullOrEmptyArgument(availableComponents, "availableComponents");
      AvailableComponents = availableComponents;
    }

    #endregion

    #region Properties

    public Product[] AvailableComponents { get; private set; }

    #endregion

    #region Protected Methods

    protected override void InitCommands()
    {
      //nothing to do here
    }

    #endregion
  }
}
