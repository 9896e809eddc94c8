/*
 * Declares filters that load items from a data source asynchronously, with loading and cancel
 * state, and a typed variant exposing condition, comparer and resulting items.
 */
namespace LorsaRa.Data
{
    using LorsaRa.Common;
    using LorsaRa.Common.Conditions;
    using LorsaRa.Common.PropertyDefinitions;
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;

    public interface IDataSourceFilter : INotifyPropertyChanged
    {
        IDataSource DataSource { get; set; }
        bool AutoLoadItems { get; set; }
        bool IsLoadingItems { get; }
        bool IsCancelRequested { get; }
        Predicate<string> SkipConditionChangePredicate { get; set; }
        Action<Exception> ExceptionHandleMethod { get; set; }
        void LoadItems();
        void Cancel();
        void Wait();
    }

    public interface IDataSourceFilter<TS, TR> : IDataSourceFilter
    {
        ICondition<TS> Condition { get; set; }
        IComparer<TR> Comparer { get; set; }
        IList<TR> Items { get; }
    }
}
