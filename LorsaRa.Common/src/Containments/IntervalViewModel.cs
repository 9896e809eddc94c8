/*
 * Binds an IIntervalWritable<T> model to editable PlainT bounds and inclusion flags, using the
 * given IIntervalValueConverter and a culture in both directions. Editing any of the four bound
 * properties converts them and writes the model in one Set call. The model's PropertyChanged
 * events for the same four names convert its values back. Two skip flags stop each direction from
 * triggering the other while it runs, and a failed conversion or a rejected Set sets IsValid to
 * false instead of throwing.
 */
using LorsaRa.Common.Containments;
using LorsaRa.Common.Events;
using LorsaRa.Common.MVVM;
using LorsaRa.Common.Qualities;
using System;
using System.ComponentModel;
using System.Globalization;

namespace LorsaRa.Common.Containments
{
	public class IntervalViewModel<T, PlainT> : SimpleViewModelBase<IIntervalWritable<T>>, IValid where PlainT : IComparable<PlainT>
	{
		/// <summary>
		/// Static fields of a generic class exist once per constructed type, so each
		/// IntervalViewModel&lt;T, PlainT&gt; combination holds its own pair of these converters.
		/// </summary>
		public static readonly IIntervalValueConverter<Double, String> DoubleIntervalValueConverter = DefaultIntervalValueConverter<Double, String>.Create<Double, String>(Double.MinValue, Double.MaxValue, "", "", null, null);

		public static readonly IIntervalValueConverter<Int32, String> IntIntervalValueConverter = DefaultIntervalValueConverter<Int32, String>.Create<Int32, String>(Int32.MinValue, Int32.MaxValue, "", "", null, null);

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="converter">Converter to use</param>
		public IntervalViewModel( IIntervalValueConverter<T, PlainT> converter )
		{
			ValidationHelper.ValidateNonNullArgument( converter, nameof( converter ) );

			this.Converter = converter;
		}

		/// <summary>
		/// Converter used to convert values
		/// </summary>
		public IIntervalValueConverter<T, PlainT> Converter
		{
			get;
		}

		public CultureInfo Culture
		{
			get { return _culture; }
			// A culture set here takes precedence, and null falls back to
			// CultureSelector.Instance, which may also yield null. Changing it does not re-convert
			// the current values.
			set { this.SetValue( nameof( Culture ), _culture != value, value, ref _culture, true ); }
		}

		/// <summary>
		/// Value of FromValue
		/// </summary>
		public PlainT FromValue
		{
			get { return _fromValue; }
			// Change detection uses the converter's AreEquals, so values the converter treats as
			// equal count as unchanged and are not pushed to the model.
			set { this.SetValue( nameof( FromValue ), !this.Converter.AreEquals( _fromValue, value ), value, ref _fromValue, true ); }
		}

		/// <summary>
		/// Value of IncludingFrom
		/// </summary>
		public Boolean IncludingFrom
		{
			get { return _includingFrom; }
			set { this.SetValue( nameof( IncludingFrom ), _includingFrom != value, value, ref _includingFrom, true ); }
		}

		/// <summary>
		/// Value of IncludingTo
		/// </summary>
		public Boolean IncludingTo
		{
			get { return _includingTo; }
			set { this.SetValue( nameof( IncludingTo ), _includingTo != value, value, ref _includingTo, true ); }
		}

		/// <summary>
		/// Is interval valid?
		/// </summary>
		public Boolean IsValid
		{
			get { return _isValid; }
			// Stays false until a model is assigned; OnModelChanged resets it to true.
			private set { this.SetValue( nameof( IsValid ), _isValid != value, value, ref _isValid, true ); }
		}

		/// <summary>
		/// Value of ToValue
		/// </summary>
		public PlainT ToValue
		{
			get { return _toValue; }
			set { this.SetValue( nameof( ToValue ), !this.Converter.AreEquals( _toValue, value ), value, ref _toValue, true ); }
		}

		public override void Clear()
		{
			// Detaches the model's change handler before clearing, so a cleared view model no
			// longer reacts to the old model.
			var npc = Model as INotifyPropertyChanged;

			if ( npc != null )
				npc.PropertyChanged -= this.OnModelPropertyChanged;

			base.Clear();
		}

		protected override void InitCommands()
		{
		}

