/*
 * Keeps a selected quality and the list of qualities offered next to it, filling that list from
 * the quality's context when auto-loading is on. Two triggers reload the list: assigning a
 * non-null Quality while AutoLoadQualities is true, and switching AutoLoadQualities to true while
 * a quality is selected. Both triggers call the same context lookup that QualifiedValueEditor
 * uses. A list assigned to Qualities directly stays until the next reload. Setting Quality after
 * Qualities can therefore replace a hand-set list.
 */
using LorsaRa.Common;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using LorsaRa.Common.Contexts;
using LorsaRa.Common.Qualities;

namespace LorsaRa.UI.WPF
{
    /// <summary>
    /// Represents a selector for a quality.
    /// </summary>
    public class QualitySelector: Control
    {
        /// <summary>
        /// Identifies the <see cref="P:Quality"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty QualityProperty;

        /// <summary>
        /// Identifies the <see cref="P:Qualities"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty QualitiesProperty;

        /// <summary>
        /// Identifies the <see cref="P:AutoLoadQualities"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty AutoLoadQualitiesProperty;

        static QualitySelector()
        {
            // Only Quality and AutoLoadQualities get change callbacks; assigning Qualities
            // triggers nothing.
            QualityProperty= DependencyProperty.Register("Quality", typeof(IQuality), typeof(QualitySelector), new PropertyMetadata(new PropertyChangedCallback(OnQualityChanged)));
            QualitiesProperty= DependencyProperty.Register("Qualities", typeof(IEnumerable<IQuality>), typeof(QualitySelector));
            // Defaults to true, so setting Quality alone is enough to fill Qualities.
            AutoLoadQualitiesProperty= DependencyProperty.Register("AutoLoadQualities", typeof(bool), typeof(QualitySelector), new PropertyMetadata(true, new PropertyChangedCallback(OnAutoLoadQualitiesChanged)));

            // Makes the default style and template resolve by this type rather than by Control.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(QualitySelector), new FrameworkPropertyMetadata(typeof(QualitySelector)));
        }

        /// <summary>
        /// Gets or sets the selected quality.
        /// </summary>
        public IQuality Quality
        {
            get
            {
                return GetValue(QualityProperty) as IQuality;
            }
            set
            {
                SetValue(QualityProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the selectable qualities.
        /// </summary>
        public IEnumerable<IQuality> Qualities
        {
            get
            {
                return GetValue(QualitiesProperty) as IEnumerable<IQuality>;
            }
            set
            {
                SetValue(QualitiesProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets whether qualities are loaded according to quality context.
        /// </summary>
        public bool AutoLoadQualities
        {
            get
            {
                return (bool)GetValue(AutoLoadQualitiesProperty);
            }
            set
            {
                SetValue(AutoLoadQualitiesProperty, value);
            }
        }

        private static void OnAutoLoadQualitiesChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            QualitySelector qualitySelector= d as QualitySelector;
            // Only a switch to true reloads; switching to false keeps whatever list is already
            // set.
            bool autoLoadQualities= (bool)e.NewValue;
            IQuality quality= qualitySelector.Quality;
            if (autoLoadQualities && (quality != null))
            {
                // The lookup yields null when the quality has no Guid context or the context is
                // not registered, and that null then replaces any list already set.
                qualitySelector.Qualities= QualifiedValueEditor.GetQualitiesFromQualityContext(quality);
            }
        }

        private static void OnQualityChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            QualitySelector qualitySelector= d as QualitySelector;
            bool autoLoadQualities= qualitySelector.AutoLoadQualities;
            // Reads the new value from the event args; a change to null leaves the current list
            // untouched.
            IQuality quality= (IQuality)e.NewValue;
            if (autoLoadQualities && (quality != null))
            {
                qualitySelector.Qualities= QualifiedValueEditor.GetQualitiesFromQualityContext(quality);
            }
        }
    }
}
