/*
 * Dialog view model whose Model is a PageOrientation picked from landscape or portrait. It closes
 * with NavigateBack(true) on SaveAndClose and NavigateBack(false) on cancel; the caller keeps
 * Model only on true.
 */
using LorsaRa.Common.MVVM;
using LorsaRa.Common.Reports;

namespace CalreLor.Core.Report
{
    public class FrontViewOrientationViewModel : WindowViewModelBase<PageOrientation>
    {
        public PageOrientation[] AvailableOrientations
        {
            get
            {
                // A new two-element array is built on every read.
                return new PageOrientation[] { PageOrientation.Landscape, PageOrientation.Portrait };
            }
        }

        protected override void InitCommands()
        {
            LorsaRa.Common.MVVM.Helper.AddCancelCommand(Commands, () => { NavigateBack(false); });
            Commands.Add(() => { NavigateBack(true); }, null, "SaveAndClose", LorsaRa.Common.Collections.ResourceValue<string>.GetValue("SaveAndClose"));
        }
    }
}
