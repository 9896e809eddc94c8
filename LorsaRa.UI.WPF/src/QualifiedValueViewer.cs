using System.Windows;
using System.Windows.Controls;
using LorsaRa.Common.Qualities;

namespace LorsaRa.UI.WPF
{
    /// <summary>
    /// Represents a user-interface for viewing a value with quality.
    /// </summary>
    public class QualifiedValueViewer: Control
    {
        /// <summary>
        /// Identifies the <see cref="P:Value"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty ValueProperty;

        /// <summary>
        /// Identifies the <see cref="P:Quality"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty QualityProperty;

        /// <summary>
        /// Identifies the <see cref="P:StringFormat"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty StringFormatProperty;

        /// <summary>
        /// Identifies the <see cref="P:ValueTemplate"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty ValueTemplateProperty;

        /// <summary>
        /// All four properties default to null; the viewer has no callbacks, so its template does
        /// all formatting.
        /// </summary>
        static QualifiedValueViewer()
        {
            ValueProperty= DependencyProperty.Register("Value", typeof(object), typeof(QualifiedValueViewer), new PropertyMetadata(null));
            QualityProperty= DependencyProperty.Register("Quality", typeof(IQuality), typeof(QualifiedValueViewer), new PropertyMetadata(null));
            StringFormatProperty= DependencyProperty.Register("StringFormat", typeof(string), typeof(QualifiedValueViewer), new PropertyMetadata(null));
            ValueTemplateProperty= DependencyProperty.Register("ValueTemplate", typeof(DataTemplate), typeof(QualifiedValueViewer), new PropertyMetadata(null));

            // Uses the viewer's own default style from the theme resources.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(QualifiedValueViewer), new FrameworkPropertyMetadata(typeof(QualifiedValueViewer)));
        }
        
        /// <summary>
        /// Gets or sets the value whose quality shall be displayed.
        /// </summary>
        /// <value>The value to be displayed.</value>
        public object Value
        {
            get
            {
                return GetValue(ValueProperty);
            }
            set
            {
                SetValue(ValueProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the quality of the value.
        /// </summary>
        /// <value>THe quality of the value.</value>
        public IQuality Quality
        {
            get
            {
                return (IQuality)GetValue(QualityProperty);
            }
            set
            {
                SetValue(QualityProperty, value);
            }
        }
        
        /// <summary>
        /// Gets or sets the string format of the value.
        /// </summary>
        /// <value>The string format of the value.</value>
        public string StringFormat
        {
            get
            {
                return (string)GetValue(StringFormatProperty);
            }
            set
            {
                SetValue(StringFormatProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the visual appearance of the value in terms of a hierarchy of
        /// user interface (UI) elements. Representing a data template.
        /// </summary>
        /// <value>A visual appearance display by the value.</value>
        public DataTemplate ValueTemplate
        {
            get
            {
                return (DataTemplate)GetValue(ValueTemplateProperty);
            }
            set
            {
                SetValue(ValueTemplateProperty, value);
            }
        }
    }
}
