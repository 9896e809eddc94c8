/*
 * Base for items drawn on a graph, holding a style, an info object and a selection flag. Each
 * setter raises a property-changed notification only when the value actually changes. When the
 * info object is a FrameworkElement, its DataContext is set to the item so bindings inside it can
 * reach the item. Clones start unselected.
 */
using LorsaRa.Common;
using LorsaRa.Common.Events;
using System;
using System.Windows;

namespace LorsaRa.Math.WPF
{
    public abstract class GraphItem : NotifyPropertyChange
    {
        #region constructor
        public GraphItem()
        {
        }
        /// <summary>
        /// Stores style and info directly, so no notifications are raised during construction.
        /// </summary>
        public GraphItem(object info, Style style)
        {
            _style = style;
            _info = info;
            if(_info != null && _info is FrameworkElement)
            {
                (_info as FrameworkElement).DataContext = this;
            }
        }

        #endregion

        #region public properties
        public Style? Style 
        {
            get => _style;
            set
            {
                if(_style == value)
                {
                    return;
                }
                _style = value;
                OnPropertyChanged(nameof(Style));
            } 
        }
        public object? Info
        {
            get => _info;
            set
            {
                if(_info == value)
                {
                    return;
                }

                // The element's DataContext is assigned before the field changes and the
                // notification is raised.
                if(value != null && value is FrameworkElement)
                {
                    (value as FrameworkElement).DataContext = this;
                }
                _info = value;
                OnPropertyChanged(nameof(Info));
            }
        }
        public bool IsSelected
        {
            get => _isSelected;
            set
            {
                if(_isSelected == value)
                {
                    return;
                }
                _isSelected = value;
                OnPropertyChanged(nameof(IsSelected));
            }
        }
        #endregion

        #region private implementation
        /// <summary>
        /// The copy made by the base clone has its selection cleared, so a duplicated item starts
        /// unselected.
        /// </summary>
        protected override object DoClone(object context)
        {
            GraphItem f = base.DoClone(context) as GraphItem;
            f._isSelected = false;
            return f;
        }
        #endregion

        #region fields
        private Style? _style;
        private object? _info;
        private bool _isSelected;
        #endregion
    }
}
