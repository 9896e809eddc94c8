/*
 * Immutable bundle of title, filter, initial file name and initial folder that a caller passes
 * through ShowSaveDialog to the installed save dialog handler.
 */
namespace LorsaRa.Common.MVVM
{
    public struct SaveDialogData
    {
        public SaveDialogData(
            string title,
            string filter,
            string initialFileName,
            string initialFolder)
        {
            Title = title;
            Filter = filter;
            InitialFileName = initialFileName;
            InitialFolder = initialFolder;

        }

        public string Title { get; private set; }

        public string Filter { get; private set; }

        public string InitialFileName { get; private set; }

        public string InitialFolder { get; private set; }
    }
}
