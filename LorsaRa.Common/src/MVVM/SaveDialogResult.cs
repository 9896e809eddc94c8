/*
 * Holds the path and filter index that the save dialog handler returns from ShowSaveDialog.
 */
namespace LorsaRa.Common.MVVM
{
    public class SaveDialogResult
    {
        public SaveDialogResult(string path, int filterIndex)
        {
            Path = path;
            FilterIndex = filterIndex;
        }

        public string Path { get; private set; }

        public int FilterIndex { get; private set; }
    }
}
