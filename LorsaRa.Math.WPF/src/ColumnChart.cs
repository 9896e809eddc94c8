/*
 * A column chart control that adds a bindable Data property, a NotifyChangeDictionary keyed by
 * string whose values are Dictionary<object,object>.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls.DataVisualization.Charting;
using LorsaRa.Common.Collections;

namespace LorsaRa.Math.WPF
{
   public class ColumnChart:Chart
   {
      public NotifyChangeDictionary<string, Dictionary<object,object>> Data
      {
         get { return (NotifyChangeDictionary<string, Dictionary<object, object>>) GetValue(DataProperty); }
         set { SetValue(DataProperty, value); }
      }

      public static readonly DependencyProperty DataProperty =
         DependencyProperty.Register("Data",
                                     typeof(NotifyChangeDictionary<string, Dictionary<object,object>>),
                                     typeof (ColumnChart));


      public ColumnChart()
      {
         // The dictionary is set per instance here rather than as the registration default,
         // because a reference-type default in metadata would be one object shared by every chart.
         Data = new NotifyChangeDictionary<string, Dictionary<object,object>>(0);
      }
   }
}
