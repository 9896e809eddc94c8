/*
 * Lets a template show a header next to two groups of command sources, the normal Actions and the
 * TopActions, and publishes read-only flags saying whether any of them can currently execute.
 * Replacing Actions or TopActions runs UpdateHasEnabledActions, which recomputes all three flags
 * together. Setting the single TopAction wraps it into TopActions, so it reaches the same
 * recompute. The flags can be written only from inside this class, through private property keys.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using LorsaRa.Common;
using LorsaRa.Common.WPF;
using LorsaRa.Common.Collections;
using LorsaRa.Common.WPF.Collections;

namespace LorsaRa.UI.WPF
{
	[TemplatePart(Name = "Header", Type = typeof(ContentPresenter))]
	public class ActionsControl : Control
	{
		static ActionsControl()
		{
			// Only Actions, TopActions and TopAction carry change callbacks. The header properties
			// and ShowIfNoEnabledActions are plain storage for the template to bind to, and
			// ShowIfNoEnabledActions defaults to false.
			ActionsProperty = DependencyProperty.Register("Actions", typeof(IEnumerable<ICommandSource>), typeof(ActionsControl), new UIPropertyMetadata(OnActionsChanged));
			TopActionsProperty = DependencyProperty.Register("TopActions", typeof(IEnumerable<ICommandSource>), typeof(ActionsControl), new UIPropertyMetadata(OnTopActionsChanged));
			TopActionProperty = DependencyProperty.Register("TopAction", typeof(ICommandSource), typeof(ActionsControl), new UIPropertyMetadata(OnTopActionChanged));
			HeaderProperty = DependencyProperty.Register("Header", typeof(object), typeof(ActionsControl));
			HeaderTemplateProperty = DependencyProperty.Register("HeaderTemplate", typeof(DataTemplate), typeof(ActionsControl));
			HeaderStringFormarProperty = DependencyProperty.Register("HeaderStringFormar", typeof(string), typeof(ActionsControl));
			HeaderTemplateSelectorProperty = DependencyProperty.Register("HeaderTemplateSelector", typeof(DataTemplateSelector), typeof(ActionsControl));
			ShowIfNoEnabledActionsProperty = DependencyProperty.Register("ShowIfNoEnabledActions", typeof(bool), typeof(ActionsControl));

			// Points the default style lookup at this type, so the theme style keyed by
			// ActionsControl supplies the template.
			FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(ActionsControl), new FrameworkPropertyMetadata(typeof(ActionsControl)));

			// Read-only registrations with null metadata default to false. Only code holding these
			// keys can set them, and the keys are private, so outside code can read the flags but
			// never write them.
			HasEnabledActionsPropertyKey = DependencyProperty.RegisterReadOnly("HasEnabledActions", typeof(bool), typeof(ActionsControl), null);
			HasEnabledActionsProperty = HasEnabledActionsPropertyKey.DependencyProperty;
			HasEnabledTopActionsPropertyKey = DependencyProperty.RegisterReadOnly("HasEnabledTopActions", typeof(bool), typeof(ActionsControl), null);
			HasEnabledTopActionsProperty = HasEnabledTopActionsPropertyKey.DependencyProperty;
			HasEnabledNormalActionsPropertyKey = DependencyProperty.RegisterReadOnly("HasEnabledNormalActions", typeof(bool), typeof(ActionsControl), null);
			HasEnabledNormalActionsProperty = HasEnabledNormalActionsPropertyKey.DependencyProperty;
		}

		#region Fields
		public static readonly DependencyProperty ActionsProperty;
		public static readonly DependencyProperty TopActionsProperty;
		public static readonly DependencyProperty TopActionProperty;
		public static readonly DependencyProperty HeaderProperty;
		public static readonly DependencyProperty HeaderTemplateProperty;
		public static readonly DependencyProperty HeaderStringFormarProperty;
		public static readonly DependencyProperty HeaderTemplateSelectorProperty;
		public static readonly DependencyProperty HasEnabledActionsProperty;
		public static readonly DependencyProperty HasEnabledTopActionsProperty;
		public static readonly DependencyProperty HasEnabledNormalActionsProperty;
		public static readonly DependencyProperty ShowIfNoEnabledActionsProperty;
		private static readonly DependencyPropertyKey HasEnabledActionsPropertyKey;
		private static readonly DependencyPropertyKey HasEnabledTopActionsPropertyKey;
		private static readonly DependencyPropertyKey HasEnabledNormalActionsPropertyKey;
		#endregion Fields

		#region Properties
		public IEnumerable<ICommandSource> Actions
		{
			get { return (IEnumerable<ICommandSource>)GetValue(ActionsProperty); }
			set { SetValue(ActionsProperty, value); }
		}

		public IEnumerable<ICommandSource> TopActions
		{
			get { return (IEnumerable<ICommandSource>)GetValue(TopActionsProperty); }
			set { SetValue(TopActionsProperty, value); }
		}

		public ICommandSource TopAction
		{
			get { return (ICommandSource)GetValue(TopActionProperty); }
			set { SetValue(TopActionProperty, value); }
		}

		public object Header
		{
			get { return GetValue(HeaderProperty); }
			set { SetValue(HeaderProperty, value); }
		}

		public DataTemplate HeaderTemplate
		{
			get { return (DataTemplate)GetValue(HeaderTemplateProperty); }
			set { SetValue(HeaderTemplateProperty, value); }
		}

		public string HeaderStringFormar
		{
			get { return (string)GetValue(HeaderStringFormarProperty); }
			set { SetValue(HeaderStringFormarProperty, value); }
		}

		public DataTemplateSelector HeaderTemplateSelector
		{
			get { return (DataTemplateSelector)GetValue(HeaderTemplateSelectorProperty); }
			set { SetValue(HeaderTemplateSelectorProperty, value); }
		}

		public bool HasEnabledActions
		{
			get { return (bool)GetValue(HasEnabledActionsProperty); }
			private set { SetValue(HasEnabledActionsPropertyKey, value); }
		}

		public bool HasEnabledTopActions
		{
			get { return (bool)GetValue(HasEnabledTopActionsProperty); }
			private set { SetValue(HasEnabledTopActionsPropertyKey, value); }
		}

		public bool HasEnabledNormalActions
		{
			get { return (bool)GetValue(HasEnabledNormalActionsProperty); }
			private set { SetValue(HasEnabledNormalActionsPropertyKey, value); }
		}

		public bool ShowIfNoEnabledActions
		{
			get { return (bool)GetValue(ShowIfNoEnabledActionsProperty); }
			set { SetValue(ShowIfNoEnabledActionsProperty, value); }
		}
		#endregion Properties

		/// <summary>
		/// Within this class it runs only when Actions or TopActions is replaced. A command whose
		/// executability changes later, or an item added to the same collection, is not reflected
		/// until something calls this method again.
		/// </summary>
		public void UpdateHasEnabledActions()
		{
			// While the control is disabled the flags keep whatever values they last had; they are
			// not reset to false.
			if(!IsEnabled)
				return;

			IEnumerable<ICommandSource> actions = Actions;
			IEnumerable<ICommandSource> topActions = TopActions;
			bool hasEnabledTopActions = false;
			bool hasEnabledActions = false;
			// A null collection counts as having nothing enabled. For example, Actions holding two
			// sources that Helper.CanExecute rejects and TopActions holding one it accepts gives
			// HasEnabledActions true, HasEnabledTopActions true and HasEnabledNormalActions false.
			hasEnabledActions = actions != null && actions.Any(a => LorsaRa.Common.WPF.Helper.CanExecute(a));

			if(topActions != null)
				hasEnabledTopActions = topActions.Any(a => LorsaRa.Common.WPF.Helper.CanExecute(a));

			// The combined flag is true when either group has an executable source, while the
			// other two flags report each group on its own.
			HasEnabledActions = hasEnabledTopActions || hasEnabledActions;
			HasEnabledTopActions = hasEnabledTopActions;
			HasEnabledNormalActions = hasEnabledActions;
		}

		private static void OnActionsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			(d as ActionsControl).UpdateHasEnabledActions();
		}

		private static void OnTopActionsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			(d as ActionsControl).UpdateHasEnabledActions();
		}

		private static void OnTopActionChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			ActionsControl control = d as ActionsControl;
			ICommandSource commandSource = e.NewValue as ICommandSource;
			// A null or non-ICommandSource value clears TopActions, which runs the recompute
			// through OnTopActionsChanged. Setting TopActions directly does not update TopAction,
			// so the two can disagree.
			control.TopActions = commandSource != null ? commandSource.ToEnumerable() : null;
		}
	}
}
