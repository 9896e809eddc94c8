namespace LorsaRa.Common.WPF.Converters
{
  #region Using Directives

  using LorsaRa.Common.Collections;
  using System;
  using System.Collections.Generic;
  using System.Windows;
  using System.Windows.Controls;
  using System.Windows.Data;
  
  #endregion

  /// <summary>
  /// Represents an <see cref="IValueConverter"/> for <see cref="INotifyChangedList&lt;T&gt;"/>s.
  /// </summary>
  /// <typeparam name="T">The type of the list items.</typeparam>
  public class NotifyChangedToNotifyCollectionChangedListConverter<T> : IValueConverter
  {
    #region Fields

    /// <summary>
    /// Represents the singleton instance of <see cref="NotifyChangedToNotifyCollectionChangedListConverter&lt;T&gt;"/>.
    /// </summary>
    public static readonly NotifyChangedToNotifyCollectionChangedListConverter<T> Instance
      = new NotifyChangedToNotifyCollectionChangedListConverter<T>();
    #endregion

    #region IValueConverter Members

    /// <summary>
    /// Wraps an <see cref="INotifyChangedList&lt;T&gt;"/> into a list raising collection changed notifications.
    /// </summary>
    public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
      if (value is INotifyChangedList<T>)
      {
        // A new wrapper is made on each conversion, so two bindings never share one.
        return new NotifyChangedToNotifyCollectionChangedList<T>(value as INotifyChangedList<T>);
      }
      else if (null != parameter && System.Convert.ToBoolean(parameter))
      {
        return value;
      }
      return null;
    }

    /// <summary>
    /// Returns the list wrapped by a <see cref="NotifyChangedToNotifyCollectionChangedList&lt;T&gt;"/>.
    /// </summary>
    public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
      if (value is NotifyChangedToNotifyCollectionChangedList<T>)
      {
        // Unwraps back to the original list, the reverse of Convert.
        return (value as NotifyChangedToNotifyCollectionChangedList<T>).List;
      }
      else if (null != parameter && System.Convert.ToBoolean(parameter))
      {
        return value;
      }
      return null;
    }

    #endregion
  }
}
