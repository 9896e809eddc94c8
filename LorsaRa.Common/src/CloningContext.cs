/*
 * Holds a single DeepClone flag, set once in the constructor and read-only afterwards.
 */
namespace LorsaRa.Common
{
  public class CloningContext
  {
    #region ctor

    public CloningContext(bool deepClone)
    {
      DeepClone = deepClone;
    }

    #endregion

    #region Public properties

    public bool DeepClone { get; private set; }

    #endregion
  }
}
