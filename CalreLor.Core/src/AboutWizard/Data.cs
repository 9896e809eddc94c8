/*
 * Data model for the one-page about wizard, built with null as its base argument.
 */
using LorsaRa.UI.WPF.Wizard;

namespace CalreLor.Core.AboutWizard
{
    public class Data : SimpleOnePageWizardDataBase
    {
        public Data()
            : base(null)
        {

        }
    }
}
