/*
 * Provides view models that edit a path through a "Select" command. The base class registers that
 * command and holds a dialog filter and a folder-or-file flag, both raising change notification
 * through SetValue. Each subclass implements OnSelect to open a dialog from the current navigation
 * service and pass the chosen path to SetSelectedValue, which writes Model. UriEditorViewModel
 * produces absolute Uri values and PathEditorViewModel produces raw strings.
 */
using System;
using LorsaRa.Common.Collections;
using LorsaRa.Common.MVVM;

namespace LorsaRa.Common
{
    public abstract class PathEditorViewModelBase<T> : SimpleViewModelBase<T>
    {
        private string _filter;
        private bool _selectFolderUri;


        protected override void InitCommands()
        {
            Commands.Add(OnSelect, null, "Select", ResourceValue<string>.GetValue("Select"), null);
        }

        protected virtual void SetSelectedValue(T uri)
        {
            Model = uri;

        }

        protected abstract void OnSelect();

        public string Filter
        {
            get { return _filter; }
            // The inequality result is passed as SetValue's changed flag, so assigning the current
            // value raises no notification.
            set { SetValue(nameof(Filter), _filter != value, value, ref _filter); }
        }

        public bool SelectFolderUri
        {
            get { return _selectFolderUri; }
            set { SetValue(nameof(SelectFolderUri), _selectFolderUri != value, value, ref _selectFolderUri); }
        }
    }

    public class UriEditorViewModel : PathEditorViewModelBase<Uri>
    {
        protected override void OnSelect()
        {
            var ns = NavigationService.Current;
            // Without a current navigation service the command does nothing.
            if (ns == null)
                return;

            if (SelectFolderUri)
            {
                var folder = ns.ShowSelectFolderDialog();
                // A cancelled or empty folder choice leaves Model unchanged.
                if (!string.IsNullOrEmpty(folder))
                {
                    // UriKind.Absolute makes the Uri constructor throw UriFormatException if the
                    // dialog returns a path that cannot form an absolute URI.
                    SetSelectedValue(new Uri(folder, UriKind.Absolute));
                    return;
                }
            }
            else
            {
                var files = ns.ShowOpenDialog(new OpenDialogData(null, Filter));
                // Only a selection of exactly one file is applied; zero or several files leave
                // Model unchanged.
                if (files != null && files.Length == 1)
                {
                    SetSelectedValue(new Uri(files[0], UriKind.Absolute));
                }
            }
        }
    }

    public class PathEditorViewModel : PathEditorViewModelBase<string>
    {
        protected override void OnSelect()
        {
            var ns = NavigationService.Current;
            if (ns == null)
                return;

            if (SelectFolderUri)
            {
                var folder = ns.ShowSelectFolderDialog();
                if (!string.IsNullOrEmpty(folder))
                {
                    SetSelectedValue(folder);
                    return;
                }
            }
            else
            {
                var files = ns.ShowOpenDialog(new OpenDialogData(null, Filter));
                if (files != null && files.Length == 1)
                {
                    SetSelectedValue(files[0]);
                }
            }
        }
    }
}
