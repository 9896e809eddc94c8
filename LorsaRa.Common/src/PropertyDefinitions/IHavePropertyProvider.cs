/*
 * Exposes the property provider an object offers.
 */
using LorsaRa.Common.PropertyDefinitions;

namespace LorsaRa.Common.PropertyDefinitions
{
  public interface IHavePropertyProvider
  {
    #region Properties

    IPropertyProvider PropertyProvider { get; }

    #endregion
  }
}
