/*
 * A read-only sealed flag, plus a writable form reporting whether sealing or unsealing is allowed.
 */
namespace LorsaRa.Common
{
	public interface ISealable
	{
    #region Properties

    bool IsSealed { get; }

    #endregion
  }

  public interface ISealableWritable : ISealable
  {
    #region Properties

    new bool IsSealed { get; set; }
    bool CanSeal { get; }
    bool CanUnseal { get; }

    #endregion
  }
}
