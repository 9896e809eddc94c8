namespace LorsaRa.Common.Events
{
	/// <summary>
	/// This object supports registering event handlers - it contains
	/// objects that provide the events directly or using sub changes.
	/// </summary>
	public interface IRegisterEventHandlers
	{
    #region Methods

    /// <summary>
    /// Attaches handlers to the contained objects that raise events.
    /// </summary>
    void RegisterEventHandlers();

    #endregion
  }
}
