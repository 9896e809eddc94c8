/*
 * A lookless control that edits a TextCondition. The default style keyed to this type provides its
 * template, which can bind to Condition and to SimpleUI, a flag that defaults to false.
 */
using LorsaRa.Common.Conditions;
using System.Windows;
using System.Windows.Controls;

namespace LorsaRa.UI.WPF.Conditions
{
	public class TextConditionEditor : Control
	{
		public static readonly DependencyProperty ConditionProperty;
		public static readonly DependencyProperty SimpleUIProperty;

		static TextConditionEditor()
		{
			ConditionProperty = DependencyProperty.Register("Condition", typeof(TextCondition), typeof(TextConditionEditor));
			SimpleUIProperty = DependencyProperty.Register("SimpleUI", typeof(bool), typeof(TextConditionEditor));
			DefaultStyleKeyProperty.OverrideMetadata(typeof(TextConditionEditor), new FrameworkPropertyMetadata(typeof(TextConditionEditor)));
		}

		public TextConditionEditor()
			: base()
		{
			// Tab navigation passes over the control itself to the elements in its template.
			IsTabStop = false;
		}

		public TextCondition Condition
		{
			get
			{
				return (TextCondition)GetValue(ConditionProperty);
			}
			set
			{
				SetValue(ConditionProperty, value);
			}
		}

		public bool SimpleUI
		{
			get
			{
				return (bool)GetValue(SimpleUIProperty);
			}
			set
			{
				SetValue(SimpleUIProperty, value);
			}
		}
	}
}
