/*
 * Immutable message box request: text, caption, button set, icon and default result, with icon and
 * default result falling back to None. The ShowMessageBox extension builds it and passes it to
 * INavigationService.
 */
namespace LorsaRa.Common.MVVM
{
    public class MessageBoxData
    {
        #region CTOR
        public MessageBoxData(string text, string caption, BradazaMessageBoxButton button, BradazaMessageBoxImage icon = BradazaMessageBoxImage.None, BradazaMessageBoxResult defaultResult = BradazaMessageBoxResult.None)
        {
            Text = text;
            Caption = caption;
            Button = button;
            Icon = icon;
            DefaultResult = defaultResult;
        }
        #endregion

        #region Properties
        public string Text { get; }
        public string Caption { get; }
        public BradazaMessageBoxButton Button { get; }
        public BradazaMessageBoxImage Icon { get; }
        public BradazaMessageBoxResult DefaultResult { get; }
        #endregion
    }
}
