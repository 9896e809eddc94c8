/*
 * Holds the application's chosen culture as one shared instance and keeps it in step with the
 * current thread's culture. Initialize builds the instance, and its constructor copies the thread
 * culture into Culture. Later Culture changes flow back through DoOnPropertyChanged to the thread
 * culture and UI culture, and they reset the cached week-day order. SetTemporaryCulture swaps the
 * thread cultures without touching Culture and returns an object whose Dispose puts the saved pair
 * back. Clear must run before Initialize can succeed a second time.
 */
using LorsaRa.Common.Collections;
using LorsaRa.Common.Events;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace LorsaRa.Common
{
    public class CultureSelector : NotifyPropertyChangeSimple
    {
        private CultureInfo _culture;
        /// <summary>
        /// Set while a synchronization runs, so a nested call returns at once. An example is the
        /// push back to the thread that a Culture change would start while the thread culture is
        /// being copied into Culture.
        /// </summary>
        private bool _synchronizingThreadCulture;
        /// <summary>
        /// Week days ordered from the culture's first day. It stays null until
        /// CurrentCultureWeekDays builds it and is reset to null whenever Culture changes.
        /// </summary>
        private IList<DayOfWeek> _currentCultureWeekDays;
        
        private CultureSelector()
        {
            // Pulls the thread culture into Culture. A failure, such as a thread culture missing
            // from the usable list, is logged and leaves Culture null.
            SynchronizeThreadCulture(false);
        }
        
        public static CultureSelector Instance { get; private set; }

        /// <summary>
        /// Throws on a second call unless Clear has reset Instance in between.
        /// </summary>
        public static void Initialize()
        {
            if (Instance != null)
            {
                throw new InvalidOperationException("CultureSelector is already initialized.");
            }

            Instance = new CultureSelector();
        }

        public static void Clear()
        {
            Instance = null;
        }

        public CultureInfo[] UsableCultures => CultureInfoHelper.UsableCultures;

        /// <summary>
        /// Except also drops duplicate cultures, because it yields each remaining item only once.
        /// </summary>
        public IEnumerable<CultureInfo> UsableCulturesWithoutInvariant =>
            CultureInfoHelper.UsableCultures.Except(CultureInfo.InvariantCulture);

        public CultureInfo Culture
        {
            get { return _culture; }
            set { this.SetValue(nameof(Culture), !EqualityComparer<CultureInfo>.Default.Equals(value, _culture), value, ref _culture); }
        }
        
        public IEnumerable<DayOfWeek> CurrentCultureWeekDays
        {
            get
            {
                if (_currentCultureWeekDays.IsNull())
                {
                    // Enum values start at Sunday. The loop moves the first item to the end until
                    // the culture's first day leads. For a Monday-first culture it takes one pass,
                    // turning Sun..Sat into Mon..Sun. It reads _culture directly, so Culture must
                    // be set before this getter is used.
                    _currentCultureWeekDays = ((DayOfWeek[])Enum.GetValues(typeof(DayOfWeek))).ToList();
                    DayOfWeek firstDayOfWeek = _culture.DateTimeFormat.FirstDayOfWeek;
                    while (_currentCultureWeekDays.First() != firstDayOfWeek)
                    {
                        _currentCultureWeekDays.Move(0, _currentCultureWeekDays.Count - 1);
                    }
                }

                return _currentCultureWeekDays;
            }
        }
        
        public IDisposable SetTemporaryCulture(CultureInfo culture)
        {
            // A null result means nothing changed, and a using statement accepts null, so callers
            // can wrap the call either way. The comparison is with Culture, not with the thread's
            // current culture.
            if ((culture == null) || Equals(culture, Culture))
            {
                return null;
            }

            // Both thread cultures are saved before anything is set, so Dispose restores the exact
            // previous pair and nested calls unwind in reverse order.
            CultureInfo uiCulture = CultureInfoHelper.GetCurrentCulture(ThreadCultureModes.UICulture);
            CultureInfo previousTemporaryCulture = CultureInfoHelper.GetCurrentCulture(ThreadCultureModes.Culture);
            CultureInfoHelper.SetCurrentCulture(ThreadCultureModes.Culture, culture);
            // A specific culture sets the UI culture to its parent, so de-DE gives de; a neutral
            // culture is used as is. DoSynchronizeThreadCulture applies the same rule.
            if (culture.IsNeutralCulture == false)
            {
                CultureInfoHelper.SetCurrentCulture(ThreadCultureModes.UICulture, culture.Parent);
            }
            else
            {
                CultureInfoHelper.SetCurrentCulture(ThreadCultureModes.UICulture, culture);
            }

            return new Disposable(previousTemporaryCulture, uiCulture);
        }

        public void SynchronizeThreadCulture(bool toThread)
        {
            if (_synchronizingThreadCulture)
            {
                return;
            }

            _synchronizingThreadCulture = true;
            // Exceptions are logged rather than thrown, so callers, the constructor included, do
            // not see a failed synchronization.
            try
            {
                DoSynchronizeThreadCulture(toThread);
            }
            catch (Exception exception)
            {
                ApplicationLog.Instance.AddException(exception);
            }
            finally
            {
                _synchronizingThreadCulture = false;
            }
        }

        protected override void DoOnPropertyChanged(string propertyName, object newValue = null, object oldValue = null)
        {
            base.DoOnPropertyChanged(propertyName, newValue, oldValue);
            if (propertyName == nameof(Culture))
            {
                // Syncs when either side is null or the values differ. The guard in
                // SynchronizeThreadCulture skips this while the thread culture is being pulled
                // into Culture.
                if ((newValue == null) || (oldValue == null) || !newValue.Equals(oldValue))
                {
                    SynchronizeThreadCulture(true);
                }

                // Clearing the cache makes the next CurrentCultureWeekDays read rebuild the order
                // for the new culture.
                _currentCultureWeekDays = null;
                OnPropertyChanged(nameof(CurrentCultureWeekDays));
            }
        }

        private void DoSynchronizeThreadCulture(bool toThread)
        {
            if (toThread)
            {
                // A null Culture leaves the thread cultures as they are.
                if (Culture != null)
                {
                    CultureInfo culture = Culture;
                    bool success = false;
                    success = CultureInfoHelper.SetCurrentCulture(ThreadCultureModes.Culture, culture);
                    if (Culture.IsNeutralCulture == false)
                    {
                        success |= CultureInfoHelper.SetCurrentCulture(ThreadCultureModes.UICulture, culture.Parent);
                    }
                    else
                    {
                        success |= CultureInfoHelper.SetCurrentCulture(ThreadCultureModes.UICulture, culture);
                    }
                }
            }
            else
            {
                CultureInfo thredCulture = CultureInfoHelper.GetCurrentCulture(ThreadCultureModes.Culture);
                // With no configured list, the thread culture becomes the only usable culture.
                // With a list, a thread culture outside it throws; SynchronizeThreadCulture logs
                // that, and Culture stays unchanged.
                if (CultureInfoHelper.UsableCultureNames == null)
                {
                    CultureInfoHelper.UsableCultureNames = new[] { thredCulture.Name };
                }
                else if (!CultureInfoHelper.UsableCultures.Contains(thredCulture))
                {
                    throw new InvalidOperationException("Current culture is not listed in supported cultures.");
                }

                Culture = thredCulture;
            }
        }
        
        /// <summary>
        /// Restores the thread culture and UI culture captured by SetTemporaryCulture when
        /// disposed. Disposing twice just sets the same values again.
        /// </summary>
        private class Disposable : IDisposable
        {
            private CultureInfo _culture;
            private CultureInfo _uiCulture;

            public Disposable(CultureInfo culture, CultureInfo uiCulture)
            {
                _culture = culture;
                _uiCulture = uiCulture;
            }
            
            public void Dispose()
            {
                CultureInfoHelper.SetCurrentCulture(ThreadCultureModes.Culture, _culture);
                CultureInfoHelper.SetCurrentCulture(ThreadCultureModes.UICulture, _uiCulture);
            }
        }
    }
}
