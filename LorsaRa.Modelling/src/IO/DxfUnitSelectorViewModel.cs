/*
 * Backs a dialog where the user picks a drawing unit for content of a given size and sees that
 * size as text. The selected unit lives in the Model as a DrawingUnitDescription. Changing
 * FileUnits replaces the Model. Changing the Model, or any size, quality or format property,
 * recomputes ContentSizeText through UpdateContentSizeText. OK is enabled only while the selected
 * unit is not Unspecified, and it navigates back with true.
 */
using System.Collections.Generic;
using LorsaRa.Common.MVVM;
using LorsaRa.Common.Qualities;
using LorsaRa.Math.LinearAlgebra;
using WW.Cad.Model;
using static LorsaRa.Common.Qualities.SI.Base;
using Helper = LorsaRa.Common.MVVM.Helper;
using CommonResources = LorsaRa.Common.Properties.Resources;
using QualityHelper = LorsaRa.Common.Qualities.Helper;

namespace LorsaRa.Modelling.IO;

public class DxfUnitSelectorViewModel : WindowViewModelBase<DrawingUnitDescription>
{
	#region Fields

	private DrawingUnits _fileUnits;
	private Vector3 _contentSize;
	private string _contentSizeNumberFormat;
	private IQuality? _contentSizeQuality;
	private string _contentSizeText;

	#endregion Fields

	#region Constructors

	/// <summary>
	/// The Model starts as the file's own unit. The fields are assigned before
	/// UpdateContentSizeText because that method reads them; at this point ContentSizeQuality and
	/// the number format are still null and fall back to their defaults.
	/// </summary>
	public DxfUnitSelectorViewModel(DrawingUnits fileUnit, Vector3 contentSize) : base(new(fileUnit, GetName(fileUnit, fileUnit)))
	{
		_fileUnits = fileUnit;
		_contentSize = contentSize;
		UpdateContentSizeText();
	}

	#endregion Constructors

	#region Properties

	/// <summary>
	/// Rebuilt on every read, with Unspecified first and each entry named by GetName.
	/// </summary>
	public DrawingUnitDescription[] AvailableUnits =>
		GetUsableUnits(true).Select(u => new DrawingUnitDescription(u, GetName(u, FileUnits))).ToArray();

	public DrawingUnits FileUnits { get => _fileUnits; set => SetValue(nameof(FileUnits), _fileUnits != value, value, ref _fileUnits); }

	public string ContentSizeNumberFormat { 
		get => _contentSizeNumberFormat;
		set => SetValue(nameof(ContentSizeNumberFormat), _contentSizeNumberFormat != value, value, ref _contentSizeNumberFormat); 
	}

	public IQuality? ContentSizeQuality
	{
		get => _contentSizeQuality; 
		set => SetValue(nameof(ContentSizeQuality), _contentSizeQuality != value, value, ref _contentSizeQuality);
	}

	public Vector3 ContentSize { get => _contentSize; set => SetValue(nameof(ContentSize), _contentSize != value, value, ref _contentSize); }

	public string ContentSizeText { get => _contentSizeText; set => SetValue(nameof(ContentSizeText), _contentSizeText != value, value, ref _contentSizeText); }
	#endregion Properties

	#region Methods

	/// <summary>
	/// The order here is the order in which units are offered. Unspecified is included, and placed
	/// first, only when addUnspecified is true.
	/// </summary>
	public static List<DrawingUnits> GetUsableUnits(bool addUnspecified)
	{
		List<DrawingUnits> units = new();
		if (addUnspecified)
		{
			units.Add(DrawingUnits.Unspecified);
		}
		units.Add(DrawingUnits.Mum);
		units.Add(DrawingUnits.Millimeter);
		units.Add(DrawingUnits.Centimeter);
		units.Add(DrawingUnits.Decimeter);
		units.Add(DrawingUnits.Meter);
		units.Add(DrawingUnits.Decameter);
		units.Add(DrawingUnits.Hectometer);
		units.Add(DrawingUnits.Kilometer);
		units.Add(DrawingUnits.Gigameter);
		units.Add(DrawingUnits.Microinch);
		units.Add(DrawingUnits.Inch);
		units.Add(DrawingUnits.Foot);
		units.Add(DrawingUnits.Yard);
		units.Add(DrawingUnits.Mile);
		units.Add(DrawingUnits.Angstrom);
		units.Add(DrawingUnits.Milliinch);
		units.Add(DrawingUnits.AstronomicalUnit);
		units.Add(DrawingUnits.LightYear);
		units.Add(DrawingUnits.Parsec);

		return units;
	}

	#endregion Methods

	#region SimpleViewModelBase

	protected override void InitCommands() => Commands.AddOKCommand(OnOK, OnCanOK);

	/// <summary>
	/// A selection change alters the scale factor, so the text must be recomputed after the base
	/// handling.
	/// </summary>
	protected override void OnModelChanged(DrawingUnitDescription newValue, DrawingUnitDescription oldValue)
	{
		base.OnModelChanged(newValue, oldValue);
		UpdateContentSizeText();
	}

