/*
 * Adds write access to culture-keyed values: removal by culture, plus CurrentUI, Current and
 * Invariant redeclared with setters over IMultiCulture<T>.
 */
using System.Globalization;

namespace LorsaRa.Common.Collections
{
  public interface IMultiCultureValueWritableBase: IMultiCultureValueBase
  {
    #region Methods

    bool Remove(CultureInfo culture);

    #endregion
  }

  public interface IMultiCultureWritable<T> : IMultiCultureValueWritableBase, IMultiCulture<T>
  {
    #region Properties

    new T CurrentUI { get; set; }
    new T Current { get; set; }
    new T Invariant { get; set; }


    #endregion
  }
}
