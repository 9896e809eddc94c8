namespace LorsaRa.Common
{
	/// <summary>
	/// A value that also carries an id and the provider it comes from.
	/// </summary>
	public interface IValueWithId<V, I>: IValue<V>
	{
    #region Properties

    IValueWithIdProvider<V, I> Provider { get; }
    I ValueId { get; }


    #endregion
  }
}
