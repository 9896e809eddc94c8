namespace LorsaRa.Common
{
   using System;
   using System.ComponentModel;

   /// <summary>
   /// Helper class to keep track if properties change
   /// </summary>
   public class PropertyChangedAssert : IDisposable
   {
      private string _propertyName;
      private int _requestedCount;
      private INotifyPropertyChanged _source;

      /// <summary>
      /// Class constructor
      /// </summary>
      /// <param name="source">Object to observe</param>
      /// <param name="propertyName">Name of the property. If null the count parameter will be a sum of all properties.</param>
      /// <param name="expectedCount">Numbers of time this property was changed. 0 if the property may not change.</param>
      public PropertyChangedAssert(INotifyPropertyChanged source, string propertyName, int expectedCount = 1)
      {
         // The instance must be disposed, usually with using, for the check to run and the handler
         // to be removed.
         ValidationHelper.ValidateNonNullArgument(source, nameof(source));
         _source = source;
         _propertyName = propertyName;
         _requestedCount = expectedCount;
         source.PropertyChanged += OnPropertyChanged;
      }

      /// <summary>
      /// Gets the amount of times the property changed
      /// </summary>
      public int ObservedCount
      {
         get;
         private set;
      }

      /// <summary>
      /// Releases used resources.
      /// </summary>
      /// <exception cref="InvalidOperationException">Requested property changed event count doesn&apos;t match actual event count.</exception>
      public void Dispose()
      {
         _source.PropertyChanged -= OnPropertyChanged;
         _source = null;
         // Nothing is thrown when the counts match, including when zero changes were requested and
         // none happened.
         if (_requestedCount != ObservedCount)
         {
            var name = (_propertyName ?? "ANY PROPERTY");

            // This message is chosen before the zero-request case, so with count 0 and no changes
            // the check has already passed.
            if (this.ObservedCount == 0)
            {
               throw new InvalidOperationException("Property: " + name + " did not change.");
            }
            if (_requestedCount == 0)
            {
               throw new InvalidOperationException("Property: " + name + " changed.");
            }
            
            throw new InvalidOperationException(string.Format("Property: {0} changed {1} times, it was requested {2}.", name, this.ObservedCount, _requestedCount));
         }
      }

      private void OnPropertyChanged(object sender, PropertyChangedEventArgs e)
      {
         // A null or empty name counts every notification, including ones for other properties.
         if (string.IsNullOrEmpty(_propertyName))
         {
            ObservedCount++;
            return;
         }

         // Compared through SinglePropertyName, so the event must name exactly this property to be
         // counted.
         if (Events.Helper.SinglePropertyName(e) == _propertyName)
         {
            ObservedCount++;
         }
      }
   }
}
