using System;
using System.Linq;
using System.ComponentModel;

namespace LorsaRa.Common
{
	/// <summary>
	/// Named, versioned source whose data can be queried through LINQ. Property changes are raised
	/// through INotifyPropertyChanged.
	/// </summary>
	public interface IDataSource : INotifyPropertyChanged
	{
		/// <summary>
		/// Gets the name of Datasource.
		/// </summary>
		/// <value>The name.</value>
		String Name { get; }

		/// <summary>
		/// Gets the version of this datasource.
		/// </summary>
		/// <value>The version.</value>
		Version Version { get; }

		/// <summary>
		/// Gets a value indicating whether this instance is available.
		/// </summary>
		/// <value><c>true</c> if this instance is available; otherwise, <c>false</c>.</value>
		Boolean IsAvailable { get; }

		/// <summary>
		/// Queries the specified query.
		/// </summary>
		IQueryable<T> Query<T>();
	}
}
