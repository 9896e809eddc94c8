/*
 * Keeps two lists in step by handing every collection change of the source or the target to the
 * base class's SourceChanged or TargetChanged. Subscriptions go through WPF's
 * CollectionChangedEventManager, which holds its listeners weakly, so the observed lists do not
 * keep this synchronizer alive. StartObserving and StopObserving add and remove both subscriptions
 * together.
 */
using LorsaRa.Common.Collections;
using System;
using System.Collections;
using System.Collections.Specialized;
using System.Windows;

namespace LorsaRa.Common.WPF.Collections
{
    public class NotifyCollectionChangedSynchronizer : NotifyCollectionChangedSynchronizerBase, IWeakEventListener
    {
        public NotifyCollectionChangedSynchronizer(IList source, IList target, Func<object, bool> filter = null)
            : base(source, target, filter)
        {
            IsEnabled = true;
        }

        public bool ReceiveWeakEvent(Type managerType, object sender, EventArgs e)
        {
            // Any sender other than Source is treated as the target, since only these two lists
            // are subscribed.
            if (sender == Source)
            {
                SourceChanged(sender, e as NotifyCollectionChangedEventArgs);
            }
            else
            {
                TargetChanged(sender, e as NotifyCollectionChangedEventArgs);
            }

            // Returning true tells the weak event manager that the event was handled.
            return true;
        }

        protected override void StartObserving()
        {
            CollectionChangedEventManager.AddListener(Source as INotifyCollectionChanged, this);
            CollectionChangedEventManager.AddListener(Target as INotifyCollectionChanged, this);
        }

        protected override void StopObserving()
        {
            CollectionChangedEventManager.RemoveListener(Source as INotifyCollectionChanged, this);
            CollectionChangedEventManager.RemoveListener(Target as INotifyCollectionChanged, this);
        }
    }
}
