/*
 * Navigation settings: whether to clear the view model, and which NavigationType to use. The
 * parameterless constructor gives ModalWindow with ClearViewModel false; both stay settable.
 */
namespace LorsaRa.Common.MVVM
{
    public class NavigationConfiguration
    {
        #region CTOR
        public NavigationConfiguration()
        {
            NavigationType = NavigationType.ModalWindow;
        }
        public NavigationConfiguration(bool clearViewModel, NavigationType navigationType)
        {
            ClearViewModel = clearViewModel;
            NavigationType = navigationType;
        }
        #endregion

        #region Properties
        public bool ClearViewModel { get; set; }
        public NavigationType NavigationType { get; set; }
        #endregion
    }
}
