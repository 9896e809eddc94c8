using System;
using LorsaRa.Common.Contexts;

namespace LorsaRa.Common.Qualities
{
	/// <summary>
	/// Predefined quantities.
	/// </summary>
	/// <remarks>All predefined quantities have an individual context.</remarks>
	public static class Quantities
	{
		/* SI quantities should be in order from the Brochure */

		/// <summary>
		/// Length.
		/// </summary>
		/// <remarks>
		/// <para>Long. 4.1.</para>
		/// <para>This quantity is also called interval, distance, path length, height (long.: altitude).</para>
		/// </remarks>
		public static readonly IContextWithShortcut<Guid> Length =
			Helper.ContextWithShortcut(new Guid("{940F507D-74D5-4F8C-9FAC-A1EF3793CB96}"), "Length");

		/// <summary>
		/// Mass.
		/// </summary>
		/// <remarks>
		/// <para>Long. 4.2.</para>
		/// <para>Also called "Gewicht".</para>
		/// </remarks>
		public static readonly IContextWithShortcut<Guid> Mass =
			Helper.ContextWithShortcut(new Guid("{44B71271-18FC-432F-A6EA-E338BD713F2A}"), "Mass");

		/// <summary>
		/// Time, duration.
		/// </summary>
		/// <remarks>Long. 4.5.</remarks>
		public static readonly IContextWithShortcut<Guid> Time =
			Helper.ContextWithShortcut(new Guid("{3C68BC0D-FF12-4AE4-91C6-1EB7C72043BF}"), "Time");

		/// <summary>
		/// Electric current.
		/// </summary>
		/// <remarks>Long. 4.6.</remarks>
		public static readonly IContextWithShortcut<Guid> ElectricCurrent =
			Helper.ContextWithShortcut(new Guid("{E913A536-05B3-4D33-A1C1-5A58E3A466A3}"), "ElectricCurrent");

		/// <summary>
		/// Thermodynamic temperature.
		/// </summary>
		/// <remarks>
		/// <para>Long. 4.7.1.</para>
		/// <para>This quantity is also called absolute temperature or Kelvin temperature.</para>
		/// </remarks>
		public static readonly IContextWithShortcut<Guid> Temperature =
			Helper.ContextWithShortcut(new Guid("{78EC8E72-7A29-4698-93AD-2234AD6C7202}"), "Temperature");

		/// <summary>
		/// Amount of substance.
		/// </summary>
		/// <remarks>Long. 4.7.2.</remarks>
		public static readonly IContextWithShortcut<Guid> AmountOfSubstance =
			Helper.ContextWithShortcut(new Guid("{B9DAF9A9-9157-48AE-B1EA-3078F59D0A64}"), "AmountOfSubstance");

		/// <summary>
		/// Luminous intensity.
		/// </summary>
		/// <remarks>Long. 4.7.3.</remarks>
		public static readonly IContextWithShortcut<Guid> LuminousIntensity =
			Helper.ContextWithShortcut(new Guid("{C82604C8-E711-48E1-A37A-D9CB16A851F4}"), "LuminousIntensity");

		/// <summary>
		/// Plane angle.
		/// </summary>
		/// <remarks>Var. 1.1, Var. 2.1.</remarks>
		public static readonly IContextWithShortcut<Guid> PlaneAngle =
			Helper.ContextWithShortcut(new Guid("{665894F1-B4C3-48F5-BF20-E883D6797E1A}"), "PlaneAngle");

		/// <summary>
		/// Solid angle.
		/// </summary>
		/// <remarks>
		/// <para>Var. 1.2, Var. 2.2.</para>
		/// <para>Symbol is unbelievable weird; that's why it is the name.</para>
		/// </remarks>
		public static readonly IContextWithShortcut<Guid> SolidAngle =
			Helper.ContextWithShortcut(new Guid("{6E009F73-99ED-44CE-8D2A-ACAFA27CC79E}"), "SolidAngle");

		/// <summary>
		/// Frequency.
		/// </summary>
		/// <remarks>Var. 2.6.</remarks>
		public static readonly IContextWithShortcut<Guid> Frequency =
			Helper.ContextWithShortcut(new Guid("{D2DD27F1-7361-4F33-94DC-B3233D5E63BA}"), "Frequency");

		/// <summary>
		/// Force.
		/// </summary>
		/// <remarks>Var. 2.7.</remarks>
		public static readonly IContextWithShortcut<Guid> Force =
			Helper.ContextWithShortcut(new Guid("{0E8D782C-E0B6-4288-A99D-A3399B68DD88}"), "Force");
		
		/// <summary>
		/// Pressure, stress.
		/// </summary>
		/// <remarks>Var. 2.9.</remarks>
		public static readonly IContextWithShortcut<Guid> Pressure =
			Helper.ContextWithShortcut(new Guid("{2FD56A76-1C05-4CE1-A8AB-B40C3A6372A7}"), "Pressure");
		
