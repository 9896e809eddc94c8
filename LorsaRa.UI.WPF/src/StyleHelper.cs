using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace LorsaRa.UI.WPF
{
    public static class StyleHelper
    {
        // simple style with ValidationError templates
        private static Style _validationErrorStyle = null;
        /// <summary>
        /// Created once, on first read after an application exists, with the error template looked
        /// up from application resources.
        /// </summary>
        public static Style ValidationErrorStyle
        {
            get
            {
                if (_validationErrorStyle == null && Application.Current != null)
                {
                    _validationErrorStyle = new Style(typeof(FrameworkElement));
                    ControlTemplate template = Application.Current.FindResource(new ComponentResourceKey(typeof(StyleHelper), "ErrorTemplate")) as ControlTemplate;
                    _validationErrorStyle.Setters.Add(new Setter(Validation.ErrorTemplateProperty, template));
                }

                return _validationErrorStyle;
            }
        }

        // BaseOn is route to BasedOn on Style - if Style is sealed or have BasedOn already set in XAML, we will create a wrapper style
        // otherwise we just set BasedOn to styleBase
        public static Style BaseOn(this Style style, Style styleBase, bool exceptionWhenStyleBaseIsNull)
        {
            if (style == null)
                throw new ArgumentNullException("style");

            // if target style is null, throw exception if enabled - otherwise return the same style
            if (styleBase == null)
            {
                if (exceptionWhenStyleBaseIsNull)
                    throw new ArgumentNullException("styleBase");
                else
                    return style;
            }

            // A sealed style cannot be changed, and an existing BasedOn must not be overwritten,
            // so a new wrapper based on styleBase is built and the setters are copied into it.
            if (style.IsSealed || style.BasedOn != null)
            {
                Style wrapperStyle = new Style(style.TargetType, styleBase);
                // The wrapper is a new object, so callers must use the returned style, not the one
                // they passed in.
                style.MergeWith(wrapperStyle);
                style = wrapperStyle;
            }
            else
            {
                style.BasedOn = styleBase;
            }

            return style;
        }

        // copy fromStyle contents to toStyle
        public static void MergeWith(this Style fromStyle, Style toStyle)
        {
            if (fromStyle == null)
                throw new ArgumentNullException("fromStyle");
            if (toStyle == null)
                throw new ArgumentNullException("toStyle");

            // merge from based on
            if (fromStyle.BasedOn != null)
                fromStyle.BasedOn.MergeWith(toStyle);

            // merge resources
            if (toStyle.Resources == null)
                toStyle.Resources = fromStyle.Resources;
            else
                toStyle.Resources.MergedDictionaries.Add(fromStyle.Resources);

            // merge setters
            foreach (SetterBase s in fromStyle.Setters)
                toStyle.Setters.Add(s);

            // merge triggers
            foreach (TriggerBase tb in fromStyle.Triggers)
                toStyle.Triggers.Add(tb);
        }
    }
}