	protected override void DoOnPropertyChanged(string propertyName, object? newValue = null, object? oldValue = null)
	{
		base.DoOnPropertyChanged(propertyName, newValue, oldValue);
		// A new file unit resets the selection to that same unit, which in turn raises
		// OnModelChanged.
		if(propertyName == nameof(FileUnits))
		{
			Model = new(FileUnits, GetName(FileUnits, FileUnits));
		}
		// Each of these inputs feeds the displayed size string.
		if (propertyName is nameof(ContentSizeQuality) or nameof(FileUnits) or nameof(ContentSize) or nameof(ContentSizeNumberFormat))
		{
			UpdateContentSizeText();
		}
	}

	private void OnOK() 
	{
		NavigateBack(true);
	}

	private bool OnCanOK() => Model.Unit is not DrawingUnits.Unspecified;

	private void UpdateContentSizeText()
	{
		// Without a quality or format set, the size is shown in meters with at most two decimals.
		IQuality qty = ContentSizeQuality ?? Meter;
		string numberFormat = ContentSizeNumberFormat ?? "0.##";
		double factor = WWCAD.Dwg.UnitConversionRatio(Model.Unit);
		double fileFactor = WWCAD.Dwg.UnitConversionRatio(FileUnits);
		// A zero file ratio is replaced by 0.001 so that the division below stays finite.
		if(fileFactor == 0)
		{
			fileFactor = 0.001;
		}
		// The scale is the selected unit's ratio over the file unit's ratio. For example, ratios
		// 0.01 and 0.001 give 10, so an extent of 5 becomes 50, which is then converted from Meter
		// to qty.
		double scale = factor / fileFactor;
		string x = ToString(QualityHelper.Convert(_contentSize.X1 * scale, Meter, qty), numberFormat);
		string y = ToString(QualityHelper.Convert(_contentSize.X2 * scale, Meter, qty), numberFormat);
		string z = ToString(QualityHelper.Convert(_contentSize.X3 * scale, Meter, qty), numberFormat);
		// With format 0.## and values 1.5, 2 and 0, the result reads "1.5 x 2 x 0 [shortcut]".
		ContentSizeText = $"{x} x {y} x {z} [{qty.Shortcut}]";
	}

	/// <summary>
	/// Builds a display name from resource strings. Prefixed units are composed as the prefix
	/// followed by the lowercased base name, such as Milli_Name plus lowercased Meter_Name. Units
	/// without a case, and those whose case only breaks, yield an empty string.
	/// </summary>
	public static string GetName(DrawingUnits unit, DrawingUnits fileUnit)
	{
		string name = string.Empty;

		// more elegant solution using SI units-of-measurement would be nice,
		// but new units would have to be added and i didn´t want to mess up/spam
		// these libraries with specific units
		switch (unit)
		{
			case DrawingUnits.Unspecified:
				name = CommonResources.UnspecifiedUnit;
				break;
			case DrawingUnits.Inch:
				name = CommonResources.Inch_Name;
				break;
			case DrawingUnits.Foot:
				name = CommonResources.Foot_Name;
				break;
			case DrawingUnits.Mile:
				name = CommonResources.Mile_Name.ToLower();
				break;
			case DrawingUnits.Millimeter:
				name = CommonResources.Milli_Name + CommonResources.Meter_Name.ToLower();
				break;
			case DrawingUnits.Centimeter:
				name = CommonResources.Centi_Name + CommonResources.Meter_Name.ToLower();
				break;
			case DrawingUnits.Meter:
				name = CommonResources.Meter_Name;
				break;
			case DrawingUnits.Kilometer:
				name = CommonResources.Kilo_Name + CommonResources.Meter_Name.ToLower();
				break;
			case DrawingUnits.Microinch:
				name = CommonResources.Micro_Name + CommonResources.Inch_Name.ToLower();
				break;
			case DrawingUnits.Yard:
				name = CommonResources.Yard_Name;
				break;
			case DrawingUnits.Nanometer:
				name = CommonResources.Nano_Name + CommonResources.Meter_Name.ToLower();
				break;
			case DrawingUnits.Decimeter:
				name = CommonResources.Deci_Name + CommonResources.Meter_Name.ToLower();
				break;
			case DrawingUnits.Decameter:
				break;
			case DrawingUnits.Hectometer:
				break;
			case DrawingUnits.Gigameter:
				break;
			case DrawingUnits.AstronomicalUnit:
				break;
			case DrawingUnits.LightYear:
				break;
			case DrawingUnits.Parsec:
				break;
		}

		return name;
	}

	/// <summary>
	/// NaN is shown as "?" instead of the default NaN text.
	/// </summary>
	private static string ToString(double value, string format) => double.IsNaN(value) ? "?" : value.ToString(format);

	#endregion SimpleViewModelBase
}
