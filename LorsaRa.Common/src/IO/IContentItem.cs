/*
 * A node in a tree of content items, holding current content and a settable original content.
 */
using LorsaRa.Common.Collections;



namespace LorsaRa.Common.IO
{
	public interface IContentItem<T>: IParent<IContentItem<T>>
	{
    #region Properties

    T Content { get; }
    T OriginalContent { get; set; }

    #endregion
  }
}
