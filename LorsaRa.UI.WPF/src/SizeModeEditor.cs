/*
 * Adds no members or behavior to EnumEditor; its empty constructor does nothing.
 */
using System.Windows;
using System.Windows.Controls;

using LorsaRa.Common.WPF.Collections;


namespace LorsaRa.UI.WPF
{
    public class SizeModeEditor : EnumEditor
    {
        public SizeModeEditor()
        {
        }
    }
}
