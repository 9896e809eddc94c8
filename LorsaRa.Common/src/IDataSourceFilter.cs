using System;
using System.Collections.Generic;
using System.ComponentModel;
using LorsaRa.Common.Conditions;

namespace LorsaRa.Common
{
    /// <summary>
    /// Represent a interface for a data source filter implementation.
    /// </summary>
    /// <seealso cref="System.ComponentModel.INotifyPropertyChanged" />
    public interface IDataSourceFilter : INotifyPropertyChanged
    {
        IDataSource DataSource { get; set; }

        bool AutoLoadItems { get; set; }

        bool IsLoadingItems { get; }

        bool IsCancelRequested { get; }

        /// <summary>
        /// Property names matching this predicate do not trigger a reaction to a condition change.
        /// </summary>
        Predicate<string> SkipConditionChangePredicate { get; set; }

        /// <summary>
        /// Receives exceptions that occur while loading.
        /// </summary>
        Action<Exception> ExceptionHandleMethod { get; set; }

        /// <summary>
        /// Loads items into the filter's Items. Cancel and Wait control a load that is in progress.
        /// </summary>
        void LoadItems();

        void Cancel();

        void Wait();
    }

    /// <summary>
    /// Represent a interface for a data source filter implementation.
    /// </summary>
    /// <typeparam name="TS">The type of the source.</typeparam>
    /// <typeparam name="TR">The type of the result.</typeparam>
    /// <seealso cref="LorsaRa.Common.IDataSourceFilter" />
    public interface IDataSourceFilter<TS, TR> : IDataSourceFilter
    {
        ICondition<TS> Condition{ get; set; }
        IComparer<TR> Comparer{ get; set; }
        IList<TR> Items{ get; }
    }
}
