/*
 * Extension helpers for WPF collection views and validation errors. They join errors into one
 * text, refresh a view only when that is allowed, and build a binding whose source is a
 * CollectionViewSource.
 */
using LorsaRa.Common.Collections;
using LorsaRa.Common.PropertyDefinitions;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace LorsaRa.Common.WPF.Collections
{
    public static class Helper
    {
        public static string ToText(this IEnumerable<ValidationError> errors, string errorDelimiter)
        {
            return errors.ToText(e =>
            {
                return e.ToText();
            }, errorDelimiter);
        }

        public static void RefreshIfPossible(this ICollectionView view)
        {
            IEditableCollectionView editableView = view as IEditableCollectionView;

            if (editableView != null)
            {
                // ICollectionView.Refresh throws while an add or edit transaction is open, so the
                // refresh is skipped and the pending add or edit is left untouched.
                if (editableView.IsAddingNew || editableView.IsEditingItem)
                {
                    return;
                }
            }

            view.Refresh();
        }

        public static void RefreshIfPossible(this CollectionViewSource source)
        {
            ICollectionView view = source.View;

            // View stays null until the source has a collection, so there is nothing to refresh
            // before then.
            if (view != null)
            {
                view.RefreshIfPossible();
            }
        }

        public static Binding Binding(this CollectionViewSource source)
        {
            // WPF binds through a CollectionViewSource to its View, so targets of this binding see
            // the current sorted and filtered view.
            return new Binding()
            {
                Source = source
            };
        }
    }
}
