/*
 * Drives a find-and-replace dialog over the list held in Model, leaving matching and replacing to
 * IFindAndReplaceService. Find stores the service's matches in Result, a list with a current item,
 * and Next and Previous step through that list with wrap-around. Replace passes the current item
 * back to the service, and ReplaceAll passes the whole result. IsBusy blocks every command while
 * an async operation runs. Listener is told of the current match whenever Result, Listener or the
 * current position changes.
 */
using System;
using System.Threading;
using System.Collections;
using LorsaRa.Common.MVVM;
using LorsaRa.Common.Collections;

namespace LorsaRa.Common.Text
{
    public class FindAndReplaceViewModel : WindowViewModelBase<IList>, IFindAndReplaceViewModel
    {
        private IListWithCurrent<IMatchingItem> _result;
        private string _text;
        private bool _isBusy;
        private string _replacementText;
        private CancellationTokenSource _searchCancellationTokenSource;
        private IFindAndReplaceListener _listener;

        public FindAndReplaceViewModel(IFindAndReplaceService findAndReplaceService)
        {
            ValidationHelper.ValidateNonNullArgument(findAndReplaceService);

            FindAndReplaceService = findAndReplaceService;
        }

        public IFindAndReplaceService FindAndReplaceService { get; }

        public bool IsBusy
        {
            get { return _isBusy; }
            private set { SetValue(nameof(IsBusy), _isBusy != value, value, ref _isBusy); }
        }

        public IFindAndReplaceListener Listener
        {
            get { return _listener; }
            set { SetValue(nameof(Listener), _listener != value, value, ref _listener); }
        }

        public string ReplacementText
        {
            get { return _replacementText; }
            set { SetValue(nameof(ReplacementText), _replacementText != value, value, ref _replacementText); }
        }

        public LorsaRa.Common.Collections.IListWithCurrent<IMatchingItem> Result
        {
            get { return _result; }
            private set { SetValue(nameof(Result), _result != value, value, ref _result); }
        }

        public string Text
        {
            get { return _text; }
            set { SetValue(nameof(Text), _text != value, value, ref _text); }
        }
        
        public void CancelSearching()
        {
            // A Find that is awaiting the service receives OperationCanceledException and sets
            // Result to null. The field is then nulled, leaving nothing for the getter to dispose.
            _searchCancellationTokenSource?.Cancel();
            _searchCancellationTokenSource?.Dispose();
            _searchCancellationTokenSource = null;
        }

        /// <summary>
        /// Each read disposes the previous source and creates a new one, so CancelSearching can
        /// cancel only the newest Find.
        /// </summary>
        private CancellationTokenSource SearchCancellationTokenSource
        {
            get
            {
                _searchCancellationTokenSource?.Dispose();
                _searchCancellationTokenSource = new CancellationTokenSource();
                return _searchCancellationTokenSource;
            }
        }

        /// <summary>
        /// Setting Listener passes the current match to the new listener at once. Replacing Result
        /// tells the existing listener of the new current item, or of null when Result is null.
        /// </summary>
        protected override void DoOnPropertyChanged(string propertyName, object newValue = null, object oldValue = null)
        {
            base.DoOnPropertyChanged(propertyName, newValue, oldValue);
            if (propertyName == nameof(Listener))
            {
                (newValue as IFindAndReplaceListener)?.OnCurrentChanged(Result?.Current);
                return;
            }

            if (propertyName == nameof(Result))
            {
                Listener?.OnCurrentChanged((newValue as IListWithCurrent<IMatchingItem>)?.Current);
                return;
            }
        }
        protected override void InitCommands()
        {
            Commands.Add(Find, CanFind, nameof(Find), ResourceValue<string>.GetValue(nameof(Find)), null);
            Commands.Add(Previous, CanPrevious, nameof(Previous), ResourceValue<string>.GetValue(nameof(Previous)), null);
            Commands.Add(Next, CanNext, nameof(Next), ResourceValue<string>.GetValue(nameof(Next)), null);
            Commands.Add(Replace, CanReplace, nameof(Replace), ResourceValue<string>.GetValue(nameof(Replace)), null);
            Commands.Add(ReplaceAll, CanReplaceAll, nameof(ReplaceAll), ResourceValue<string>.GetValue(nameof(ReplaceAll)), null);
        }

        /// <summary>
        /// Every Can method requires IsBusy to be false, so no command can start while Find,
        /// Replace or ReplaceAll is still awaiting.
        /// </summary>
        private bool CanFind()
        {
            return !IsBusy && FindAndReplaceService.CanFind(Model, Text);
        }

        private bool CanNext()
        {
            // A null Result does not compare as greater than zero, so stepping stays disabled
            // until a Find produces matches.
            return !IsBusy && Result?.Count > 0;
        }

        private bool CanPrevious()
        {
            return !IsBusy && Result?.Count > 0;
        }

        private bool CanReplace()
        {
            return !IsBusy && FindAndReplaceService.CanReplace(Result?.Current, Text, ReplacementText);
        }

        private bool CanReplaceAll()
        {
            return !IsBusy && FindAndReplaceService.CanReplaceAll(Result, Text, ReplacementText);
        }

        private async System.Threading.Tasks.Task Find()
        {
            if (!CanFind())
                return;

            IsBusy = true;
            try
            {
                // The token comes from a fresh source on each call.
                Result = await FindAndReplaceService.Find(Model, Text, SearchCancellationTokenSource.Token);
            }
            catch (OperationCanceledException)
            {
                // A cancelled search clears the previous matches rather than leaving stale ones in
                // place.
                Result = null;
            }
            IsBusy = false;
        }

        private void Next()
        {
            if (!CanNext())
                return;

            // Wraps around to the start: with Count 3 and CurrentIndex 2, Next moves to 0.
            if (Result.CurrentIndex == Result.Count - 1)
            {
                Result.CurrentIndex = 0;
            }
            else
            {
                ++Result.CurrentIndex;
            }

            // Changing CurrentIndex does not raise a change of the Result property, so the
            // listener is notified explicitly here.
            Listener?.OnCurrentChanged(Result?.Current);

            return;
        }

        private void Previous()
        {
            if (!CanPrevious())
                return;

            // Wraps around to the end: from index 0 with Count 3, Previous moves to 2.
            if (Result.CurrentIndex == 0)
            {
                Result.CurrentIndex = Result.Count - 1;
            }
            else
            {
                --Result.CurrentIndex;
            }

            Listener?.OnCurrentChanged(Result?.Current);

            return;
        }

        private async System.Threading.Tasks.Task Replace()
        {
            if (!CanReplace())
                return;

            IsBusy = true;
            // Result is not refreshed after the replacement, so the stored matches stay as they
            // were found.
            await FindAndReplaceService.Replace(Result?.Current, Text, ReplacementText);
            IsBusy = false;
        }

        private async System.Threading.Tasks.Task ReplaceAll()
        {
            if (!CanReplaceAll())
                return;

            IsBusy = true;
            await FindAndReplaceService.ReplaceAll(Result, Text, ReplacementText);
            IsBusy = false;
        }
    }
}
