using System;
using LorsaRa.Common.Contexts;
using LorsaRa.Physics.Qualities;

namespace LorsaRa.Physics.Qualities
{
    /// <summary>
    /// Defines predefined physical quantities and their unique GUIDs.
    /// </summary>
    public static class Quantities
    {
        /// <summary>
        /// Context of the physical quantity "length".
        /// </summary>
        public static readonly IContextWithShortcut<Guid> Length = Helper.ContextWithShortcut(
            new Guid("{940F507D-74D5-4F8C-9FAC-A1EF3793CB96}"), "Length");

        /// <summary>
        /// Context of the physical quantity "mass".
        /// </summary>
        public static readonly IContextWithShortcut<Guid> Mass = Helper.ContextWithShortcut(
            new Guid ("{44B71271-18FC-432F-A6EA-E338BD713F2A}"), "Mass");

        /// <summary>
        /// Context of the physical quantity "time".
        /// </summary>
        public static readonly IContextWithShortcut<Guid> Time = Helper.ContextWithShortcut(
            new Guid ("{3C68BC0D-FF12-4AE4-91C6-1EB7C72043BF}"), "Time");

        /// <summary>
        /// Context of the physical quantity "electric current".
        /// </summary>
        public static readonly IContextWithShortcut<Guid> ElectricCurrent = Helper.ContextWithShortcut(
            new Guid ("{E913A536-05B3-4D33-A1C1-5A58E3A466A3}"), "ElectricCurrent");

        /// <summary>
        /// Context of the physical quantity "temperature".
        /// </summary>
        public static readonly IContextWithShortcut<Guid> Temperature = Helper.ContextWithShortcut(
            new Guid ("{78EC8E72-7A29-4698-93AD-2234AD6C7202}"), "Temperature");

        /// <summary>
        /// Context of the physical quantity "amount of substance".
        /// </summary>
        public static readonly IContextWithShortcut<Guid> AmountOfSubstance = Helper.ContextWithShortcut(
            new Guid ("{B9DAF9A9-9157-48AE-B1EA-3078F59D0A64}"), "AmountOfSubstance");

        /// <summary>
        /// Context of the physical quantity "luminous intensity".
        /// </summary>
        public static readonly IContextWithShortcut<Guid> LuminousIntensity = Helper.ContextWithShortcut(
            new Guid ("{C82604C8-E711-48E1-A37A-D9CB16A851F4}"), "LuminousIntensity");

        /// <summary>
        /// Context of the physical quantity "plane angle".
        /// </summary>
        public static readonly IContextWithShortcut<Guid> PlaneAngle = Helper.ContextWithShortcut(
            new Guid ("{665894F1-B4C3-48F5-BF20-E883D6797E1A}"), "PlaneAngle");

        /// <summary>
        /// Context of the physical quantity "solid angle".
        /// </summary>
        public static readonly IContextWithShortcut<Guid> SolidAngle = Helper.ContextWithShortcut(
            new Guid ("{6E009F73-99ED-44CE-8D2A-ACAFA27CC79E}"), "SolidAngle");

        /// <summary>
        /// Context of the physical quantity "frequency".
        /// </summary>
        public static readonly IContextWithShortcut<Guid> Frequency = Helper.ContextWithShortcut(
            new Guid ("{D2DD27F1-7361-4F33-94DC-B3233D5E63BA}"), "Frequency");

        /// <summary>
        /// Context of the physical quantity "force".
        /// </summary>
        public static readonly IContextWithShortcut<Guid> Force = Helper.ContextWithShortcut(
            new Guid ("{0E8D782C-E0B6-4288-A99D-A3399B68DD88}"), "Force");

        /// <summary>
        /// Context of the physical quantity "pressure".
        /// </summary>
        public static readonly IContextWithShortcut<Guid> Pressure = Helper.ContextWithShortcut(
            new Guid ("{2FD56A76-1C05-4CE1-A8AB-B40C3A6372A7}"), "Pressure");

