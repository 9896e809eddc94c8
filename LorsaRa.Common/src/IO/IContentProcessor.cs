/*
 * Tests whether content under a parent item can be handled, then processes it into a result.
 */
using LorsaRa.Common;

namespace LorsaRa.Common.IO
{
  public interface IContentProcessor<T>
  {
    #region Methods

    bool CanProcess(T content, IContentItem<T> parent);
    ContentProcessingResult<T> Process(T content, IContentItem<T> parent);

    #endregion
  }
}
