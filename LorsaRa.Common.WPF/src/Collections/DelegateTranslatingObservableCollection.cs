/*
 * Translates each TSource item of a source collection into a TTarget through a delegate that can
 * be swapped at runtime. When no delegate is set, it falls back to the base class's own
 * translation. Changing the delegate calls Refresh, so items already translated are rebuilt with
 * the new one. The non-generic subclass fixes both types to object.
 */
using LorsaRa.Common.Collections;
using System;
using System.Collections;

namespace LorsaRa.Common.WPF.Collections
{
    public class DelegateTranslatingObservableCollection<TSource, TTarget> : TranslatingObservableCollection<TSource, TTarget>
    {
        private Func<TSource, TTarget> _translateItemMethod;

        public DelegateTranslatingObservableCollection(IEnumerable items = null, Func<TSource, TTarget> translateItemMethod = null)
            : base(null)
        {
            // The delegate is assigned before Items, so the first translation of the supplied
            // items already uses it.
            TranslateItemMethod = translateItemMethod;
            Items = items;
        }

        public Func<TSource, TTarget> TranslateItemMethod
        {
            get
            {
                return _translateItemMethod;
            }
            set
            {
                // Assigning the same or an equal delegate returns early and skips the Refresh.
                if (_translateItemMethod == value)
                {
                    return;
                }

                _translateItemMethod = value;
                Refresh();
            }
        }

        public override TTarget TranslateItem(TSource item)
        {
            if (TranslateItemMethod != null)
            {
                return TranslateItemMethod(item);
            }

            // Default translation.
            return base.TranslateItem(item);
        }
    }

    public class DelegateTranslatingObservableCollection : DelegateTranslatingObservableCollection<object, object>
    {
        public DelegateTranslatingObservableCollection(IEnumerable items = null, Func<object, object> translateItemMethod = null)
            : base(items, translateItemMethod)
        { }
    }
}