        /// <summary>
        /// Context of the physical quantity "energy".
        /// </summary>
        public static readonly IContextWithShortcut<Guid> Energy = Helper.ContextWithShortcut(
            new Guid ("{B4F3A2C3-50C7-41F1-9989-9DDBCB683723}"), "Energy");

        /// <summary>
        /// Context of the physical quantity "power".
        /// </summary>
        public static readonly IContextWithShortcut<Guid> Power = Helper.ContextWithShortcut(
            new Guid ("{C7104AFA-5091-4F68-A9E7-9F87F3D2D7F7}"), "Power");

        /// <summary>
        /// Context of the physical quantity "electric charge".
        /// </summary>
        public static readonly IContextWithShortcut<Guid> ElectricCharge = Helper.ContextWithShortcut(
            new Guid ("{01ACB9CD-ADBC-4C00-A832-C5F38273BC99}"), "ElectricCharge");

        /// <summary>
        /// Context of the physical quantity "voltage".
        /// </summary>
        public static readonly IContextWithShortcut<Guid> Voltage = Helper.ContextWithShortcut(
            new Guid ("{3BE5DC61-1C97-44B6-BC82-E74C20CF3450}"), "Voltage");

        /// <summary>
        /// Context of the physical quantity "electric capacity".
        /// </summary>
        public static readonly IContextWithShortcut<Guid> ElectricCapacitance = Helper.ContextWithShortcut(
            new Guid ("{1FD01D5C-141D-4BE4-A9A2-83C8C3371DDC}"), "ElectricCapacitance");

        /// <summary>
        /// Context of the physical quantity "electric resistance".
        /// </summary>
        public static readonly IContextWithShortcut<Guid> ElectricResistance = Helper.ContextWithShortcut(
            new Guid ("{3D4322E0-720B-4AAD-875A-EEAAA318177B}"), "ElectricResistance");

        /// <summary>
        /// Context of the physical quantity "electric conductance".
        /// </summary>
        public static readonly IContextWithShortcut<Guid> ElectricConductance = Helper.ContextWithShortcut(
            new Guid ("{00EB115F-9FE1-4E77-95F4-26EC12913D06}"), "ElectricConductance");

        /// <summary>
        /// Context of the physical quantity "magnetic flux".
        /// </summary>
        public static readonly IContextWithShortcut<Guid> MagneticFlux = Helper.ContextWithShortcut(
            new Guid ("{E7C62619-41FE-4425-B2F4-799A6A5CE142}"), "MagneticFlux");

        /// <summary>
        /// Context of the physical quantity "magnetic field strength".
        /// </summary>
        public static readonly IContextWithShortcut<Guid> MagneticFieldStrength = Helper.ContextWithShortcut(
            new Guid ("{E62C0A5B-4539-4137-957F-5C802E8E2289}"), "MagneticFieldStrength");

        /// <summary>
        /// Context of the physical quantity "inductance".
        /// </summary>
        public static readonly IContextWithShortcut<Guid> Inductance = Helper.ContextWithShortcut(
            new Guid ("{70C4E1A2-7534-4B6B-AA66-0A8FA79AA08A}"), "Inductance");

        /// <summary>
        /// Context of the physical quantity "luminous flux".
        /// </summary>
        public static readonly IContextWithShortcut<Guid> LuminousFlux = Helper.ContextWithShortcut(
            new Guid ("{C19DEBAD-1AF7-4A64-9E00-419507CF5FDD}"), "LuminousFlux");

        /// <summary>
        /// Context of the physical quantity "illuminance".
        /// </summary>
        public static readonly IContextWithShortcut<Guid> Illuminance = Helper.ContextWithShortcut(
            new Guid ("{6C319478-F4D0-4E04-B4CB-95032DE73092}"), "Illuminance");

        /// <summary>
        /// Context of the physical quantity "radioactivity".
        /// </summary>
        public static readonly IContextWithShortcut<Guid> Radioactivity = Helper.ContextWithShortcut(
            new Guid ("{9168A15E-D2B8-469A-88DB-5B2BB038C438}"), "Radioactivity");

