/*
 * A flow document list item whose content comes from a DataTemplate. Setting ContentTemplate
 * clears the item's blocks. Unless the DataContext is a disabled Item, the template is then loaded
 * against the data of the BindingProxy in Tag, and the result is added if it is a Block.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

using LorsaRa.Common.Collections;
using LorsaRa.UI.WPF;
using LorsaRa.UI.WPF.Reports;

using CalreLor.Core.Report;

using Item = CalreLor.Core.Report.Item;

namespace CalreLor.Core.WPF.Report
{
    public class ListItem: System.Windows.Documents.ListItem
    {
        public static readonly DependencyProperty ContentTemplateProperty = DependencyProperty.Register(nameof(ContentTemplate), typeof(DataTemplate), typeof(ListItem), new PropertyMetadata(OnContentTemplateChanged));

        public DataTemplate ContentTemplate { get { return (DataTemplate)GetValue(ContentTemplateProperty); } set { SetValue(ContentTemplateProperty, value); } }

        private static void OnContentTemplateChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ListItem listItem = d as ListItem;
            // Clearing first means a disabled item, a null template or a template that yields no
            // Block leaves the item empty instead of keeping old content.
            listItem.Blocks.Clear();

            if(listItem.DataContext is Item && !(listItem.DataContext as Item).IsEnabled)
                return;

            if(e.NewValue is DataTemplate dataTemplate)
            {
                object result = dataTemplate.LoadTemplatedContentWithBindings((listItem.Tag as BindingProxy)?.Data, true);
                if(result is Block block)
                    listItem.Blocks.Add(block);
            }
        }
    }
}
