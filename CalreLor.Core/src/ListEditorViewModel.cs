/*
 * A generic list editor view model that builds new items of T through a default factory named
 * after the type. Its Add and Remove commands are replaced so that adding duplicates the last
 * entry and removing an Item reselects the previous position.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LorsaRa.Common.Factories;

namespace CalreLor.Core
{
    public class ListEditorViewModel<T> : LorsaRa.UI.WPF.ListEditorViewModel where T : new()
    {
        public ListEditorViewModel()
        {
            ItemFactory = new DefaultFactory<T>("DefaultFactory_" + typeof(T).Name, null);
        }

        protected override void InitCommands()
        {
            base.InitCommands();
            Commands.Remove("Add");
            Commands.Remove("Remove");
            LorsaRa.Common.MVVM.Helper.AddAddCommand<object>(Commands, OnAdd, null);
            LorsaRa.Common.MVVM.Helper.AddRemoveCommand<object>(Commands, OnRemove, null);
        }

        protected override void OnAdd(object parameter)
        {
            if (Model == null)
                return;
            if (Model.Count == 0)
            {
                base.OnAdd(parameter);
                return;
            }
            // Adds the last element again. For reference types this is the same instance, and for
            // structs it is a value copy. An empty list falls back to the base add.
            Model.Add((Model as IList<T>).Last());
        }

        protected override void OnRemove(object parameter)
        {
            if (!(parameter is Item))
            {
                base.OnRemove(parameter);
                return;
            }
            var index = ((Item) parameter).Index;
            Model.RemoveAt(index);
            // When the items raise no change notifications, the view is refreshed by hand and the
            // current item moves to the previous position, kept at 0 or above. Removing index 3
            // selects 2, and removing index 0 selects the new first item.
            if (!ItemsNotifyChange)
            {
                ItemsView.Refresh();
                index--;
                if (index < 0)
                    index = 0;
                ItemsView.MoveCurrentToPosition(index);
            }
        }
    }
}
