/*
 * Holds a named set of cabinet temperature calculation settings that can be serialized, rebuilt
 * through its nested Activator, compared with a CalculationData and copied into one. CreateDefault
 * builds a default set, and UnsavedTemplate is a single shared marker entry that carries only a
 * name. Because CanFillProperties is false, deserialization goes through CreateObject and the full
 * constructor.
 */
using LorsaRa.Common;
using LorsaRa.Common.Collections;
using LorsaRa.Common.XML;
using System;

namespace CalreLor.Core.CabinetPropertiesWizard
{
	public class TemplateData : ISerializable
	{
		/// <summary>
		/// A public static field built once by the static constructor; apart from Name and
		/// IsUnsavedTemplate, its properties keep their type defaults.
		/// </summary>
		public static TemplateData UnsavedTemplate;
		static TemplateData()
		{
			UnsavedTemplate = new TemplateData(ResourceValue<string>.GetValue("UnsavedTemplate"))
			{
				IsUnsavedTemplate = true,
			};
		}
		public TemplateData(string name, double maxAmbientTemperature, double minAmbientTemperature, double additionalPowerLoss, TemperatureCalculations.CalculationData.TypesOfLoad typeOfLoad, double assumedLoadingFactor, TemperatureCalculations.CalculationData.PlacementType placement, TemperatureCalculations.CalculationData.MainFuseCurrent mainFuseCurrent)
		{
			Name = name;
			MaxAmbientTemperature = maxAmbientTemperature;
			MinAmbientTemperature = minAmbientTemperature;
			AdditionalPowerLoss = additionalPowerLoss;
			TypeOfLoad = typeOfLoad;
			AssumedLoadingFactor = assumedLoadingFactor;
			Placement = placement;
			MainFuseCurrent = mainFuseCurrent;
		}
		private TemplateData(string name)
		{
			Name = name;
		}

		/// <summary>
		/// Each call returns a new instance flagged IsDefault. Its minimum of 288.15 is not below
		/// the 288.15 threshold in AddHeatingPopupViewModel, so the default alone does not trigger
		/// the heating recommendation.
		/// </summary>
		public static TemplateData CreateDefault() => new TemplateData(ResourceValue<string>.GetValue("Default"), 308.15, 288.15, 0, TemperatureCalculations.CalculationData.TypesOfLoad.OneCircuit, 0.8, TemperatureCalculations.CalculationData.PlacementType.FreeStanding, TemperatureCalculations.CalculationData.MainFuseCurrent.UpTo630A)
		{
			IsDefault = true
		};

		public string Name { get; private set; }
		public bool IsDefault { get; private set; }
		public bool IsUnsavedTemplate { get; private set; }

		public double MaxAmbientTemperature { get; private set; }
		public double MinAmbientTemperature { get; private set; }
		public double AdditionalPowerLoss { get; private set; }
		public TemperatureCalculations.CalculationData.TypesOfLoad TypeOfLoad { get; private set; }
		public double AssumedLoadingFactor { get; private set; }
		/// <summary>
		/// Unlike the other settings, Placement and MainFuseCurrent can be set from outside after
		/// construction.
		/// </summary>
		public TemperatureCalculations.CalculationData.PlacementType Placement { get; set; }
		public TemperatureCalculations.CalculationData.MainFuseCurrent MainFuseCurrent { get; set; }

		/// <summary>
		/// Keys are the property names that Activator reads back. IsDefault and IsUnsavedTemplate
		/// are not written, so a deserialized template has both false.
		/// </summary>
		public void Serialize(ISerializationData data)
		{
			data.Add(Name, nameof(TemplateData.Name), SerializationType.Element);
			data.AddValueType(MaxAmbientTemperature, nameof(MaxAmbientTemperature));
			data.AddValueType(MinAmbientTemperature, nameof(MinAmbientTemperature));
			data.AddValueType(AdditionalPowerLoss, nameof(AdditionalPowerLoss));
			data.AddValueType(TypeOfLoad, nameof(TypeOfLoad));
			data.AddValueType(AssumedLoadingFactor, nameof(AssumedLoadingFactor));
			data.AddValueType(Placement, nameof(Placement));
			data.AddValueType(MainFuseCurrent, nameof(MainFuseCurrent));
		}

		/// <summary>
		/// Uses exact equality on doubles and ignores Name and the flags; MainFuseCurrent is
		/// matched against MaxMainFuseCurrent.
		/// </summary>
		public bool AreEqual(TemperatureCalculations.CalculationData calculationData)
		{
			if (calculationData == null) return false;
			return MaxAmbientTemperature == calculationData.MaxAmbientTemperature && MinAmbientTemperature == calculationData.MinAmbientTemperature
				&& TypeOfLoad == calculationData.TypeOfLoad
				&& AdditionalPowerLoss == calculationData.AdditionalPowerLoss && AssumedLoadingFactor == calculationData.AssumedLoadingFactor
				&& Placement == calculationData.Placement && MainFuseCurrent == calculationData.MaxMainFuseCurrent;
		}

		/// <summary>
		/// Copies all seven settings over the target's values; a null target is ignored.
		/// </summary>
		public void SetCalculationData(TemperatureCalculations.CalculationData calculationData)
		{
			if (calculationData == null) return;
			calculationData.MaxAmbientTemperature = MaxAmbientTemperature;
			calculationData.MinAmbientTemperature = MinAmbientTemperature;
			calculationData.TypeOfLoad = TypeOfLoad;
			calculationData.AdditionalPowerLoss = AdditionalPowerLoss;
			calculationData.AssumedLoadingFactor = AssumedLoadingFactor;
			calculationData.Placement = Placement;
			calculationData.MaxMainFuseCurrent = MainFuseCurrent;
		}

		public class Activator : IObjectActivator
		{
			public bool CanFillProperties => false;

			/// <summary>
			/// Missing entries fall back to a null name, 0 for every number, and the same enum
			/// values CreateDefault uses. A template saved without temperatures therefore comes
			/// back with both at 0, not at the defaults.
			/// </summary>
			public object CreateObject(IDeserializationData data)
			{
				return new TemplateData(
					  data.GetPropertyValue<string>(nameof(TemplateData.Name), null),
					  data.GetPropertyValue<double>(nameof(TemplateData.MaxAmbientTemperature), 0),
					  data.GetPropertyValue<double>(nameof(TemplateData.MinAmbientTemperature), 0),
					  data.GetPropertyValue<double>(nameof(TemplateData.AdditionalPowerLoss), 0),
					  data.GetPropertyValue<TemperatureCalculations.CalculationData.TypesOfLoad>(nameof(TemplateData.TypeOfLoad), TemperatureCalculations.CalculationData.TypesOfLoad.OneCircuit),
					  data.GetPropertyValue<double>(nameof(TemplateData.AssumedLoadingFactor), 0),
					  data.GetPropertyValue<TemperatureCalculations.CalculationData.PlacementType>(nameof(TemplateData.Placement), TemperatureCalculations.CalculationData.PlacementType.FreeStanding),
					  data.GetPropertyValue<TemperatureCalculations.CalculationData.MainFuseCurrent>(nameof(TemplateData.MainFuseCurrent), TemperatureCalculations.CalculationData.MainFuseCurrent.UpTo630A));
			}

			/// <summary>
			/// Filling an existing object is unsupported, which matches CanFillProperties being
			/// false.
			/// </summary>
			public void FillProperties(IDeserializationData data, object item)
			{
				throw new NotSupportedException();
			}
		}
	}
}
