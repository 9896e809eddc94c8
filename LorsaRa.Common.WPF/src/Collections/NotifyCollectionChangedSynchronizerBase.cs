using System;
using System.Collections;
using System.Collections.Specialized;

namespace LorsaRa.Common.WPF.Collections
{
    /// <summary>
    /// Keeps a target list in step with a source list and back; items the filter rejects are not
    /// copied. Derived classes choose how the change events are observed.
    /// </summary>
    public abstract class NotifyCollectionChangedSynchronizerBase : IDisposable
    {
        private bool _isEnabled;
        private bool _updating;

        protected NotifyCollectionChangedSynchronizerBase(IList source, IList target, Func<object, bool> filter = null)
        {
            ValidationHelper.ValidateNonNullArgument(source, nameof(source));
            ValidationHelper.ValidateNonNullArgument(target, nameof(target));
            Source = source;
            Target = target;
            Filter = filter ?? (item => true);
        }

        public IList Source { get; }

        public IList Target { get; }

        public Func<object, bool> Filter { get; }

        /// <summary>
        /// Enabling copies the source into the target and starts observing both lists.
        /// </summary>
        public bool IsEnabled
        {
            get => _isEnabled;
            set
            {
                if (_isEnabled == value) return;
                _isEnabled = value;
                if (value)
                {
                    Copy(Source, Target);
                    StartObserving();
                }
                else StopObserving();
            }
        }

        public void Dispose() => IsEnabled = false;

        protected abstract void StartObserving();

        protected abstract void StopObserving();

        protected void SourceChanged(object sender, NotifyCollectionChangedEventArgs e) => Apply(e, Source, Target);

        protected void TargetChanged(object sender, NotifyCollectionChangedEventArgs e) => Apply(e, Target, Source);

        private void Apply(NotifyCollectionChangedEventArgs e, IList from, IList to)
        {
            // The change made here raises an event on the other list, which must not come back.
            if (_updating || e == null || e.Action == NotifyCollectionChangedAction.Move) return;
            _updating = true;
            try
            {
                if (e.Action == NotifyCollectionChangedAction.Reset) Copy(from, to);
                else
                {
                    if (e.OldItems != null) foreach (var item in e.OldItems) to.Remove(item);
                    if (e.NewItems != null) foreach (var item in e.NewItems) if (Filter(item) && !to.Contains(item)) to.Add(item);
                }
            }
            finally
            {
                _updating = false;
            }
        }

        private void Copy(IList from, IList to)
        {
            to.Clear();
            foreach (var item in from) if (Filter(item)) to.Add(item);
        }
    }
}