		protected override void OnModelChanged( IIntervalWritable<T> newValue, IIntervalWritable<T> oldValue )
		{
			// Moves the handler from the old model to the new one, then fills the view model with
			// _skipUpdateModel set. Without that flag, each property write during the fill would
			// push a half-updated interval back into the model.
			base.OnModelChanged( newValue, oldValue );

			if ( newValue is INotifyPropertyChanged )
				( newValue as INotifyPropertyChanged ).PropertyChanged += this.OnModelPropertyChanged;

			if ( oldValue is INotifyPropertyChanged )
				( oldValue as INotifyPropertyChanged ).PropertyChanged -= this.OnModelPropertyChanged;

			this.IsValid = true;
			_skipUpdateModel = true;
			this.UpdateFromModel();
			_skipUpdateModel = false;
		}

		protected override void DoOnPropertyChanged( String propertyName, Object newValue = null, Object oldValue = null )
		{
			// Pushes to the model after the base notification. _skipUpdateFromModel is set so that
			// the events model.Set raises do not read the model back and overwrite the values
			// being edited.
			base.DoOnPropertyChanged( propertyName, newValue, oldValue );

			if ( propertyName == "FromValue" || propertyName == "ToValue" || propertyName == "IncludingFrom" || propertyName == "IncludingTo" )
			{
				_skipUpdateFromModel = true;
				this.UpdateModel();
				_skipUpdateFromModel = false;
			}
		}

		private CultureInfo GetCulture()
		{
			return this.Culture ?? CultureSelector.Instance?.Culture;
		}

		private T Convert( T value, IQuality sourceQuality, IQuality targetQuality )
		{
			// No qualities set?
			if ( sourceQuality == null || targetQuality == null )
				return value;

			return Qualities.Helper.Convert( value, sourceQuality, targetQuality );
		}

		private void OnModelPropertyChanged( object sender, System.ComponentModel.PropertyChangedEventArgs e )
		{
			// Only the four bound properties trigger a refresh; other property names are ignored.
			switch ( e.PropertyName )
			{
				case "FromValue":
				case "ToValue":
				case "IncludingFrom":
				case "IncludingTo":
					_skipUpdateModel = true;
					this.UpdateFromModel();
					_skipUpdateModel = false;
					break;
			}
		}

		/// <summary>
		/// Update model from viewmodel
		/// </summary>
		private void UpdateModel()
		{
			if ( _skipUpdateModel )
				return;

			var model = this.Model;

			// Model set as expected?
			if ( model != null )
			{
				// Both bounds are converted before anything is written, and the model gets them in
				// one Set without swapping. Any exception from conversion or Set is swallowed and
				// marks IsValid false, leaving the edited values in place for correction.
				try
				{
					// Convert values
					var newFromValue = this.Converter.Convert( this.FromValue, true, this.IncludingFrom, this.GetCulture() );
					var newToValue = this.Converter.Convert( this.ToValue, false, this.IncludingTo, this.GetCulture() );

					// Write values
					model.Set( newFromValue, IncludingFrom, newToValue, IncludingTo, false );

					this.IsValid = true;
				}
				catch
				{
					this.IsValid = false;
				}
			}
		}

		/// <summary>
		/// Update viewmodel from model
		/// </summary>
		private void UpdateFromModel()
		{
			if ( _skipUpdateFromModel )
				return;

			var model = this.Model;

			// IntervalModel set as expected?
			if ( model != null )
			{
				// Convert values
				this.FromValue = this.Converter.ConvertBack( model.FromValue, true, model.IncludingFrom, this.GetCulture() );
				this.ToValue = this.Converter.ConvertBack( model.ToValue, false, model.IncludingTo, this.GetCulture() );
				// Each of these writes still passes through DoOnPropertyChanged. Only the skip
				// flag set by the caller keeps it from writing back to the model.
				this.IncludingFrom = model.IncludingFrom;
				this.IncludingTo = model.IncludingTo;
			}
			else
			{
				// Model not set, reset values
				this.FromValue = default( PlainT );
				this.ToValue = default( PlainT );
				this.IncludingFrom = false;
				this.IncludingTo = false;
			}
		}

		#region Fields

		private CultureInfo _culture;

		private Boolean _includingFrom;

		private Boolean _includingTo;

		private Boolean _isValid;

		/// <summary>
		/// Set while the view model is filled from the model, so UpdateModel returns at once.
		/// </summary>
		private Boolean _skipUpdateModel;

		/// <summary>
		/// Set while the model is being written, so UpdateFromModel returns at once.
		/// </summary>
		private Boolean _skipUpdateFromModel;

		private PlainT _fromValue;

		private PlainT _toValue;

		#endregion
	}
}
