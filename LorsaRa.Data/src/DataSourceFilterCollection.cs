/*
 * Groups data source filters and mirrors their combined state as three observable flags:
 * IsLoading, IsCancelRequested and IsCanceled. When filters are added or removed, the collection
 * adds or removes itself as a weak PropertyChanged listener on them. Each filter change is routed
 * through ReceiveWeakEvent to OnFilterPropertyChanged, which recomputes the flags from all
 * filters. The private _cancelWasRequested flag carries state between events: a cancel request
 * sets it, and a filter starting a new load clears it. Cancel, LoadItems and Wait forward the call
 * to each filter in list order.
 */
namespace LorsaRa.Data
{
    using LorsaRa.Common;
    using LorsaRa.Common.Collections;
    using LorsaRa.Common.Events;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows;
    using System.ComponentModel;

    public class DataSourceFilterCollection : NotifyChangeList<IDataSourceFilter>, IWeakEventListener
    {
        /// <summary>
        /// Latched when any filter reports IsCancelRequested turning true, and cleared when any
        /// filter starts loading. IsCanceled needs this because a filter's own request flag may
        /// already be false by the time loading stops.
        /// </summary>
        private bool _cancelWasRequested = false;
        private bool _isCanceled = false;
        private bool _isCancelRequested = false;
        private bool _isLoading = false;

        public DataSourceFilterCollection() { }

        public DataSourceFilterCollection(IEnumerable<IDataSourceFilter> filters)
            : base(filters, true)
        {
        }

        public bool IsLoading
        {
            get
            {
                return this._isLoading;
            }

            // Private because it is only derived from the filters in SetIsLoading; the change
            // check is passed so that unchanged values can be told apart.
            private set
            {
                this.SetValue("IsLoading", this._isLoading != value, value, this._isLoading, _ =>
                {
                    this._isLoading = value;
                }, true);
            }
        }

        public bool IsCancelRequested
        {
            get
            {
                return this._isCancelRequested;
            }

            set
            {
                this.SetValue("IsCancelRequested", this._isCancelRequested != value, value, this._isCancelRequested, _ =>
                {
                    this._isCancelRequested = value;
                }, true);
            }
        }

        public bool IsCanceled
        {
            get
            {
                return this._isCanceled;
            }

            set
            {
                this.SetValue("IsCanceled", this._isCanceled != value, value, this._isCanceled, _ =>
                {
                    this._isCanceled = value;
                }, true);
            }
        }

        public void Cancel()
        {
            if (this.Count == 0)
            {
                return;
            }

            foreach (var filter in this)
            {
                filter.Cancel();
            }            
        }

        public void LoadItems()
        {
            if (this.Count == 0)
            {
                return;
            }

            foreach (var filter in this)
            {
                filter.LoadItems();
            }            
        }

        public void Wait()
        {
            if (this.Count == 0)
            {
                return;
            }

            // Filters are waited on one after another, so this returns only after the last
            // filter's Wait returns.
            foreach (var filter in this)
            {
                filter.Wait();
            }            
        }

        #region IWeakEventListener Members

        public bool ReceiveWeakEvent(System.Type managerType, object sender, System.EventArgs e)
        {
            // Only PropertyChangedEventManager events are handled; returning true for every
            // manager type marks the event as handled.
            if (managerType == typeof(PropertyChangedEventManager))
            {
                this.OnFilterPropertyChanged(sender, (System.ComponentModel.PropertyChangedEventArgs)e);
            }

            return true;
        }

        #endregion

        protected override void OnCollectionChanged(System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            base.OnCollectionChanged(e);

            // Either list may be null depending on the change kind, for example no OldItems on an
            // add, so both are guarded before use.
            var oldItems = e.OldItems.IsNull() ? null : e.OldItems.OfType<IDataSourceFilter>();
            var newItems = e.NewItems.IsNull() ? null : e.NewItems.OfType<IDataSourceFilter>();

            if (!oldItems.IsNullOrEmpty())
            {
                foreach (var filter in oldItems)
                {
                    // An empty property name subscribes to, or unsubscribes from, all property
                    // changes of the filter. The weak manager keeps this collection from holding
                    // the filters alive, and the reverse holds too.
                    PropertyChangedEventManager.RemoveListener(filter, this, string.Empty);
                }
            }

            if (!newItems.IsNullOrEmpty())
            {
                foreach (var filter in newItems)
                {
                    PropertyChangedEventManager.AddListener(filter, this, string.Empty);
                }
            }
        }

        /// <summary>
        /// Only IsLoadingItems and IsCancelRequested matter here; all other property names are
        /// ignored.
        /// </summary>
        private void OnFilterPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "IsLoadingItems":
                    // A filter that starts loading begins a fresh run, so an earlier cancel no
                    // longer counts. For example, a cancel followed by a reload leaves IsCanceled
                    // false when the reload ends.
                    if ((sender as IDataSourceFilter).IsLoadingItems)
                    {
                        this._cancelWasRequested = false;
                    }

                    this.SetIsLoading();
                    this.SetIsCanceled();
                    break;
                case "IsCancelRequested":
                    // Requires the event args to be the LorsaRa.Common.Events subtype carrying
                    // NewValue, since the cast result is used without a null check. Only a change
                    // to true latches the flag.
                    if ((bool)((e as LorsaRa.Common.Events.PropertyChangedEventArgs).NewValue))
                    {
                        this._cancelWasRequested = true;
                    }

                    this.SetIsCancelRequested();
                    break;
            }
        }

        private void SetIsLoading()
        {
            this.IsLoading = this.Any(f => f.IsLoadingItems);
        }

        private void SetIsCancelRequested()
        {
            this.IsCancelRequested = this.Any(f => f.IsCancelRequested);
        }

        private void SetIsCanceled()
        {
            // Example: filters A and B are loading and A gets a cancel request, which latches the
            // flag. When A stops, B is still loading, so the result is false. When B stops, all
            // filters are idle and the latch is set, so IsCanceled becomes true.
            this.IsCanceled = this.All(f => !f.IsLoadingItems) && this._cancelWasRequested;
        }
    }
}
