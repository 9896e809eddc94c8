/*
 * Declares finding text in a list of items, which yields a list of matching items, and replacing
 * text in one match or in all of them. Each operation has a matching Can check, and only finding
 * takes a cancellation token.
 */
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace LorsaRa.Common.Text
{
    public interface IFindAndReplaceService
    {
        bool CanFind(IList data, string text);
        bool CanReplace(IMatchingItem item, string text, string replacementText);
        bool CanReplaceAll(Collections.IListWithCurrent<IMatchingItem> data, string text, string replacementText);
        Task<Collections.IListWithCurrent<IMatchingItem>> Find(IList data, string text, CancellationToken cancellationToken);
        Task Replace(IMatchingItem item, string text, string replacementText);
        Task ReplaceAll(Collections.IListWithCurrent<IMatchingItem> data, string text, string replacementText);
    }
}
