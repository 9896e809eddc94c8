/*
 * A read-only visibility flag, plus a writable interface that redeclares it with a setter.
 */
namespace LorsaRa.Common
{
  public interface IVisible
	{
    #region Properties

    bool IsVisible { get; }

    #endregion
  }

  public interface IVisibleWritable : IVisible
  {
    #region Properties

    new bool IsVisible { get; set; }

    #endregion
  }
}