		/// <summary>
		/// Energy, work, quantity of heat.
		/// </summary>
		/// <remarks>Var. 2.12.</remarks>
		public static readonly IContextWithShortcut<Guid> Energy =
			Helper.ContextWithShortcut(new Guid("{B4F3A2C3-50C7-41F1-9989-9DDBCB683723}"), "Energy");
		
		/// <summary>
		/// Power, radiant and thermal; heat flow rate.
		/// </summary>
		/// <remarks>
		/// <para>Var. 2.13.</para>
		/// <para>This quantity is also called active power, electric power and electric energy.</para>
		/// </remarks>
		public static readonly IContextWithShortcut<Guid> Power =
			Helper.ContextWithShortcut(new Guid("{C7104AFA-5091-4F68-A9E7-9F87F3D2D7F7}"), "Power");
		
		/// <summary>
		/// Electric charge.
		/// </summary>
		/// <remarks>Var. 2.14.</remarks>
		public static readonly IContextWithShortcut<Guid> ElectricCharge =
			Helper.ContextWithShortcut(new Guid("{01ACB9CD-ADBC-4C00-A832-C5F38273BC99}"), "ElectricCharge");
		
		/// <summary>
		/// Voltage (electrical), electric potential difference.
		/// </summary>
		/// <remarks>Var. 2.16.</remarks>
		public static readonly IContextWithShortcut<Guid> Voltage =
			Helper.ContextWithShortcut(new Guid("{3BE5DC61-1C97-44B6-BC82-E74C20CF3450}"), "Voltage");

		/// <summary>
		/// Electric capacitance.
		/// </summary>
		/// <remarks>Var. 2.17.</remarks>
		public static readonly IContextWithShortcut<Guid> ElectricCapacitance =
			Helper.ContextWithShortcut(new Guid("{1FD01D5C-141D-4BE4-A9A2-83C8C3371DDC}"), "ElectricCapacitance");
		
		/// <summary>
		/// Electric resistance.
		/// </summary>
		/// <remarks>Var. 2.18.</remarks>
		public static readonly IContextWithShortcut<Guid> ElectricResistance =
			Helper.ContextWithShortcut(new Guid("{3D4322E0-720B-4AAD-875A-EEAAA318177B}"), "ElectricResistance");

		/// <summary>
		/// Electric conductance.
		/// </summary>
		/// <remarks>Var. 2.20.</remarks>
		public static readonly IContextWithShortcut<Guid> ElectricConductance =
			Helper.ContextWithShortcut(new Guid("{00EB115F-9FE1-4E77-95F4-26EC12913D06}"), "ElectricConductance");
		
		/// <summary>
		/// Magnetic flux.
		/// </summary>
		/// <remarks>Var. 2.21.</remarks>
		public static readonly IContextWithShortcut<Guid> MagneticFlux =
			Helper.ContextWithShortcut(new Guid("{E7C62619-41FE-4425-B2F4-799A6A5CE142}"), "MagneticFlux");

		/// <summary>
		/// Magnetic field strength.
		/// </summary>
		/// <remarks>Var. 2.22.</remarks>
		public static readonly IContextWithShortcut<Guid> MagneticFieldStrength =
			Helper.ContextWithShortcut(new Guid("{E62C0A5B-4539-4137-957F-5C802E8E2289}"), "MagneticFieldStrength");

		/// <summary>
		/// Inductance.
		/// </summary>
		/// <remarks>Var. 2.23.</remarks>
		public static readonly IContextWithShortcut<Guid> Inductance =
			Helper.ContextWithShortcut(new Guid("{70C4E1A2-7534-4B6B-AA66-0A8FA79AA08A}"), "Inductance");
		
		/// <summary>
		/// Luminous flux.
		/// </summary>
		/// <remarks>Var. 2.25.</remarks>
		public static readonly IContextWithShortcut<Guid> LuminousFlux =
			Helper.ContextWithShortcut(new Guid("{C19DEBAD-1AF7-4A64-9E00-419507CF5FDD}"), "LuminousFlux");

		/// <summary>
		/// Illuminance.
		/// </summary>
		/// <remarks>Var. 2.26.</remarks>
		public static readonly IContextWithShortcut<Guid> Illuminance =
			Helper.ContextWithShortcut(new Guid("{6C319478-F4D0-4E04-B4CB-95032DE73092}"), "Illuminance");

		/// <summary>
		/// Radioactivity.
		/// </summary>
		/// <remarks>Var. 2.28.</remarks>
		public static readonly IContextWithShortcut<Guid> Radioactivity =
			Helper.ContextWithShortcut(new Guid("{9168A15E-D2B8-469A-88DB-5B2BB038C438}"), "Radioactivity");

		/// <summary>
		/// Absorbed dose, kerma.
		/// </summary>
		/// <remarks>Var. 2.29.</remarks>
		public static readonly IContextWithShortcut<Guid> AbsorbedDose =
			Helper.ContextWithShortcut(new Guid("{0D056DC7-3B32-4787-B474-EF2F989E4B85}"), "AbsorbedDose");

