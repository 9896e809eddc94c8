/*
 * Reports whether the implementing object is empty.
 */
namespace LorsaRa.Common
{
  public interface IEmpty
  {
    #region Properties

    bool IsEmpty { get; }

    #endregion
  }
}
