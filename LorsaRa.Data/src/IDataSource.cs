/*
 * Declares the data source contract: identity by Guid, change notification, descriptive and status
 * data, item origin tagging, typed equality and LINQ querying.
 */
namespace LorsaRa.Data
{
    using LorsaRa.Common;
    using System;
    using System.ComponentModel;
    using System.Linq;

    public interface IDataSource : IId<Guid>, INotifyPropertyChanged, LorsaRa.Common.IDataSource
    {
        string Name { get; }
        string Description { get; }
        Version Version { get; }
        bool IsAvailable { get; }
        string StatusInfo { get; }
        bool SetItemOrigin(object item);
        bool Equals<T>(T item1, T item2);
        IQueryable<T> Query<T>();
    }
}
