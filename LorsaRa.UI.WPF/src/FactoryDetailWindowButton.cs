using System;
using System.Windows;
using System.Windows.Input;
using System.Reflection;
using LorsaRa.Common;
using LorsaRa.Common.WPF;
using LorsaRa.Common.Factories;

namespace LorsaRa.UI.WPF
{
	/// <summary>
	/// Defines a Window button to open a window for setting the result value of
	/// <see cref="LorsaRa.Common.Factories.IFactory"/>.
	/// </summary>
	public class FactoryDetailWindowButton
		: DetailWindowButton
	{
		#region Dependency properties

		#region public

		#region Factory

		/// <summary>
		/// Gets or sets the Factory property.
		/// This dependency property
		/// indicates the factory defining the type and properties 
		/// of the result to select.
		/// </summary>
		public static readonly DependencyProperty FactoryProperty;

		/// <summary>
		/// Gets or sets the factory defining the type and properties
		/// of the result to select.
		/// </summary>
		public LorsaRa.Common.Factories.IFactory Factory
		{
			get { return (LorsaRa.Common.Factories.IFactory)GetValue(FactoryProperty); }
			set { SetValue(FactoryProperty, value); }
		}

		#endregion //Factory

		#region Result

		/// <summary>
		/// Gets or sets the Result property.  
		/// This dependency property
		/// indicates the object created by the factory and selected in this button.
		/// </summary>
		public static readonly DependencyProperty ResultProperty;

		/// <summary>
		/// Gets or sets the object created by the factory and 
		/// selected in the button.
		/// </summary>
		public object Result
		{
			get { return GetValue(ResultProperty); }
			set { SetValue(ResultProperty, value); }
		}

		#endregion //Result

		#endregion //public

		#endregion //Dependency properties

		#region Constructors

		static FactoryDetailWindowButton()
		{
			FactoryProperty =
					DependencyProperty.Register("Factory",
							typeof(LorsaRa.Common.Factories.IFactory), typeof(FactoryDetailWindowButton));
			ResultProperty =
					DependencyProperty.Register("Result",
							typeof(object), typeof(FactoryDetailWindowButton));
		}

		public FactoryDetailWindowButton()
		{
			Loaded += OnLoaded;
			Unloaded += OnUnloaded;
		}

		#endregion //Constructors

		#region Protected Methods

		/// <summary>
		/// Hook for derived buttons, called before each CreateObject. The base does nothing.
		/// </summary>
		protected virtual void SetupFactory(LorsaRa.Common.Factories.IFactory factory)
		{
		}

		/// <summary>
		/// The Set command is enabled only when a factory exists and reports it can create an
		/// object.
		/// </summary>
		protected override void OnCanSet(object sender, CanExecuteRoutedEventArgs e)
		{
			e.CanExecute = (Factory != null) && Factory.CanCreateObject;
		}

		/// <summary>
		/// The factory gets the current Result as OldValue and its setup before creating. Any
		/// exception aborts, and Result keeps its previous value.
		/// </summary>
		protected override void OnSet(object sender, ExecutedRoutedEventArgs e)
		{
			object result = null;
			try
			{
				UpdateFactoryOldValue(Result);
				SetupFactory(Factory);
				result = Factory.CreateObject();
			}
			catch
			{
				return;
			}

			Result = result;
		}

		protected override void OnCanClear(object sender, CanExecuteRoutedEventArgs e)
		{
			e.CanExecute = Result != null;
		}

		protected override void OnClear(object sender, ExecutedRoutedEventArgs e)
		{
			Result = null;
		}
		
		#endregion //Protected Methods
		#region Overrides

		/// <summary>
		/// Keeps the factory's OldValue in step whenever Result or Factory changes.
		/// </summary>
		protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
		{
			base.OnPropertyChanged(e);

			if ((e.Property == ResultProperty)
				|| (e.Property == FactoryProperty))
			{
				UpdateFactoryOldValue(Result);
			}
		}

		#endregion //Overrides

		#region Private members

		#region Fields

		/// <summary>
		/// Looked up once, when the type is first used. The value is null when there is no current
		/// Application or the resource is not a Style.
		/// </summary>
		public static readonly Style CollapsedClearButtonStyle = Application.Current?.FindResource(new ComponentResourceKey(typeof(FactoryDetailWindowButton), "CollapsedClearButtonStyle")) as Style;

		#endregion //Fields
		#region Methods

		/// <summary>
		/// Uses reflection, so a factory only needs a public OldValue property. It writes only when
		/// Result is null or fits the property type. Failures are logged, not thrown.
		/// </summary>
		private void UpdateFactoryOldValue(object value)
		{
			IFactory factory = Factory;
			if (factory == null)
				return;

			try
			{
				PropertyInfo propertyInfo = factory.GetType().GetProperty("OldValue");
				if (propertyInfo == null)
					return;

				object result = Result;
				if (TypeHelper.IsNull(result) || propertyInfo.PropertyType.IsAssignableFrom(result.GetType()))
					propertyInfo.SetValue(factory, value, null);
			}
			catch (Exception e)
			{
				ApplicationLog.Instance.AddException(e);
			}
		}

		/// <summary>
		/// Clears OldValue while unloaded, so the factory no longer holds the last result. OnLoaded
		/// puts it back.
		/// </summary>
		private void OnUnloaded(object sender, RoutedEventArgs e)
		{
			UpdateFactoryOldValue(null);
		}

		private void OnLoaded(object sender, RoutedEventArgs e)
		{
			UpdateFactoryOldValue(Result);
		}

		#endregion //Methods

		#endregion //Private members
	}
}
