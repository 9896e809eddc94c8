/*
 * A content control that shows Value through an inner ContentPresenter, with create and remove
 * buttons to its right in a DockPanel. The presenter's content is bound two-way to Value, so edits
 * made in its template flow back to Value. Each of the five dependency properties calls
 * UpdateState when it changes. UpdateState picks the presenter's template and shows each button
 * only when its action applies. The create button sets Value from the first factory that can
 * create an object, and the remove button sets Value to null.
 */
using System.Collections;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using LorsaRa.Common.Factories;

namespace LorsaRa.UI.WPF
{
	/// <summary>
	/// Edits a value in EditorPresenter and, with ShowInstanceActions, offers to create a new
	/// instance with the first usable of InstanceFactories or (with CanRemoveValue) to remove it.
	/// </summary>
	public class InstanceValueEditor : ContentControl
	{
		/// <summary>
		/// Binding Value two-way by default lets a plain binding write created or removed values
		/// back to its source. Each change reruns UpdateState, so the remove button follows whether
		/// Value is null.
		/// </summary>
		public static readonly DependencyProperty ValueProperty = DependencyProperty.Register(nameof(Value), typeof(object), typeof(InstanceValueEditor),
			new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnStateChanged));
		public static readonly DependencyProperty ShowInstanceActionsProperty = DependencyProperty.Register(nameof(ShowInstanceActions), typeof(bool), typeof(InstanceValueEditor),
			new PropertyMetadata(true, OnStateChanged));
		public static readonly DependencyProperty CanRemoveValueProperty = DependencyProperty.Register(nameof(CanRemoveValue), typeof(bool), typeof(InstanceValueEditor),
			new PropertyMetadata(true, OnStateChanged));
		/// <summary>
		/// Only reassigning this collection reruns UpdateState. Elements that are not IFactory are
		/// skipped by CreatableFactory.
		/// </summary>
		public static readonly DependencyProperty InstanceFactoriesProperty = DependencyProperty.Register(nameof(InstanceFactories), typeof(IEnumerable), typeof(InstanceValueEditor),
			new PropertyMetadata(null, OnStateChanged));
		public static readonly DependencyProperty EditorTemplateProperty = DependencyProperty.Register(nameof(EditorTemplate), typeof(DataTemplate), typeof(InstanceValueEditor),
			new PropertyMetadata(null, OnStateChanged));

		private readonly Button _createButton = new Button { Content = "+", MinWidth = 20 };
		private readonly Button _removeButton = new Button { Content = "\u00D7", MinWidth = 20 };

		public InstanceValueEditor()
		{
			EditorPresenter = new ContentPresenter();
			EditorPresenter.SetBinding(ContentPresenter.ContentProperty, new Binding(nameof(Value)) { Source = this, Mode = BindingMode.TwoWay });
			// If no factory can create at click time, CreatableFactory is null and Value becomes
			// null.
			_createButton.Click += (s, e) => Value = CreatableFactory?.CreateObject();
			_removeButton.Click += (s, e) => Value = null;
			DockPanel.SetDock(_createButton, Dock.Right);
			DockPanel.SetDock(_removeButton, Dock.Right);
			// Both buttons dock right in child order, so remove sits rightmost with create to its
			// left. The presenter comes last and fills the remaining space.
			Content = new DockPanel { Children = { _removeButton, _createButton, EditorPresenter } };
			// Property callbacks fire only on changes, so the initial state is set here. With the
			// defaults, both buttons are collapsed because there are no factories and Value is
			// null.
			UpdateState();
		}

		public ContentPresenter EditorPresenter { get; }

		public object Value { get => GetValue(ValueProperty); set => SetValue(ValueProperty, value); }
		public bool ShowInstanceActions { get => (bool)GetValue(ShowInstanceActionsProperty); set => SetValue(ShowInstanceActionsProperty, value); }
		public bool CanRemoveValue { get => (bool)GetValue(CanRemoveValueProperty); set => SetValue(CanRemoveValueProperty, value); }
		public IEnumerable InstanceFactories { get => (IEnumerable)GetValue(InstanceFactoriesProperty); set => SetValue(InstanceFactoriesProperty, value); }
		/// <summary>The template of the value; without one the editor templates of ValueControl are used.</summary>
		public DataTemplate EditorTemplate { get => (DataTemplate)GetValue(EditorTemplateProperty); set => SetValue(EditorTemplateProperty, value); }

		/// <summary>
		/// This is evaluated again on each access, so a factory whose CanCreateObject changes is
		/// picked up at the next click or UpdateState.
		/// </summary>
		private IFactory CreatableFactory => InstanceFactories?.OfType<IFactory>().FirstOrDefault(f => f.CanCreateObject);

		/// <summary>A template that edits the value of the hosting ContentPresenter (see ValueControl.CreateAssigningEditorBinding).</summary>
		public static DataTemplate CreateTemplate<T>(DataTemplate editorTemplate, bool canRemoveValue)
		{
			// The template's root is an editor whose Value uses ValueControl's assigning binding.
			// A null editorTemplate makes the editor fall back to the contextual selector.
			FrameworkElementFactory factory = new FrameworkElementFactory(typeof(InstanceValueEditor));
			factory.SetBinding(ValueProperty, ValueControl.CreateAssigningEditorBinding());
			factory.SetValue(EditorTemplateProperty, editorTemplate);
			factory.SetValue(CanRemoveValueProperty, canRemoveValue);
			return new DataTemplate { VisualTree = factory };
		}

		private static void OnStateChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			(d as InstanceValueEditor).UpdateState();
		}

		private void UpdateState()
		{
			EditorPresenter.ContentTemplate = EditorTemplate;
			// Without an explicit template, the selector registered for ValueControl.EditorContext
			// chooses the editor by the value.
			if (EditorTemplate == null)
				EditorPresenter.ContentTemplateSelector = ContextualDataTemplateSelector.Instances[ValueControl.EditorContext, true];
			_createButton.Visibility = ShowInstanceActions && CreatableFactory != null ? Visibility.Visible : Visibility.Collapsed;
			// For example, with ShowInstanceActions and CanRemoveValue both true, the button is
			// shown only while Value is non-null.
			_removeButton.Visibility = ShowInstanceActions && CanRemoveValue && Value != null ? Visibility.Visible : Visibility.Collapsed;
		}
	}
}
