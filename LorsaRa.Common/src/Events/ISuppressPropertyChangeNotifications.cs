using System;

namespace LorsaRa.Common.Events
{
  /// <summary>
  /// this object support suppressing events about property change
  /// </summary>
  public interface ISuppressPropertyChangeNotifications
  {
    bool SuppressingChangeNotifications { get; }
    /// <summary>
    /// Suppression lasts until the returned object is disposed.
    /// </summary>
    IDisposable SuppressChangeNotifications(string propertyName);
  }
}