        /// <summary>
        /// Context of the physical quantity "absorbed dose".
        /// </summary>
        public static readonly IContextWithShortcut<Guid> AbsorbedDose = Helper.ContextWithShortcut(
            new Guid ("{0D056DC7-3B32-4787-B474-EF2F989E4B85}"), "AbsorbedDose");

        /// <summary>
        /// Context of the physical quantity "equivalent dose".
        /// </summary>
        public static readonly IContextWithShortcut<Guid> EquivalentDose = Helper.ContextWithShortcut(
            new Guid ("{10208DD6-3DEC-41AB-AD8B-9A00C2B6D469}"), "EquivalentDose");

        /// <summary>
        /// Context of the physical quantity "catalytic activity".
        /// </summary>
        public static readonly IContextWithShortcut<Guid> CatalyticActivity = Helper.ContextWithShortcut(
            new Guid ("{2CD6843D-3304-4490-8A30-8012DE2CD3B4}"), "CatalyticActivity");

        /// <summary>
        /// Context of the physical quantity "area".
        /// </summary>
        public static readonly IContextWithShortcut<Guid> Area = Helper.ContextWithShortcut(
            new Guid ("{A3142A27-F54C-4968-925B-85603AB9B262}"), "Area");

        /// <summary>
        /// Context of the physical quantity "volume".
        /// </summary>
        public static readonly IContextWithShortcut<Guid> Volume = Helper.ContextWithShortcut(
            new Guid("{1FBDA9C7-59D9-43A7-8FE9-415D4CEFCA91}"), "Volume");

        /// <summary>
        /// Context of the physical quantity "volume flow".
        /// </summary>
        public static readonly IContextWithShortcut<Guid> VolumeFlow = Helper.ContextWithShortcut(
            new Guid ("{FA69CC83-3126-4837-BC2A-5D1C2AB681B4}"), "VolumeFlow");

        /// <summary>
        /// Context of the physical quantity "speed".
        /// </summary>
        public static readonly IContextWithShortcut<Guid> Speed = Helper.ContextWithShortcut(
            new Guid ("{E761B6E2-17F8-4B60-B282-D1934265FAFD}"), "Speed");

        /// <summary>
        /// Context of the physical quantity "acceleration".
        /// </summary>
        public static readonly IContextWithShortcut<Guid> Acceleration = Helper.ContextWithShortcut(
            new Guid ("{73F60F8D-B869-4BE6-AD40-3EAA35E8D6C7}"), "Acceleration");

        /// <summary>
        /// Context of the physical quantity "mass density".
        /// </summary>
        public static readonly IContextWithShortcut<Guid> MassDensity = Helper.ContextWithShortcut(
            new Guid ("{CBA4C214-1C25-4380-AF74-3C765BF621A9}"), "MassDensity");

        /// <summary>
        /// Context of the physical quantity "relative humidity".
        /// </summary>
        public static readonly IContextWithShortcut<Guid> RelativeHumidity = Helper.ContextWithShortcut(
            new Guid ("{904D35D4-4C92-4855-976E-8C642DBEF317}"), "RelativeHumidity");

        /// <summary>
        /// Context of the physical quantity "effectivity".
        /// </summary>
        public static readonly IContextWithShortcut<Guid> Effectivity = Helper.ContextWithShortcut(
            new Guid ("{D9FD964F-CD87-4710-8082-A04C6A0C659A}"), "Efficiency");

        /// <summary>
        /// Context of the physical quantity "noise".
        /// </summary>
        public static readonly IContextWithShortcut<Guid> Noise = Helper.ContextWithShortcut(
            new Guid ("{79B9EC2A-55C2-4DA0-9FC8-0FA64924DC98}"), "Noise");

        /// <summary>
        /// Context of the physical quantity "torque".
        /// </summary>
        public static readonly IContextWithShortcut<Guid> Torque = Helper.ContextWithShortcut(
            new Guid ("{B860E9CE-DFB3-4E6A-A468-61FA52AE3EB2}"), "Torque");
    }
}
