/*
 * A WPF hyperlink presenter with a CheckSum dependency property, whose value is copied into each
 * HyperlinkWithCheckSum it creates.
 */
using System.Windows;
using System.Windows.Documents;
using LorsaRa.UI.WPF;

namespace CalreLor.Core
{
    public class HyperlinkPresenterWithCheckSum : HyperlinkPresenter
    {
        public static readonly DependencyProperty CheckSumProperty =
            DependencyProperty.Register("CheckSum", typeof (string), typeof (HyperlinkPresenterWithCheckSum));

        public string CheckSum
        {
            get { return (string) GetValue(CheckSumProperty); }
            set { SetValue(CheckSumProperty, value); }
        }

        protected override HyperlinkEx CreateHyperlink(Run run)
        {
            return new HyperlinkWithCheckSum(run) { CheckSum = CheckSum };
        }
    }
}
