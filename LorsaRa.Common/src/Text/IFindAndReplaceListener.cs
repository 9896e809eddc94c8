/*
 * Declares a listener that receives the current match through OnCurrentChanged, with events for a
 * changed current match and for text searching being enabled or disabled.
 */
using LorsaRa.Common.Events;
using LorsaRa.Common.MVVM;
using LorsaRa.Common.PropertyDefinitions;
using LorsaRa.Common.Services;
using System;

namespace LorsaRa.Common.Text
{
    public interface IFindAndReplaceListener
    {
        event EventHandler<ValueEventArgs<IMatchingItem>> CurrentChanged;
        event EventHandler<EventArgs> TextSearchingEnabled;
        event EventHandler<EventArgs> TextSearchingDisabled;

        void OnCurrentChanged(IMatchingItem newValue);
    }
}
