/*
 * Keeps Items as the filtered, sorted result of querying the current data source. LoadItems
 * cancels any running load and captures DataSource, Condition and Comparer. It then runs the query
 * as a long-running task on the default scheduler. A continuation on the configured scheduler
 * publishes Items and clears the flags, but only if its CancellationTokenSource is still the
 * current one, so Cancel or a newer LoadItems makes older results be dropped. A change of
 * DataSource or AutoLoadItems reported to DoOnPropertyChanged starts a load while AutoLoadItems is
 * true.
 */
namespace LorsaRa.Data
{
    using LorsaRa.Common.Conditions;
    using LorsaRa.Common.Events;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;

    /// <summary>
    /// Loads the items of a data source that satisfy Condition, sorted by Comparer, on a worker
    /// thread; Items and IsLoadingItems change on the given scheduler (Items first).
    /// </summary>
    public class DataSourceFilter<T> : NotifyPropertyChange, IDataSourceFilter<T, T>
    {
        private readonly TaskScheduler _scheduler;
        private IDataSource _dataSource;
        private ICondition<T> _condition;
        private IComparer<T> _comparer;
        private IList<T> _items;
        private bool _autoLoadItems;
        private bool _isLoadingItems;
        private bool _isCancelRequested;
        /// <summary>
        /// Identifies the current load. A continuation compares against it to tell whether its
        /// result is still wanted; null means no load is in flight.
        /// </summary>
        private CancellationTokenSource _cancellation;
        /// <summary>
        /// The last started query task, which Wait blocks on.
        /// </summary>
        private Task<List<T>> _loading;

        public DataSourceFilter(IDataSource dataSource, TaskScheduler scheduler)
        {
            _dataSource = dataSource;
            // Without a scheduler, continuations run on the thread pool.
            _scheduler = scheduler ?? TaskScheduler.Default;
        }

        public IDataSource DataSource
        {
            get { return _dataSource; }
            // Changes are detected by reference comparison.
            set { SetValue("DataSource", _dataSource != value, value, ref _dataSource, false); }
        }

        public ICondition<T> Condition
        {
            get { return _condition; }
            set { SetValue("Condition", _condition != value, value, ref _condition, false); }
        }

        public IComparer<T> Comparer
        {
            get { return _comparer; }
            set { SetValue("Comparer", _comparer != value, value, ref _comparer, false); }
        }

        public IList<T> Items
        {
            get { return _items; }
            set { SetValue("Items", _items != value, value, ref _items, false); }
        }

        /// <summary>
        /// When set, the items load as soon as a data source is set.
        /// </summary>
        public bool AutoLoadItems
        {
            get { return _autoLoadItems; }
            set { SetValue("AutoLoadItems", _autoLoadItems != value, value, ref _autoLoadItems, false); }
        }

        public bool IsLoadingItems
        {
            get { return _isLoadingItems; }
            protected set { SetValue("IsLoadingItems", _isLoadingItems != value, value, ref _isLoadingItems, false); }
        }

        public bool IsCancelRequested
        {
            get { return _isCancelRequested; }
            private set { SetValue("IsCancelRequested", _isCancelRequested != value, value, ref _isCancelRequested, false); }
        }

        public Predicate<string> SkipConditionChangePredicate { get; set; }

        public Action<Exception> ExceptionHandleMethod { get; set; }

        public void LoadItems()
        {
            // Cancelling first sets _cancellation to null, so the previous load's continuation
            // returns without touching Items.
            Cancel();
            var dataSource = DataSource;
            if (dataSource == null || !dataSource.IsAvailable)
            {
                // An unavailable source clears Items at once instead of leaving the old results.
                Items = null;
                IsCancelRequested = false;
                IsLoadingItems = false;
                return;
            }

            // These locals freeze the settings for this run, so later property changes do not
            // alter a query in progress.
            var condition = Condition;
            var comparer = Comparer;
            var cancellation = _cancellation = new CancellationTokenSource();
            var token = cancellation.Token;
            IsCancelRequested = false;
            IsLoadingItems = true;

            // Passing the token also cancels the task if it has not started yet.
            _loading = Task.Factory.StartNew(() =>
            {
                var items = new List<T>();
                foreach (var item in dataSource.Query<T>())
                {
                    // Cancellation is checked once per item, so a stall inside the source's
                    // enumerator is noticed only at the next item.
                    token.ThrowIfCancellationRequested();
                    if (condition == null || condition.IsSatisfied(item))
                        items.Add(item);
                }
                if (comparer != null)
                    items.Sort(comparer);
                return items;
            }, token, TaskCreationOptions.LongRunning, TaskScheduler.Default);

            // This continuation runs for every outcome (completed, faulted or cancelled) on
            // _scheduler.
            _loading.ContinueWith(task =>
            {
                // A newer load or a cancel has taken over.
                if (cancellation != _cancellation)
                    return;
                _cancellation = null;
                // Only a completed run replaces Items. A fault goes to ExceptionHandleMethod when
                // that is set and is otherwise dropped; in both that case and a cancel, Items
                // keeps its old value.
                if (task.Status == TaskStatus.RanToCompletion)
                    Items = task.Result;
                else if (task.IsFaulted && ExceptionHandleMethod != null)
                    ExceptionHandleMethod(task.Exception.GetBaseException());
                IsCancelRequested = false;
                IsLoadingItems = false;
            }, CancellationToken.None, TaskContinuationOptions.None, _scheduler);
        }

        public void Cancel()
        {
            var cancellation = _cancellation;
            if (cancellation == null)
                return;
            _cancellation = null;
            IsCancelRequested = true;
            // IsCancelRequested is true only while cancellation.Cancel runs, so observers see a
            // brief true-then-false change.
            cancellation.Cancel();
            IsCancelRequested = false;
            IsLoadingItems = false;
        }

        /// <summary>
        /// Waits for the running query; the items are set afterwards on the scheduler.
        /// </summary>
        public void Wait()
        {
            var loading = _loading;
            if (loading == null)
                return;
            try
            {
                // This returns when the query task ends, swallowing a cancelled or faulted task's
                // exception. The continuation that sets Items may not have run on the scheduler
                // yet.
                loading.Wait();
            }
            catch (AggregateException)
            {
            }
        }

        protected override void DoOnPropertyChanged(string propertyName, object newValue = null, object oldValue = null)
        {
            base.DoOnPropertyChanged(propertyName, newValue, oldValue);
            // The base notification runs first, then the load. Setting AutoLoadItems to true loads
            // at once.
            if (AutoLoadItems && (propertyName == "DataSource" || propertyName == "AutoLoadItems"))
                LoadItems();
        }
    }
}
