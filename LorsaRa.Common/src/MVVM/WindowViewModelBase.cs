/*
 * Adds window title and icon strings to the simple view model base, both starting empty rather
 * than null; each setter reports a change only when the new string differs by ordinal comparison.
 */
using LorsaRa.Common.Properties;

namespace LorsaRa.Common.MVVM

{
    public abstract class WindowViewModelBase<M> : SimpleViewModelBase<M>
    {
        #region Fields
        private string _windowTitle = string.Empty;
        private string _windowIcon = string.Empty;
        #endregion

        #region Construction
        public WindowViewModelBase() : base()
        {
        }
        public WindowViewModelBase(M model) : base(model)
        {
        }
        #endregion
        #region Properties
        public string WindowTitle
        {
            get { return _windowTitle; }
            set { SetValue(nameof(WindowTitle), _windowTitle != value, value, ref _windowTitle); }
        }

        public string WindowIcon
        {
            get { return _windowIcon; }
            set { SetValue(nameof(WindowIcon), _windowIcon != value, value, ref _windowIcon); }
        }
        #endregion
    }
}