		/// <summary>
		/// Dose equivalent.
		/// </summary>
		/// <remarks>Var. 2.30.</remarks>
		public static readonly IContextWithShortcut<Guid> EquivalentDose =
			Helper.ContextWithShortcut(new Guid("{10208DD6-3DEC-41AB-AD8B-9A00C2B6D469}"), "EquivalentDose");

		/// <summary>
		/// Catalytic activity.
		/// </summary>
		/// <remarks>Var. 2.32.</remarks>
		public static readonly IContextWithShortcut<Guid> CatalyticActivity =
			Helper.ContextWithShortcut(new Guid("{2CD6843D-3304-4490-8A30-8012DE2CD3B4}"), "CatalyticActivity");
		
		/// <summary>
		/// Area.
		/// </summary>
		/// <remarks>Var. 4.1.</remarks>
		public static readonly IContextWithShortcut<Guid> Area =
			Helper.ContextWithShortcut(new Guid("{A3142A27-F54C-4968-925B-85603AB9B262}"), "Area");
		
		/// <summary>
		/// Volume.
		/// </summary>
		/// <remarks>Var. 4.2.</remarks>
		public static readonly IContextWithShortcut<Guid> Volume =
			Helper.ContextWithShortcut(new Guid("{1FBDA9C7-59D9-43A7-8FE9-415D4CEFCA91}"), "Volume");

		/// <summary>
		/// Volume flow.
		/// </summary>
		public static readonly IContextWithShortcut<Guid> VolumeFlow =
			Helper.ContextWithShortcut(new Guid("{FA69CC83-3126-4837-BC2A-5D1C2AB681B4}"), "VolumeFlow");

		/// <summary>
		/// Speed, velocity, rate, pace.
		/// </summary>
		public static readonly IContextWithShortcut<Guid> Speed =
			Helper.ContextWithShortcut(new Guid("{E761B6E2-17F8-4B60-B282-D1934265FAFD}"), "Speed");
		
		/// <summary>
		/// Acceleration, deceleration.
		/// </summary>
		public static readonly IContextWithShortcut<Guid> Acceleration =
			Helper.ContextWithShortcut(new Guid("{73F60F8D-B869-4BE6-AD40-3EAA35E8D6C7}"), "Acceleration");
		
		/// <summary>
		/// Mass density, specific density, bulk density, density.
		/// </summary>
		public static readonly IContextWithShortcut<Guid> MassDensity =
			Helper.ContextWithShortcut(new Guid("{CBA4C214-1C25-4380-AF74-3C765BF621A9}"), "MassDensity");

		/// <summary>
		/// Relative humidity.
		/// </summary>
		public static readonly IContextWithShortcut<Guid> RelativeHumidity =
			Helper.ContextWithShortcut(new Guid("{904D35D4-4C92-4855-976E-8C642DBEF317}"), "RelativeHumidity");

		/// <summary>
		/// Concentration.
		/// </summary>
		public static readonly IContextWithShortcut<Guid> Concentration =
			new MultiCultureContextWithShortcut<Guid>(
				new Guid("{5E2A9C41-7D83-4B6F-A1E0-3C9B8F2D64A7}"),
				new Collections.ResourceValue<string>("Concentration"),
				new Collections.InvariantValue<string>(""));

		/// <summary>
		/// Effectivity.
		/// </summary>
		public static readonly IContextWithShortcut<Guid> Effectivity =
			Helper.ContextWithShortcut(new Guid("{D9FD964F-CD87-4710-8082-A04C6A0C659A}"), "Efficiency");
		
		/// <summary>
		/// Noise.
		/// </summary>
		public static readonly IContextWithShortcut<Guid> Noise =
			Helper.ContextWithShortcut(new Guid("{79B9EC2A-55C2-4DA0-9FC8-0FA64924DC98}"), "Noise");
		
		/// <summary>
		/// Torque.
		/// </summary>
		public static readonly IContextWithShortcut<Guid> Torque =
			Helper.ContextWithShortcut(new Guid("{B860E9CE-DFB3-4E6A-A468-61FA52AE3EB2}"), "Torque");

		/// <summary>
		/// Power, heat flow rate, thermal current, thermal power.
		/// </summary>
		/// <remarks>The symbol for this quantity has no meaning in DIN 1304-1:1996-02. Own symbol.</remarks>
		public static readonly IContextWithShortcut<Guid> ThermalPower =
			Helper.ContextWithShortcut(new Guid("{B3469B7D-246D-4D6E-9486-540C3C11731F}"), "ThermalPower");

		/// <summary>
		/// Parts per milion.
		/// </summary>
		public static readonly IContextWithShortcut<Guid> PartsPerMilion =
			Helper.ContextWithShortcut(new Guid("{B3C072B0-86BC-42DA-BBDE-264F558E0A0D}"), "PartsPerMilion");
	}
}
