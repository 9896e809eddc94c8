/*
 * Checks, inside a using block, that a view model raises NavigateBackRequested exactly once with
 * the expected value. The constructor subscribes, the handler records the last value and counts
 * calls, and Dispose unsubscribes, then throws InvalidOperationException on a value mismatch or a
 * count other than one.
 */
namespace LorsaRa.Common
{
   using LorsaRa.Common.Events;
   using LorsaRa.Common.MVVM;
   using System;

   /// <summary>
   /// Assert navigateback requested event
   /// </summary>
   public class NavigateBackRequestedAssert : IDisposable
   {
      private int _counter;
      /// <summary>
      /// Stays null until the event fires, so an expected null passes the value check when nothing
      /// fired and the zero-count check reports it instead.
      /// </summary>
      private bool? _result;
      private LorsaRa.Common.MVVM.IViewModel _source;
      private bool? _expectedResult;

      /// <summary>
      /// Class constructor
      /// </summary>
      /// <param name="source">The source</param>
      /// <param name="expectedResult">The expected result</param>
      public NavigateBackRequestedAssert(IViewModel source, bool? expectedResult)
      {
         ValidationHelper.ValidateNonNullArgument(source, nameof(source));
         _source = source;
         _expectedResult = expectedResult;
         source.NavigateBackRequested += OnNavigateBackRequested;
      }
      
      /// <summary>
      /// Releases used resources
      /// </summary>
      public void Dispose()
      {
         _source.NavigateBackRequested -= OnNavigateBackRequested;
         _source = null;
         // Checked before the count, so with a non-null expectation and no event the message
         // reports a null actual result.
         if (_result != _expectedResult)
         {
            throw new InvalidOperationException(String.Format("Expected result: {0}, actual result: {1}.", _expectedResult, _result));
         }

         if (_counter == 0)
         {
            throw new InvalidOperationException("NavigateBackRequested event was not fired.");
         }

         if (_counter > 1)
         {
            throw new InvalidOperationException(String.Format("NavigateBackRequested event was fired too many times: {0}.", _counter));
         }
      }

      private void OnNavigateBackRequested(object sender, ValueEventArgs<bool?> e)
      {
         // On repeated events only the last value is kept.
         _result = e.Value;
         ++_counter;
      }
   }
}
