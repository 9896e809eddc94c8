/*
 * A block container for flow documents whose content is an empty Border.
 */
using System.Windows.Controls;
using System.Windows.Documents;

namespace LorsaRa.UI.WPF.Reports
{
    public class NavigationPlaceholder : BlockUIContainer
    {
        public NavigationPlaceholder() : base(new Border())
        {
        }
    }
}
