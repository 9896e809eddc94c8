namespace LorsaRa.Common.Properties {
    using System;
    
    
    /// <summary>
    ///   Třída prostředků se silnými typy pro vyhledávání lokalizovaných řetězců atd.
    /// </summary>
    // Tato třída byla generována automaticky třídou StronglyTypedResourceBuilder
    // pomocí nástroje jako ResGen nebo Visual Studio.
    // Chcete-li přidat nebo odebrat člena, upravte soubor .ResX a potom znovu spusťte ResGen
    // se zadaným parametrem /str nebo znovu vytvořte projekt VS.
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "16.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    public class Resources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Resources() {
        }
        
        /// <summary>
        ///   Vrací ukládanou instanci ResourceManager použitou touto třídou.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("LorsaRa.Common.Properties.Resources", typeof(Resources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   Přepíše nastavení aktuálního vlákna CurrentUICulture pro všechna
        ///   vyhledávání prostředků pomocí této třídy prostředků se silnými typy.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }

        public static string AbsorbedDose_Name {
            get {
                return ResourceManager.GetString("AbsorbedDose_Name", resourceCulture);
            }
        }
        
        public static string AbsorbedDose_Shortcut {
            get {
                return ResourceManager.GetString("AbsorbedDose_Shortcut", resourceCulture);
            }
        }
        
        public static string Acceleration_Name {
            get {
                return ResourceManager.GetString("Acceleration_Name", resourceCulture);
            }
        }
        
        public static string Acceleration_Shortcut {
            get {
                return ResourceManager.GetString("Acceleration_Shortcut", resourceCulture);
            }
        }
        
        public static string AcoustiPower_Name {
            get {
                return ResourceManager.GetString("AcoustiPower_Name", resourceCulture);
            }
        }
        
        public static string AcoustiPower_NameAndShortcut {
            get {
                return ResourceManager.GetString("AcoustiPower_NameAndShortcut", resourceCulture);
            }
        }
        
        public static string AcoustiPressure_Name {
            get {
                return ResourceManager.GetString("AcoustiPressure_Name", resourceCulture);
            }
        }
        
        public static string AcoustiPressure_NameAndShortcut {
            get {
                return ResourceManager.GetString("AcoustiPressure_NameAndShortcut", resourceCulture);
            }
        }
        
        public static string ActionStack_PropertyChangePrefix {
            get {
                return ResourceManager.GetString("ActionStack_PropertyChangePrefix", resourceCulture);
            }
        }
        
        public static string Add {
            get {
                return ResourceManager.GetString("Add", resourceCulture);
            }
        }
        
        public static string AddMessage {
            get {
                return ResourceManager.GetString("AddMessage", resourceCulture);
            }
        }
        
        public static string Air_Name {
            get {
                return ResourceManager.GetString("Air_Name", resourceCulture);
            }
        }
        
        public static string AllSupportedFiles {
            get {
                return ResourceManager.GetString("AllSupportedFiles", resourceCulture);
            }
        }
        
        public static string AmountOfSubstance_Name {
            get {
                return ResourceManager.GetString("AmountOfSubstance_Name", resourceCulture);
            }
        }
        
        public static string AmountOfSubstance_Shortcut {
            get {
                return ResourceManager.GetString("AmountOfSubstance_Shortcut", resourceCulture);
            }
        }
        
        public static string Ampere_Name {
            get {
                return ResourceManager.GetString("Ampere_Name", resourceCulture);
            }
        }
        
        public static string Ampere_Shortcut {
            get {
                return ResourceManager.GetString("Ampere_Shortcut", resourceCulture);
            }
        }
        
        public static string Angstrom_Name {
            get {
                return ResourceManager.GetString("Angstrom_Name", resourceCulture);
            }
        }
        
        public static string Angstrom_Shortcut {
            get {
                return ResourceManager.GetString("Angstrom_Shortcut", resourceCulture);
            }
        }
        
        public static string ApplicationSettings {
            get {
                return ResourceManager.GetString("ApplicationSettings", resourceCulture);
            }
        }
        
        public static string ApplicationVersionChanges {
            get {
                return ResourceManager.GetString("ApplicationVersionChanges", resourceCulture);
            }
        }
        
        public static string Apply {
            get {
                return ResourceManager.GetString("Apply", resourceCulture);
            }
        }
        
        public static string ArcDegree_Name {
            get {
                return ResourceManager.GetString("ArcDegree_Name", resourceCulture);
            }
        }
        
        public static string ArcDegree_Shortcut {
            get {
                return ResourceManager.GetString("ArcDegree_Shortcut", resourceCulture);
            }
        }
        
        public static string ArcMinute_Name {
            get {
                return ResourceManager.GetString("ArcMinute_Name", resourceCulture);
            }
        }
        
        public static string ArcMinute_Shortcut {
            get {
                return ResourceManager.GetString("ArcMinute_Shortcut", resourceCulture);
            }
        }
        
        public static string ArcSecond_Name {
            get {
                return ResourceManager.GetString("ArcSecond_Name", resourceCulture);
            }
        }
        
        public static string ArcSecond_Shortcut {
            get {
                return ResourceManager.GetString("ArcSecond_Shortcut", resourceCulture);
            }
        }
        
        public static string Are_Name {
            get {
                return ResourceManager.GetString("Are_Name", resourceCulture);
            }
        }
        
        public static string Are_Shortcut {
            get {
                return ResourceManager.GetString("Are_Shortcut", resourceCulture);
            }
        }
        
        public static string Area_Name {
            get {
                return ResourceManager.GetString("Area_Name", resourceCulture);
            }
        }
        
        public static string Area_Shortcut {
            get {
                return ResourceManager.GetString("Area_Shortcut", resourceCulture);
            }
        }
        
        public static string AstronomicalUnit_Name {
            get {
                return ResourceManager.GetString("AstronomicalUnit_Name", resourceCulture);
            }
        }
        
        public static string AstronomicalUnit_Shortcut {
            get {
                return ResourceManager.GetString("AstronomicalUnit_Shortcut", resourceCulture);
            }
        }
        
        public static string Atmosphere_Name {
            get {
                return ResourceManager.GetString("Atmosphere_Name", resourceCulture);
            }
        }
        
        public static string Atmosphere_Shortcut {
            get {
                return ResourceManager.GetString("Atmosphere_Shortcut", resourceCulture);
            }
        }
        
        public static string AtmosphericPressure_Name {
            get {
                return ResourceManager.GetString("AtmosphericPressure_Name", resourceCulture);
            }
        }
        
        public static string AtomicMassUnit_Name {
            get {
                return ResourceManager.GetString("AtomicMassUnit_Name", resourceCulture);
            }
        }
        
        public static string AtomicMassUnit_Shortcut {
            get {
                return ResourceManager.GetString("AtomicMassUnit_Shortcut", resourceCulture);
            }
        }
        
        public static string Atto_Name {
            get {
                return ResourceManager.GetString("Atto_Name", resourceCulture);
            }
        }
        
        public static string Atto_Shortcut {
            get {
                return ResourceManager.GetString("Atto_Shortcut", resourceCulture);
            }
        }
        
        public static string Bar_Name {
            get {
                return ResourceManager.GetString("Bar_Name", resourceCulture);
            }
        }
        
        public static string Bar_Shortcut {
            get {
                return ResourceManager.GetString("Bar_Shortcut", resourceCulture);
            }
        }
        
        public static string Becquerel_Name {
            get {
                return ResourceManager.GetString("Becquerel_Name", resourceCulture);
            }
        }
        
        public static string Becquerel_Shortcut {
            get {
                return ResourceManager.GetString("Becquerel_Shortcut", resourceCulture);
            }
        }
        
        public static string Bell_Name {
            get {
                return ResourceManager.GetString("Bell_Name", resourceCulture);
            }
        }
        
        public static string Bell_Shortcut {
            get {
                return ResourceManager.GetString("Bell_Shortcut", resourceCulture);
            }
        }
        
        public static string Cancel {
            get {
                return ResourceManager.GetString("Cancel", resourceCulture);
            }
        }
        
        public static string CancelRegistration {
            get {
                return ResourceManager.GetString("CancelRegistration", resourceCulture);
            }
        }
        
        public static string CancelResetPassword {
            get {
                return ResourceManager.GetString("CancelResetPassword", resourceCulture);
            }
        }
        
        public static string Candela_Name {
            get {
                return ResourceManager.GetString("Candela_Name", resourceCulture);
            }
        }
        
        public static string Candela_Shortcut {
            get {
                return ResourceManager.GetString("Candela_Shortcut", resourceCulture);
            }
        }
        
        public static string CatalyticActivity_Name {
            get {
                return ResourceManager.GetString("CatalyticActivity_Name", resourceCulture);
            }
        }
        
        public static string CatalyticActivity_Shortcut {
            get {
                return ResourceManager.GetString("CatalyticActivity_Shortcut", resourceCulture);
            }
        }
        
        public static string Celsius_Name {
            get {
                return ResourceManager.GetString("Celsius_Name", resourceCulture);
            }
        }
        
        public static string Celsius_Shortcut {
            get {
                return ResourceManager.GetString("Celsius_Shortcut", resourceCulture);
            }
        }
        
        public static string Centi_Name {
            get {
                return ResourceManager.GetString("Centi_Name", resourceCulture);
            }
        }
        
        public static string Centi_Shortcut {
            get {
                return ResourceManager.GetString("Centi_Shortcut", resourceCulture);
            }
        }
        
        public static string ClearSetValue {
            get {
                return ResourceManager.GetString("ClearSetValue", resourceCulture);
            }
        }
        
        public static string Clone {
            get {
                return ResourceManager.GetString("Clone", resourceCulture);
            }
        }
        
        public static string Close {
            get {
                return ResourceManager.GetString("Close", resourceCulture);
            }
        }
        
        public static string ClosingPasswordResetViewModelQuestion {
            get {
                return ResourceManager.GetString("ClosingPasswordResetViewModelQuestion", resourceCulture);
            }
        }
        
        public static string Color {
            get {
                return ResourceManager.GetString("Color", resourceCulture);
            }
        }
        
        public static string ColorComponent_A {
            get {
                return ResourceManager.GetString("ColorComponent_A", resourceCulture);
            }
        }
        
        public static string ColorComponent_B {
            get {
                return ResourceManager.GetString("ColorComponent_B", resourceCulture);
            }
        }
        
        public static string ColorComponent_CIE_a {
            get {
                return ResourceManager.GetString("ColorComponent_CIE_a", resourceCulture);
            }
        }
        
        public static string ColorComponent_CIE_b {
            get {
                return ResourceManager.GetString("ColorComponent_CIE_b", resourceCulture);
            }
        }
        
        public static string ColorComponent_CIE_Chromaticity {
            get {
                return ResourceManager.GetString("ColorComponent_CIE_Chromaticity", resourceCulture);
            }
        }
        
        public static string ColorComponent_G {
            get {
                return ResourceManager.GetString("ColorComponent_G", resourceCulture);
            }
        }
        
        public static string ColorComponent_H {
            get {
                return ResourceManager.GetString("ColorComponent_H", resourceCulture);
            }
        }
        
        public static string ColorComponent_L {
            get {
                return ResourceManager.GetString("ColorComponent_L", resourceCulture);
            }
        }
        
        public static string ColorComponent_R {
            get {
                return ResourceManager.GetString("ColorComponent_R", resourceCulture);
            }
        }
        
        public static string ColorComponent_SC {
            get {
                return ResourceManager.GetString("ColorComponent_SC", resourceCulture);
            }
        }
        
        public static string Concentration {
            get {
                return ResourceManager.GetString("Concentration", resourceCulture);
            }
        }
        
        public static string ConditionAnswerWeight {
            get {
                return ResourceManager.GetString("ConditionAnswerWeight", resourceCulture);
            }
        }
        
        public static string ConfirmNewPassword {
            get {
                return ResourceManager.GetString("ConfirmNewPassword", resourceCulture);
            }
        }
        
        public static string Connection {
            get {
                return ResourceManager.GetString("Connection", resourceCulture);
            }
        }
        
        public static string Containment {
            get {
                return ResourceManager.GetString("Containment", resourceCulture);
            }
        }
        
        public static string Content {
            get {
                return ResourceManager.GetString("Content", resourceCulture);
            }
        }
        
        public static string Coulomb_Name {
            get {
                return ResourceManager.GetString("Coulomb_Name", resourceCulture);
            }
        }
        
        public static string Coulomb_Shortcut {
            get {
                return ResourceManager.GetString("Coulomb_Shortcut", resourceCulture);
            }
        }
        
        public static string Currencies_Name {
            get {
                return ResourceManager.GetString("Currencies_Name", resourceCulture);
            }
        }
        
        public static string CurrencyCode {
            get {
                return ResourceManager.GetString("CurrencyCode", resourceCulture);
            }
        }
        
        public static string CZK_Name {
            get {
                return ResourceManager.GetString("CZK_Name", resourceCulture);
            }
        }
        
        public static string CZK_Shortcut {
            get {
                return ResourceManager.GetString("CZK_Shortcut", resourceCulture);
            }
        }
        
        public static string Date {
            get {
                return ResourceManager.GetString("Date", resourceCulture);
            }
        }
        
        public static string DateOfPublication {
            get {
                return ResourceManager.GetString("DateOfPublication", resourceCulture);
            }
        }
        
        public static string DateTime {
            get {
                return ResourceManager.GetString("DateTime", resourceCulture);
            }
        }
        
        public static string Day_Name {
            get {
                return ResourceManager.GetString("Day_Name", resourceCulture);
            }
        }
        
        public static string Day_Shortcut {
            get {
                return ResourceManager.GetString("Day_Shortcut", resourceCulture);
            }
        }
        
        public static string Deci_Name {
            get {
                return ResourceManager.GetString("Deci_Name", resourceCulture);
            }
        }
        
        public static string Deci_Shortcut {
            get {
                return ResourceManager.GetString("Deci_Shortcut", resourceCulture);
            }
        }
        
        public static string DeciBell_A_Name {
            get {
                return ResourceManager.GetString("DeciBell_A_Name", resourceCulture);
            }
        }
        
        public static string DeciBell_A_Shortcut {
            get {
                return ResourceManager.GetString("DeciBell_A_Shortcut", resourceCulture);
            }
        }
        
        public static string Default {
            get {
                return ResourceManager.GetString("Default", resourceCulture);
            }
        }
        
        public static string DefaultValue {
            get {
                return ResourceManager.GetString("DefaultValue", resourceCulture);
            }
        }
        
        public static string DefaultValues {
            get {
                return ResourceManager.GetString("DefaultValues", resourceCulture);
            }
        }
        
        public static string Deka_Name {
            get {
                return ResourceManager.GetString("Deka_Name", resourceCulture);
            }
        }
        
        public static string Deka_Shortcut {
            get {
                return ResourceManager.GetString("Deka_Shortcut", resourceCulture);
            }
        }
        
        public static string Delineation {
            get {
                return ResourceManager.GetString("Delineation", resourceCulture);
            }
        }
        
        public static string Depth {
            get {
                return ResourceManager.GetString("Depth", resourceCulture);
            }
        }
        
        public static string Description {
            get {
                return ResourceManager.GetString("Description", resourceCulture);
            }
        }
        
        public static string DewPointTemperature_Name {
            get {
                return ResourceManager.GetString("DewPointTemperature_Name", resourceCulture);
            }
        }
        
        public static string Difference {
            get {
                return ResourceManager.GetString("Difference", resourceCulture);
            }
        }
        
        public static string Distance {
            get {
                return ResourceManager.GetString("Distance", resourceCulture);
            }
        }
        
        public static string Document_ChangedNameFormat {
            get {
                return ResourceManager.GetString("Document_ChangedNameFormat", resourceCulture);
            }
        }
        
        public static string Document_DefaultNameFormat {
            get {
                return ResourceManager.GetString("Document_DefaultNameFormat", resourceCulture);
            }
        }
        
        public static string Document_ReadOnlyNameFormat {
            get {
                return ResourceManager.GetString("Document_ReadOnlyNameFormat", resourceCulture);
            }
        }
        
        public static string DocumentOpenFailedSendReport {
            get {
                return ResourceManager.GetString("DocumentOpenFailedSendReport", resourceCulture);
            }
        }
        
        public static string Documents_FileLockedFormat {
            get {
                return ResourceManager.GetString("Documents_FileLockedFormat", resourceCulture);
            }
        }
        
        public static string Documents_NoFactoryForOpen {
            get {
                return ResourceManager.GetString("Documents_NoFactoryForOpen", resourceCulture);
            }
        }
        
        public static string Documents_OpenFailed {
            get {
                return ResourceManager.GetString("Documents_OpenFailed", resourceCulture);
            }
        }
        
        public static string Documents_PathIsNotValid {
            get {
                return ResourceManager.GetString("Documents_PathIsNotValid", resourceCulture);
            }
        }
        
        public static string Documents_PathNotExistsFormat {
            get {
                return ResourceManager.GetString("Documents_PathNotExistsFormat", resourceCulture);
            }
        }
        
        public static string Documents_SaveFailed {
            get {
                return ResourceManager.GetString("Documents_SaveFailed", resourceCulture);
            }
        }
        
        public static string DownloadingFileFormat {
            get {
                return ResourceManager.GetString("DownloadingFileFormat", resourceCulture);
            }
        }
        
        public static string DynamicPressure_Name {
            get {
                return ResourceManager.GetString("DynamicPressure_Name", resourceCulture);
            }
        }
        
        public static string Edit {
            get {
                return ResourceManager.GetString("Edit", resourceCulture);
            }
        }
        
        public static string Efficiency_Name {
            get {
                return ResourceManager.GetString("Efficiency_Name", resourceCulture);
            }
        }
        
        public static string Efficiency_Shortcut {
            get {
                return ResourceManager.GetString("Efficiency_Shortcut", resourceCulture);
            }
        }
        
        public static string ElectricCapacitance_Name {
            get {
                return ResourceManager.GetString("ElectricCapacitance_Name", resourceCulture);
            }
        }
        
        public static string ElectricCapacitance_Shortcut {
            get {
                return ResourceManager.GetString("ElectricCapacitance_Shortcut", resourceCulture);
            }
        }
        
        public static string ElectricCharge_Name {
            get {
                return ResourceManager.GetString("ElectricCharge_Name", resourceCulture);
            }
        }
        
        public static string ElectricCharge_Shortcut {
            get {
                return ResourceManager.GetString("ElectricCharge_Shortcut", resourceCulture);
            }
        }
        
        public static string ElectricConductance_Name {
            get {
                return ResourceManager.GetString("ElectricConductance_Name", resourceCulture);
            }
        }
        
        public static string ElectricConductance_Shortcut {
            get {
                return ResourceManager.GetString("ElectricConductance_Shortcut", resourceCulture);
            }
        }
        
        public static string ElectricCurrent_Name {
            get {
                return ResourceManager.GetString("ElectricCurrent_Name", resourceCulture);
            }
        }
        
        public static string ElectricCurrent_Shortcut {
            get {
                return ResourceManager.GetString("ElectricCurrent_Shortcut", resourceCulture);
            }
        }
        
        public static string ElectricInput_Name {
            get {
                return ResourceManager.GetString("ElectricInput_Name", resourceCulture);
            }
        }
        
        public static string Electricity_Name {
            get {
                return ResourceManager.GetString("Electricity_Name", resourceCulture);
            }
        }
        
        public static string ElectricResistance_Name {
            get {
                return ResourceManager.GetString("ElectricResistance_Name", resourceCulture);
            }
        }
        
        public static string ElectricResistance_Shortcut {
            get {
                return ResourceManager.GetString("ElectricResistance_Shortcut", resourceCulture);
            }
        }
        
        public static string ElectricSupplyConditionGroup_Name {
            get {
                return ResourceManager.GetString("ElectricSupplyConditionGroup_Name", resourceCulture);
            }
        }
        
        public static string Electronvolt_Name {
            get {
                return ResourceManager.GetString("Electronvolt_Name", resourceCulture);
            }
        }
        
        public static string Electronvolt_Shortcut {
            get {
                return ResourceManager.GetString("Electronvolt_Shortcut", resourceCulture);
            }
        }
        
        public static string Elevation {
            get {
                return ResourceManager.GetString("Elevation", resourceCulture);
            }
        }
        
        public static string Email {
            get {
                return ResourceManager.GetString("Email", resourceCulture);
            }
        }
        
        public static string EmailOrUserName {
            get {
                return ResourceManager.GetString("EmailOrUserName", resourceCulture);
            }
        }
        
        public static string Energy_Name {
            get {
                return ResourceManager.GetString("Energy_Name", resourceCulture);
            }
        }
        
        public static string Energy_Shortcut {
            get {
                return ResourceManager.GetString("Energy_Shortcut", resourceCulture);
            }
        }
        
        public static string EnterNewPassword {
            get {
                return ResourceManager.GetString("EnterNewPassword", resourceCulture);
            }
        }
        
        public static string Enthalpy_Name {
            get {
                return ResourceManager.GetString("Enthalpy_Name", resourceCulture);
            }
        }
        
        public static string EquivalentDose_Name {
            get {
                return ResourceManager.GetString("EquivalentDose_Name", resourceCulture);
            }
        }
        
        public static string EquivalentDose_Shortcut {
            get {
                return ResourceManager.GetString("EquivalentDose_Shortcut", resourceCulture);
            }
        }
        
        public static string Error {
            get {
                return ResourceManager.GetString("Error", resourceCulture);
            }
        }
        
        public static string EUR_Name {
            get {
                return ResourceManager.GetString("EUR_Name", resourceCulture);
            }
        }
        
        public static string EUR_Shortcut {
            get {
                return ResourceManager.GetString("EUR_Shortcut", resourceCulture);
            }
        }
        
        public static string Exa_Name {
            get {
                return ResourceManager.GetString("Exa_Name", resourceCulture);
            }
        }
        
        public static string Exa_Shortcut {
            get {
                return ResourceManager.GetString("Exa_Shortcut", resourceCulture);
            }
        }
        
        public static string Fahrenheit_Name {
            get {
                return ResourceManager.GetString("Fahrenheit_Name", resourceCulture);
            }
        }
        
        public static string Fahrenheit_Shortcut {
            get {
                return ResourceManager.GetString("Fahrenheit_Shortcut", resourceCulture);
            }
        }
        
        public static string Farad_Name {
            get {
                return ResourceManager.GetString("Farad_Name", resourceCulture);
            }
        }
        
        public static string Farad_Shortcut {
            get {
                return ResourceManager.GetString("Farad_Shortcut", resourceCulture);
            }
        }
        
        public static string Femto_Name {
            get {
                return ResourceManager.GetString("Femto_Name", resourceCulture);
            }
        }
        
        public static string Femto_Shortcut {
            get {
                return ResourceManager.GetString("Femto_Shortcut", resourceCulture);
            }
        }
        
        public static string FloorPlan {
            get {
                return ResourceManager.GetString("FloorPlan", resourceCulture);
            }
        }
        
        public static string FlowMagnitude {
            get {
                return ResourceManager.GetString("FlowMagnitude", resourceCulture);
            }
        }
        
        public static string Foot_Name {
            get {
                return ResourceManager.GetString("Foot_Name", resourceCulture);
            }
        }
        
        public static string Foot_Shortcut {
            get {
                return ResourceManager.GetString("Foot_Shortcut", resourceCulture);
            }
        }
        
        public static string Force_Name {
            get {
                return ResourceManager.GetString("Force_Name", resourceCulture);
            }
        }
        
        public static string Force_Shortcut {
            get {
                return ResourceManager.GetString("Force_Shortcut", resourceCulture);
            }
        }
        
        public static string Frequency_Name {
            get {
                return ResourceManager.GetString("Frequency_Name", resourceCulture);
            }
        }
        
        public static string Frequency_Shortcut {
            get {
                return ResourceManager.GetString("Frequency_Shortcut", resourceCulture);
            }
        }
        
        public static string GeneralProperties {
            get {
                return ResourceManager.GetString("GeneralProperties", resourceCulture);
            }
        }
        
        public static string Giga_Name {
            get {
                return ResourceManager.GetString("Giga_Name", resourceCulture);
            }
        }
        
        public static string Giga_Shortcut {
            get {
                return ResourceManager.GetString("Giga_Shortcut", resourceCulture);
            }
        }
        
        public static string GPSCoordinates {
            get {
                return ResourceManager.GetString("GPSCoordinates", resourceCulture);
            }
        }
        
        public static string Gram_Name {
            get {
                return ResourceManager.GetString("Gram_Name", resourceCulture);
            }
        }
        
        public static string Gram_Shortcut {
            get {
                return ResourceManager.GetString("Gram_Shortcut", resourceCulture);
            }
        }
        
        public static string Gray_Name {
            get {
                return ResourceManager.GetString("Gray_Name", resourceCulture);
            }
        }
        
        public static string Gray_Shortcut {
            get {
                return ResourceManager.GetString("Gray_Shortcut", resourceCulture);
            }
        }
        
        public static string Group {
            get {
                return ResourceManager.GetString("Group", resourceCulture);
            }
        }
        
        public static string Group_Business {
            get {
                return ResourceManager.GetString("Group_Business", resourceCulture);
            }
        }
        
        public static string Group_Dimensions {
            get {
                return ResourceManager.GetString("Group_Dimensions", resourceCulture);
            }
        }
        
        public static string Group_General {
            get {
                return ResourceManager.GetString("Group_General", resourceCulture);
            }
        }
        
        public static string Group_Physical {
            get {
                return ResourceManager.GetString("Group_Physical", resourceCulture);
            }
        }
        
        public static string Group_Settings {
            get {
                return ResourceManager.GetString("Group_Settings", resourceCulture);
            }
        }
        
        public static string Group_Technical {
            get {
                return ResourceManager.GetString("Group_Technical", resourceCulture);
            }
        }
        
        public static string HeatingConditionGroup_Name {
            get {
                return ResourceManager.GetString("HeatingConditionGroup_Name", resourceCulture);
            }
        }
        
        public static string HeatingElectricCondition {
            get {
                return ResourceManager.GetString("HeatingElectricCondition", resourceCulture);
            }
        }
        
        public static string HeatingSelection_Name {
            get {
                return ResourceManager.GetString("HeatingSelection_Name", resourceCulture);
            }
        }

        public static string HeatingWaterCondition {
            get {
                return ResourceManager.GetString("HeatingWaterCondition", resourceCulture);
            }
        }

        public static string Hectare_Name {
            get {
                return ResourceManager.GetString("Hectare_Name", resourceCulture);
            }
        }
        
        public static string Hectare_Shortcut {
            get {
                return ResourceManager.GetString("Hectare_Shortcut", resourceCulture);
            }
        }
        
        public static string Hecto_Name {
            get {
                return ResourceManager.GetString("Hecto_Name", resourceCulture);
            }
        }
        
        public static string Hecto_Shortcut {
            get {
                return ResourceManager.GetString("Hecto_Shortcut", resourceCulture);
            }
        }
        
        public static string Height {
            get {
                return ResourceManager.GetString("Height", resourceCulture);
            }
        }
        
        public static string Henry_Name {
            get {
                return ResourceManager.GetString("Henry_Name", resourceCulture);
            }
        }
        
        public static string Henry_Shortcut {
            get {
                return ResourceManager.GetString("Henry_Shortcut", resourceCulture);
            }
        }
        
        public static string Hertz_Name {
            get {
                return ResourceManager.GetString("Hertz_Name", resourceCulture);
            }
        }
        
        public static string Hertz_Shortcut {
            get {
                return ResourceManager.GetString("Hertz_Shortcut", resourceCulture);
            }
        }
        
        public static string Host {
            get {
                return ResourceManager.GetString("Host", resourceCulture);
            }
        }
        
        public static string Hour_Name {
            get {
                return ResourceManager.GetString("Hour_Name", resourceCulture);
            }
        }
        
        public static string Hour_Shortcut {
            get {
                return ResourceManager.GetString("Hour_Shortcut", resourceCulture);
            }
        }
        
        public static string HumidityRatio_Name {
            get {
                return ResourceManager.GetString("HumidityRatio_Name", resourceCulture);
            }
        }
        
        public static string Id {
            get {
                return ResourceManager.GetString("Id", resourceCulture);
            }
        }
        
        public static string Illuminance_Name {
            get {
                return ResourceManager.GetString("Illuminance_Name", resourceCulture);
            }
        }
        
        public static string Illuminance_Shortcut {
            get {
                return ResourceManager.GetString("Illuminance_Shortcut", resourceCulture);
            }
        }
        
        public static string ImmediateHumidity_efficiency {
            get {
                return ResourceManager.GetString("ImmediateHumidity_efficiency", resourceCulture);
            }
        }
        
        public static string ImmediateRecuperation_efficiency {
            get {
                return ResourceManager.GetString("ImmediateRecuperation_efficiency", resourceCulture);
            }
        }
        
        public static string ImmediateRecuperationWithoutCondensation_efficiency {
            get {
                return ResourceManager.GetString("ImmediateRecuperationWithoutCondensation_efficiency", resourceCulture);
            }
        }
        
        public static string ImmediateRevolutions {
            get {
                return ResourceManager.GetString("ImmediateRevolutions", resourceCulture);
            }
        }
        
        public static string Inch_Name {
            get {
                return ResourceManager.GetString("Inch_Name", resourceCulture);
            }
        }
        
        public static string Inch_Shortcut {
            get {
                return ResourceManager.GetString("Inch_Shortcut", resourceCulture);
            }
        }
        
        public static string Inductance_Name {
            get {
                return ResourceManager.GetString("Inductance_Name", resourceCulture);
            }
        }
        
        public static string Inductance_Shortcut {
            get {
                return ResourceManager.GetString("Inductance_Shortcut", resourceCulture);
            }
        }
        
        public static string Infinity {
            get {
                return ResourceManager.GetString("Infinity", resourceCulture);
            }
        }
        
        public static string Input {
            get {
                return ResourceManager.GetString("Input", resourceCulture);
            }
        }
        
        public static string Joule_Name {
            get {
                return ResourceManager.GetString("Joule_Name", resourceCulture);
            }
        }
        
        public static string Joule_Shortcut {
            get {
                return ResourceManager.GetString("Joule_Shortcut", resourceCulture);
            }
        }
        
        public static string Katal_Name {
            get {
                return ResourceManager.GetString("Katal_Name", resourceCulture);
            }
        }
        
        public static string Katal_Shortcut {
            get {
                return ResourceManager.GetString("Katal_Shortcut", resourceCulture);
            }
        }
        
        public static string Kelvin_Name {
            get {
                return ResourceManager.GetString("Kelvin_Name", resourceCulture);
            }
        }
        
        public static string Kelvin_Shortcut {
            get {
                return ResourceManager.GetString("Kelvin_Shortcut", resourceCulture);
            }
        }
        
        public static string KeyboardShortcutIsUsed {
            get {
                return ResourceManager.GetString("KeyboardShortcutIsUsed", resourceCulture);
            }
        }
        
        public static string Kilo_Name {
            get {
                return ResourceManager.GetString("Kilo_Name", resourceCulture);
            }
        }
        
        public static string Kilo_Shortcut {
            get {
                return ResourceManager.GetString("Kilo_Shortcut", resourceCulture);
            }
        }

        public static string Latitude {
            get {
                return ResourceManager.GetString("Latitude", resourceCulture);
            }
        }
        
        public static string Length {
            get {
                return ResourceManager.GetString("Length", resourceCulture);
            }
        }
        
        public static string Length_Name {
            get {
                return ResourceManager.GetString("Length_Name", resourceCulture);
            }
        }
        
        public static string Length_Shortcut {
            get {
                return ResourceManager.GetString("Length_Shortcut", resourceCulture);
            }
        }
        
        public static string LightYear_Name {
            get {
                return ResourceManager.GetString("LightYear_Name", resourceCulture);
            }
        }
        
        public static string LightYear_Shortcut {
            get {
                return ResourceManager.GetString("LightYear_Shortcut", resourceCulture);
            }
        }
        
        public static string Litre_Name {
            get {
                return ResourceManager.GetString("Litre_Name", resourceCulture);
            }
        }
        
        public static string Litre_Shortcut {
            get {
                return ResourceManager.GetString("Litre_Shortcut", resourceCulture);
            }
        }
        
        public static string Loading {
            get {
                return ResourceManager.GetString("Loading", resourceCulture);
            }
        }
        
        public static string Login {
            get {
                return ResourceManager.GetString("Login", resourceCulture);
            }
        }
        
        public static string LoginFailed {
            get {
                return ResourceManager.GetString("LoginFailed", resourceCulture);
            }
        }

        public static string LoginViewModelHeader {
            get {
                return ResourceManager.GetString("LoginViewModelHeader", resourceCulture);
            }
        }
        
        public static string Logo {
            get {
                return ResourceManager.GetString("Logo", resourceCulture);
            }
        }
        
        public static string Logout {
            get {
                return ResourceManager.GetString("Logout", resourceCulture);
            }
        }
        
        public static string Longitude {
            get {
                return ResourceManager.GetString("Longitude", resourceCulture);
            }
        }
        
        public static string LostPassword {
            get {
                return ResourceManager.GetString("LostPassword", resourceCulture);
            }
        }

        public static string Lumen_Name {
            get {
                return ResourceManager.GetString("Lumen_Name", resourceCulture);
            }
        }
        
        public static string Lumen_Shortcut {
            get {
                return ResourceManager.GetString("Lumen_Shortcut", resourceCulture);
            }
        }

        public static string LuminousFlux_Name {
            get {
                return ResourceManager.GetString("LuminousFlux_Name", resourceCulture);
            }
        }
        
        public static string LuminousFlux_Shortcut {
            get {
                return ResourceManager.GetString("LuminousFlux_Shortcut", resourceCulture);
            }
        }
        
        public static string LuminousIntensity_Name {
            get {
                return ResourceManager.GetString("LuminousIntensity_Name", resourceCulture);
            }
        }
        
        public static string LuminousIntensity_Shortcut {
            get {
                return ResourceManager.GetString("LuminousIntensity_Shortcut", resourceCulture);
            }
        }
        
        public static string Lux_Name {
            get {
                return ResourceManager.GetString("Lux_Name", resourceCulture);
            }
        }
        
        public static string Lux_Shortcut {
            get {
                return ResourceManager.GetString("Lux_Shortcut", resourceCulture);
            }
        }
        
        public static string MagneticFieldStrength_Name {
            get {
                return ResourceManager.GetString("MagneticFieldStrength_Name", resourceCulture);
            }
        }
        
        public static string MagneticFieldStrength_Shortcut {
            get {
                return ResourceManager.GetString("MagneticFieldStrength_Shortcut", resourceCulture);
            }
        }

        public static string MagneticFlux_Name {
            get {
                return ResourceManager.GetString("MagneticFlux_Name", resourceCulture);
            }
        }
        
        public static string MagneticFlux_Shortcut {
            get {
                return ResourceManager.GetString("MagneticFlux_Shortcut", resourceCulture);
            }
        }

        public static string Mass_Name {
            get {
                return ResourceManager.GetString("Mass_Name", resourceCulture);
            }
        }
        
        public static string Mass_Shortcut {
            get {
                return ResourceManager.GetString("Mass_Shortcut", resourceCulture);
            }
        }
        
        public static string MassDensity_Name {
            get {
                return ResourceManager.GetString("MassDensity_Name", resourceCulture);
            }
        }
        
        public static string MassDensity_Shortcut {
            get {
                return ResourceManager.GetString("MassDensity_Shortcut", resourceCulture);
            }
        }

        public static string MaximalOutputTemperature {
            get {
                return ResourceManager.GetString("MaximalOutputTemperature", resourceCulture);
            }
        }
        
        public static string Mega_Name {
            get {
                return ResourceManager.GetString("Mega_Name", resourceCulture);
            }
        }
        
        public static string Mega_Shortcut {
            get {
                return ResourceManager.GetString("Mega_Shortcut", resourceCulture);
            }
        }
        
        public static string Memo {
            get {
                return ResourceManager.GetString("Memo", resourceCulture);
            }
        }
        
        public static string Meter_Name {
            get {
                return ResourceManager.GetString("Meter_Name", resourceCulture);
            }
        }
        
        public static string Meter_Shortcut {
            get {
                return ResourceManager.GetString("Meter_Shortcut", resourceCulture);
            }
        }
        
        public static string MeterOfWaterGauge_Name {
            get {
                return ResourceManager.GetString("MeterOfWaterGauge_Name", resourceCulture);
            }
        }
        
        public static string MeterOfWaterGauge_Shortcut {
            get {
                return ResourceManager.GetString("MeterOfWaterGauge_Shortcut", resourceCulture);
            }
        }
        
        public static string Micro_Name {
            get {
                return ResourceManager.GetString("Micro_Name", resourceCulture);
            }
        }
        
        public static string Micro_Shortcut {
            get {
                return ResourceManager.GetString("Micro_Shortcut", resourceCulture);
            }
        }
        
        public static string Mile_Name {
            get {
                return ResourceManager.GetString("Mile_Name", resourceCulture);
            }
        }
        
        public static string Mile_Shortcut {
            get {
                return ResourceManager.GetString("Mile_Shortcut", resourceCulture);
            }
        }
        
        public static string Milli_Name {
            get {
                return ResourceManager.GetString("Milli_Name", resourceCulture);
            }
        }
        
        public static string Milli_Shortcut {
            get {
                return ResourceManager.GetString("Milli_Shortcut", resourceCulture);
            }
        }
        
        public static string Minute_Name {
            get {
                return ResourceManager.GetString("Minute_Name", resourceCulture);
            }
        }
        
        public static string Minute_Shortcut {
            get {
                return ResourceManager.GetString("Minute_Shortcut", resourceCulture);
            }
        }
        
        public static string Mode {
            get {
                return ResourceManager.GetString("Mode", resourceCulture);
            }
        }

        public static string Mole_Name {
            get {
                return ResourceManager.GetString("Mole_Name", resourceCulture);
            }
        }
        
        public static string Mole_Shortcut {
            get {
                return ResourceManager.GetString("Mole_Shortcut", resourceCulture);
            }
        }
        
        public static string Month_Name {
            get {
                return ResourceManager.GetString("Month_Name", resourceCulture);
            }
        }
        
        public static string Month_Shortcut {
            get {
                return ResourceManager.GetString("Month_Shortcut", resourceCulture);
            }
        }
        
        public static string Name {
            get {
                return ResourceManager.GetString("Name", resourceCulture);
            }
        }
        
        public static string Nano_Name {
            get {
                return ResourceManager.GetString("Nano_Name", resourceCulture);
            }
        }
        
        public static string Nano_Shortcut {
            get {
                return ResourceManager.GetString("Nano_Shortcut", resourceCulture);
            }
        }
        
        public static string NauticalMile_Name {
            get {
                return ResourceManager.GetString("NauticalMile_Name", resourceCulture);
            }
        }
        
        public static string NauticalMile_Shortcut {
            get {
                return ResourceManager.GetString("NauticalMile_Shortcut", resourceCulture);
            }
        }
        
        public static string NegativeInfinity {
            get {
                return ResourceManager.GetString("NegativeInfinity", resourceCulture);
            }
        }
        
        public static string NewPassword {
            get {
                return ResourceManager.GetString("NewPassword", resourceCulture);
            }
        }
        
        public static string NewProject {
            get {
                return ResourceManager.GetString("NewProject", resourceCulture);
            }
        }
        
        public static string Newton_Name {
            get {
                return ResourceManager.GetString("Newton_Name", resourceCulture);
            }
        }
        
        public static string Newton_Shortcut {
            get {
                return ResourceManager.GetString("Newton_Shortcut", resourceCulture);
            }
        }
        
        public static string No {
            get {
                return ResourceManager.GetString("No", resourceCulture);
            }
        }
        
        public static string NoAccountYet {
            get {
                return ResourceManager.GetString("NoAccountYet", resourceCulture);
            }
        }
        
        public static string NoHeating_Name {
            get {
                return ResourceManager.GetString("NoHeating_Name", resourceCulture);
            }
        }

        public static string Noise_Name {
            get {
                return ResourceManager.GetString("Noise_Name", resourceCulture);
            }
        }
        
        public static string Noise_Shortcut {
            get {
                return ResourceManager.GetString("Noise_Shortcut", resourceCulture);
            }
        }
        
        public static string Number1_Name {
            get {
                return ResourceManager.GetString("Number1_Name", resourceCulture);
            }
        }
        
        public static string Number12_Name {
            get {
                return ResourceManager.GetString("Number12_Name", resourceCulture);
            }
        }
        
        public static string Number144_Name {
            get {
                return ResourceManager.GetString("Number144_Name", resourceCulture);
            }
        }
        
        public static string Number3600_Name {
            get {
                return ResourceManager.GetString("Number3600_Name", resourceCulture);
            }
        }
        
        public static string Number60_Name {
            get {
                return ResourceManager.GetString("Number60_Name", resourceCulture);
            }
        }
        
        public static string Ohm_Name {
            get {
                return ResourceManager.GetString("Ohm_Name", resourceCulture);
            }
        }
        
        public static string Ohm_Shortcut {
            get {
                return ResourceManager.GetString("Ohm_Shortcut", resourceCulture);
            }
        }
        
        public static string OK {
            get {
                return ResourceManager.GetString("OK", resourceCulture);
            }
        }
        
        public static string Or {
            get {
                return ResourceManager.GetString("Or", resourceCulture);
            }
        }
        
        public static string Output {
            get {
                return ResourceManager.GetString("Output", resourceCulture);
            }
        }
        
        public static string Page {
            get {
                return ResourceManager.GetString("Page", resourceCulture);
            }
        }
        
        public static string Parsec_Name {
            get {
                return ResourceManager.GetString("Parsec_Name", resourceCulture);
            }
        }
        
        public static string Parsec_Shortcut {
            get {
                return ResourceManager.GetString("Parsec_Shortcut", resourceCulture);
            }
        }
        
        public static string Pascal_Name {
            get {
                return ResourceManager.GetString("Pascal_Name", resourceCulture);
            }
        }
        
        public static string Pascal_Shortcut {
            get {
                return ResourceManager.GetString("Pascal_Shortcut", resourceCulture);
            }
        }
        
        public static string Password {
            get {
                return ResourceManager.GetString("Password", resourceCulture);
            }
        }
        
        public static string Password2 {
            get {
                return ResourceManager.GetString("Password2", resourceCulture);
            }
        }
        
        public static string PasswordResetEmailSentPart1 {
            get {
                return ResourceManager.GetString("PasswordResetEmailSentPart1", resourceCulture);
            }
        }
        
        public static string PasswordResetEmailSentPart2 {
            get {
                return ResourceManager.GetString("PasswordResetEmailSentPart2", resourceCulture);
            }
        }
        
        public static string PasswordsDoNotMatch {
            get {
                return ResourceManager.GetString("PasswordsDoNotMatch", resourceCulture);
            }
        }
        
        public static string PendingRegistrationText {
            get {
                return ResourceManager.GetString("PendingRegistrationText", resourceCulture);
            }
        }
        
        public static string Percentage_Name {
            get {
                return ResourceManager.GetString("Percentage_Name", resourceCulture);
            }
        }
        
        public static string Percentage_Shortcut {
            get {
                return ResourceManager.GetString("Percentage_Shortcut", resourceCulture);
            }
        }
        
        public static string PersonalDataProcessingAgreementDate {
            get {
                return ResourceManager.GetString("PersonalDataProcessingAgreementDate", resourceCulture);
            }
        }
        
        public static string Peta_Name {
            get {
                return ResourceManager.GetString("Peta_Name", resourceCulture);
            }
        }
        
        public static string Peta_Shortcut {
            get {
                return ResourceManager.GetString("Peta_Shortcut", resourceCulture);
            }
        }
        
        public static string PhasesNumber_Name {
            get {
                return ResourceManager.GetString("PhasesNumber_Name", resourceCulture);
            }
        }
        
        public static string Pico_Name {
            get {
                return ResourceManager.GetString("Pico_Name", resourceCulture);
            }
        }
        
        public static string Pico_Shortcut {
            get {
                return ResourceManager.GetString("Pico_Shortcut", resourceCulture);
            }
        }
        
        public static string PageSize {
            get {
                return ResourceManager.GetString("PageSize", resourceCulture);
            }
        }
        
        public static string Margin {
            get {
                return ResourceManager.GetString("Margin", resourceCulture);
            }
        }
        
        public static string Orientation {
            get {
                return ResourceManager.GetString("Orientation", resourceCulture);
            }
        }
        
        public static string CopyCount {
            get {
                return ResourceManager.GetString("CopyCount", resourceCulture);
            }
        }
        
        public static string OutputColor {
            get {
                return ResourceManager.GetString("OutputColor", resourceCulture);
            }
        }
        
        public static string Printer {
            get {
                return ResourceManager.GetString("Printer", resourceCulture);
            }
        }
        
        public static string PrintRange {
            get {
                return ResourceManager.GetString("PrintRange", resourceCulture);
            }
        }
        
        public static string Stapling {
            get {
                return ResourceManager.GetString("Stapling", resourceCulture);
            }
        }
        
        public static string Language {
            get {
                return ResourceManager.GetString("Language", resourceCulture);
            }
        }
        
        public static string ReportPrintMenuItem_Header {
            get {
                return ResourceManager.GetString("ReportPrintMenuItem_Header", resourceCulture);
            }
        }
        
        public static string Piece_Name {
            get {
                return ResourceManager.GetString("Piece_Name", resourceCulture);
            }
        }
        
        public static string Piece_Shortcut {
            get {
                return ResourceManager.GetString("Piece_Shortcut", resourceCulture);
            }
        }
        
        public static string PlaneAngle_Name {
            get {
                return ResourceManager.GetString("PlaneAngle_Name", resourceCulture);
            }
        }
        
        public static string PlaneAngle_Shortcut {
            get {
                return ResourceManager.GetString("PlaneAngle_Shortcut", resourceCulture);
            }
        }
        
        public static string PLN_Name {
            get {
                return ResourceManager.GetString("PLN_Name", resourceCulture);
            }
        }
        
        public static string PLN_Shortcut {
            get {
                return ResourceManager.GetString("PLN_Shortcut", resourceCulture);
            }
        }
        
        public static string Port {
            get {
                return ResourceManager.GetString("Port", resourceCulture);
            }
        }
        
        public static string Power_Name {
            get {
                return ResourceManager.GetString("Power_Name", resourceCulture);
            }
        }
        
        public static string Power_Shortcut {
            get {
                return ResourceManager.GetString("Power_Shortcut", resourceCulture);
            }
        }
        
        public static string Ppm_Name {
            get {
                return ResourceManager.GetString("Ppm_Name", resourceCulture);
            }
        }
        
        public static string Ppm_Shortcut {
            get {
                return ResourceManager.GetString("Ppm_Shortcut", resourceCulture);
            }
        }
        
        public static string Pressure_Name {
            get {
                return ResourceManager.GetString("Pressure_Name", resourceCulture);
            }
        }
        
        public static string Pressure_Processor {
            get {
                return ResourceManager.GetString("Pressure_Processor", resourceCulture);
            }
        }
        
        public static string Pressure_Shortcut {
            get {
                return ResourceManager.GetString("Pressure_Shortcut", resourceCulture);
            }
        }
        
        public static string Price {
            get {
                return ResourceManager.GetString("Price", resourceCulture);
            }
        }
        
        public static string PriceContexts_Name {
            get {
                return ResourceManager.GetString("PriceContexts_Name", resourceCulture);
            }
        }
        
        public static string PricePerUnit {
            get {
                return ResourceManager.GetString("PricePerUnit", resourceCulture);
            }
        }
        
        public static string Prices {
            get {
                return ResourceManager.GetString("Prices", resourceCulture);
            }
        }
        
        public static string PriceTypes_Name {
            get {
                return ResourceManager.GetString("PriceTypes_Name", resourceCulture);
            }
        }
        
        public static string PriceWithoutVAT {
            get {
                return ResourceManager.GetString("PriceWithoutVAT", resourceCulture);
            }
        }
        
        public static string PrivacyPolicy {
            get {
                return ResourceManager.GetString("PrivacyPolicy", resourceCulture);
            }
        }
        
        public static string Project {
            get {
                return ResourceManager.GetString("Project", resourceCulture);
            }
        }
        
        public static string Properties {
            get {
                return ResourceManager.GetString("Properties", resourceCulture);
            }
        }
        
        public static string Proxy {
            get {
                return ResourceManager.GetString("Proxy", resourceCulture);
            }
        }
        
        public static string ProxyMode_Autodetect {
            get {
                return ResourceManager.GetString("ProxyMode_Autodetect", resourceCulture);
            }
        }
        
        public static string ProxyMode_Manual {
            get {
                return ResourceManager.GetString("ProxyMode_Manual", resourceCulture);
            }
        }
        
        public static string ProxyMode_Script {
            get {
                return ResourceManager.GetString("ProxyMode_Script", resourceCulture);
            }
        }
        
        public static string ProxyResolveFailed {
            get {
                return ResourceManager.GetString("ProxyResolveFailed", resourceCulture);
            }
        }
        
        public static string Qualities {
            get {
                return ResourceManager.GetString("Qualities", resourceCulture);
            }
        }
        
        public static string Quality_Name {
            get {
                return ResourceManager.GetString("Quality_Name", resourceCulture);
            }
        }
        
        public static string Quantity {
            get {
                return ResourceManager.GetString("Quantity", resourceCulture);
            }
        }
        
        public static string Radian_Name {
            get {
                return ResourceManager.GetString("Radian_Name", resourceCulture);
            }
        }
        
        public static string Radian_Shortcut {
            get {
                return ResourceManager.GetString("Radian_Shortcut", resourceCulture);
            }
        }
        
        public static string Radioactivity_Name {
            get {
                return ResourceManager.GetString("Radioactivity_Name", resourceCulture);
            }
        }
        
        public static string Radioactivity_Shortcut {
            get {
                return ResourceManager.GetString("Radioactivity_Shortcut", resourceCulture);
            }
        }
        
        public static string Recuperation_efficiency {
            get {
                return ResourceManager.GetString("Recuperation_efficiency", resourceCulture);
            }
        }
        
        public static string Recuperation_input {
            get {
                return ResourceManager.GetString("Recuperation_input", resourceCulture);
            }
        }
        
        public static string Recuperation_output {
            get {
                return ResourceManager.GetString("Recuperation_output", resourceCulture);
            }
        }
        
        public static string Register {
            get {
                return ResourceManager.GetString("Register", resourceCulture);
            }
        }
        
        public static string Registration {
            get {
                return ResourceManager.GetString("Registration", resourceCulture);
            }
        }
        
        public static string RelativeHumidity_Name {
            get {
                return ResourceManager.GetString("RelativeHumidity_Name", resourceCulture);
            }
        }
        
        public static string RelativeHumidity_Shortcut {
            get {
                return ResourceManager.GetString("RelativeHumidity_Shortcut", resourceCulture);
            }
        }
        
        public static string Remove {
            get {
                return ResourceManager.GetString("Remove", resourceCulture);
            }
        }
        
        public static string RemoveAll {
            get {
                return ResourceManager.GetString("RemoveAll", resourceCulture);
            }
        }
        
        public static string ReportPageLookGroup {
            get {
                return ResourceManager.GetString("ReportPageLookGroup", resourceCulture);
            }
        }
        
        public static string RequestedTemperature {
            get {
                return ResourceManager.GetString("RequestedTemperature", resourceCulture);
            }
        }
        
        public static string RequestedValue {
            get {
                return ResourceManager.GetString("RequestedValue", resourceCulture);
            }
        }
        
        public static string ResetPassword {
            get {
                return ResourceManager.GetString("ResetPassword", resourceCulture);
            }
        }
        
        public static string ResetPasswordDescription {
            get {
                return ResourceManager.GetString("ResetPasswordDescription", resourceCulture);
            }
        }
        
        public static string RevolutionsPerMinute_Name {
            get {
                return ResourceManager.GetString("RevolutionsPerMinute_Name", resourceCulture);
            }
        }
        
        public static string RevolutionsPerMinute_Shortcut {
            get {
                return ResourceManager.GetString("RevolutionsPerMinute_Shortcut", resourceCulture);
            }
        }
        
        public static string RevolutionsPerSecond_Name {
            get {
                return ResourceManager.GetString("RevolutionsPerSecond_Name", resourceCulture);
            }
        }
        
        public static string RevolutionsPerSecond_Shortcut {
            get {
                return ResourceManager.GetString("RevolutionsPerSecond_Shortcut", resourceCulture);
            }
        }
        
        public static string ScriptPath {
            get {
                return ResourceManager.GetString("ScriptPath", resourceCulture);
            }
        }
        
        public static string Second_Name {
            get {
                return ResourceManager.GetString("Second_Name", resourceCulture);
            }
        }
        
        public static string Second_Shortcut {
            get {
                return ResourceManager.GetString("Second_Shortcut", resourceCulture);
            }
        }
        
        public static string Select {
            get {
                return ResourceManager.GetString("Select", resourceCulture);
            }
        }
        
        public static string SelectAll {
            get {
                return ResourceManager.GetString("SelectAll", resourceCulture);
            }
        }
        
        public static string SelectNone {
            get {
                return ResourceManager.GetString("SelectNone", resourceCulture);
            }
        }
        
        public static string SendErrorReportQuestion {
            get {
                return ResourceManager.GetString("SendErrorReportQuestion", resourceCulture);
            }
        }
        
        public static string SetDefaults {
            get {
                return ResourceManager.GetString("SetDefaults", resourceCulture);
            }
        }
        
        public static string SetDefaultValue {
            get {
                return ResourceManager.GetString("SetDefaultValue", resourceCulture);
            }
        }
        
        public static string Shortcut {
            get {
                return ResourceManager.GetString("Shortcut", resourceCulture);
            }
        }
        
        public static string ShortName {
            get {
                return ResourceManager.GetString("ShortName", resourceCulture);
            }
        }
        
        public static string Siemens_Name {
            get {
                return ResourceManager.GetString("Siemens_Name", resourceCulture);
            }
        }
        
        public static string Siemens_Shortcut {
            get {
                return ResourceManager.GetString("Siemens_Shortcut", resourceCulture);
            }
        }
        
        public static string Sievert_Name {
            get {
                return ResourceManager.GetString("Sievert_Name", resourceCulture);
            }
        }
        
        public static string Sievert_Shortcut {
            get {
                return ResourceManager.GetString("Sievert_Shortcut", resourceCulture);
            }
        }
        
        public static string SolidAngle_Name {
            get {
                return ResourceManager.GetString("SolidAngle_Name", resourceCulture);
            }
        }
        
        public static string SolidAngle_Shortcut {
            get {
                return ResourceManager.GetString("SolidAngle_Shortcut", resourceCulture);
            }
        }
        
        public static string Speed_Name {
            get {
                return ResourceManager.GetString("Speed_Name", resourceCulture);
            }
        }
        
        public static string Speed_Shortcut {
            get {
                return ResourceManager.GetString("Speed_Shortcut", resourceCulture);
            }
        }
        
        public static string StaticPressure_Name {
            get {
                return ResourceManager.GetString("StaticPressure_Name", resourceCulture);
            }
        }
        
        public static string Steradian_Name {
            get {
                return ResourceManager.GetString("Steradian_Name", resourceCulture);
            }
        }
        
        public static string Steradian_Shortcut {
            get {
                return ResourceManager.GetString("Steradian_Shortcut", resourceCulture);
            }
        }
        
        public static string Temperature_Name {
            get {
                return ResourceManager.GetString("Temperature_Name", resourceCulture);
            }
        }
        
        public static string Temperature_Shortcut {
            get {
                return ResourceManager.GetString("Temperature_Shortcut", resourceCulture);
            }
        }
        
        public static string Tera_Name {
            get {
                return ResourceManager.GetString("Tera_Name", resourceCulture);
            }
        }
        
        public static string Tera_Shortcut {
            get {
                return ResourceManager.GetString("Tera_Shortcut", resourceCulture);
            }
        }
        
        public static string TermsAndConditions {
            get {
                return ResourceManager.GetString("TermsAndConditions", resourceCulture);
            }
        }
        
        public static string Tesla_Name {
            get {
                return ResourceManager.GetString("Tesla_Name", resourceCulture);
            }
        }
        
        public static string Tesla_Shortcut {
            get {
                return ResourceManager.GetString("Tesla_Shortcut", resourceCulture);
            }
        }
        
        public static string TextCondition {
            get {
                return ResourceManager.GetString("TextCondition", resourceCulture);
            }
        }
        
        public static string ThermalPower_Name {
            get {
                return ResourceManager.GetString("ThermalPower_Name", resourceCulture);
            }
        }
        
        public static string ThermalPower_Shortcut {
            get {
                return ResourceManager.GetString("ThermalPower_Shortcut", resourceCulture);
            }
        }
        
        public static string Time_Name {
            get {
                return ResourceManager.GetString("Time_Name", resourceCulture);
            }
        }
        
        public static string Time_Shortcut {
            get {
                return ResourceManager.GetString("Time_Shortcut", resourceCulture);
            }
        }
        
        public static string Tonne_Name {
            get {
                return ResourceManager.GetString("Tonne_Name", resourceCulture);
            }
        }
        
        public static string Tonne_Shortcut {
            get {
                return ResourceManager.GetString("Tonne_Shortcut", resourceCulture);
            }
        }
        
        public static string Torque_Name {
            get {
                return ResourceManager.GetString("Torque_Name", resourceCulture);
            }
        }
        
        public static string Torque_Shortcut {
            get {
                return ResourceManager.GetString("Torque_Shortcut", resourceCulture);
            }
        }
        
        public static string TotalPressure_Description {
            get {
                return ResourceManager.GetString("TotalPressure_Description", resourceCulture);
            }
        }
        
        public static string TotalPressure_Name {
            get {
                return ResourceManager.GetString("TotalPressure_Name", resourceCulture);
            }
        }
        
        public static string UIDocuments_CloseAllButCurrentCommand {
            get {
                return ResourceManager.GetString("UIDocuments_CloseAllButCurrentCommand", resourceCulture);
            }
        }
        
        public static string UIDocuments_CloseAllCommand {
            get {
                return ResourceManager.GetString("UIDocuments_CloseAllCommand", resourceCulture);
            }
        }
        
        public static string UIDocuments_GetSaveUriTitleFormat {
            get {
                return ResourceManager.GetString("UIDocuments_GetSaveUriTitleFormat", resourceCulture);
            }
        }
        
        public static string UIDocuments_NewCommand {
            get {
                return ResourceManager.GetString("UIDocuments_NewCommand", resourceCulture);
            }
        }
        
        public static string UIDocuments_OpenCommand {
            get {
                return ResourceManager.GetString("UIDocuments_OpenCommand", resourceCulture);
            }
        }
        
        public static string UIDocuments_OverwriteFile {
            get {
                return ResourceManager.GetString("UIDocuments_OverwriteFile", resourceCulture);
            }
        }
        
        public static string UIDocuments_SaveAllCommand {
            get {
                return ResourceManager.GetString("UIDocuments_SaveAllCommand", resourceCulture);
            }
        }
        
        public static string UIDocuments_SaveAsCommand {
            get {
                return ResourceManager.GetString("UIDocuments_SaveAsCommand", resourceCulture);
            }
        }
        
        public static string UIDocuments_SaveCommand {
            get {
                return ResourceManager.GetString("UIDocuments_SaveCommand", resourceCulture);
            }
        }
        
        public static string UIDocuments_ShouldMakeUnlockedWritableFormat {
            get {
                return ResourceManager.GetString("UIDocuments_ShouldMakeUnlockedWritableFormat", resourceCulture);
            }
        }
        
        public static string UIDocuments_ShouldOpenLockedAsReadOnlyFormat {
            get {
                return ResourceManager.GetString("UIDocuments_ShouldOpenLockedAsReadOnlyFormat", resourceCulture);
            }
        }
        
        public static string UIDocuments_ShouldReopenFormat {
            get {
                return ResourceManager.GetString("UIDocuments_ShouldReopenFormat", resourceCulture);
            }
        }
        
        public static string UIDocuments_ShouldSaveChangesBeforeCloseFormat {
            get {
                return ResourceManager.GetString("UIDocuments_ShouldSaveChangesBeforeCloseFormat", resourceCulture);
            }
        }
        
        public static string UIDocumentsMenuItem_Header {
            get {
                return ResourceManager.GetString("UIDocumentsMenuItem_Header", resourceCulture);
            }
        }
        
        public static string UIDocumentsRecentMenuItem_Clear {
            get {
                return ResourceManager.GetString("UIDocumentsRecentMenuItem_Clear", resourceCulture);
            }
        }
        
        public static string UIDocumentsRecentMenuItem_Header {
            get {
                return ResourceManager.GetString("UIDocumentsRecentMenuItem_Header", resourceCulture);
            }
        }
        
        public static string UnhandledException {
            get {
                return ResourceManager.GetString("UnhandledException", resourceCulture);
            }
        }
        
        public static string Unit {
            get {
                return ResourceManager.GetString("Unit", resourceCulture);
            }
        }
        
        public static string UploadMessages {
            get {
                return ResourceManager.GetString("UploadMessages", resourceCulture);
            }
        }
        
        public static string Uri {
            get {
                return ResourceManager.GetString("Uri", resourceCulture);
            }
        }
        
        public static string User {
            get {
                return ResourceManager.GetString("User", resourceCulture);
            }
        }
        
        public static string UserName {
            get {
                return ResourceManager.GetString("UserName", resourceCulture);
            }
        }
        
        public static string UserPasswordReset {
            get {
                return ResourceManager.GetString("UserPasswordReset", resourceCulture);
            }
        }
        
        public static string UserPasswordResetFailed {
            get {
                return ResourceManager.GetString("UserPasswordResetFailed", resourceCulture);
            }
        }
        
        public static string UserRegistrationAgreementText {
            get {
                return ResourceManager.GetString("UserRegistrationAgreementText", resourceCulture);
            }
        }
        
        public static string UserRegistrationFailed {
            get {
                return ResourceManager.GetString("UserRegistrationFailed", resourceCulture);
            }
        }
        
        public static string UserRegistrationNewsletterAgreementDescription {
            get {
                return ResourceManager.GetString("UserRegistrationNewsletterAgreementDescription", resourceCulture);
            }
        }
        
        public static string UserRegistrationNewsletterAgreementText {
            get {
                return ResourceManager.GetString("UserRegistrationNewsletterAgreementText", resourceCulture);
            }
        }
        
        public static string UserRegistrationRequestIsNoLongerValid {
            get {
                return ResourceManager.GetString("UserRegistrationRequestIsNoLongerValid", resourceCulture);
            }
        }
        
        public static string Validation_ValueCanNotBeEmptyFormat {
            get {
                return ResourceManager.GetString("Validation_ValueCanNotBeEmptyFormat", resourceCulture);
            }
        }
        
        public static string Validation_ValueContainmentFormat {
            get {
                return ResourceManager.GetString("Validation_ValueContainmentFormat", resourceCulture);
            }
        }
        
        public static string Validation_ValueContainmentFormat2 {
            get {
                return ResourceManager.GetString("Validation_ValueContainmentFormat2", resourceCulture);
            }
        }
        
        public static string Validation_ValueEqualFormat {
            get {
                return ResourceManager.GetString("Validation_ValueEqualFormat", resourceCulture);
            }
        }
        
        public static string Validation_ValueGreaterThenFormat {
            get {
                return ResourceManager.GetString("Validation_ValueGreaterThenFormat", resourceCulture);
            }
        }
        
        public static string Validation_ValueGreaterThenOrEqualFormat {
            get {
                return ResourceManager.GetString("Validation_ValueGreaterThenOrEqualFormat", resourceCulture);
            }
        }
        
        public static string Validation_ValueLessThenFormat {
            get {
                return ResourceManager.GetString("Validation_ValueLessThenFormat", resourceCulture);
            }
        }
        
        public static string Validation_ValueLessThenOrEqualFormat {
            get {
                return ResourceManager.GetString("Validation_ValueLessThenOrEqualFormat", resourceCulture);
            }
        }
        
        public static string Validation_ValueNotEqualFormat {
            get {
                return ResourceManager.GetString("Validation_ValueNotEqualFormat", resourceCulture);
            }
        }
        
        public static string ValidationError_EmailIsAlreadyUsed {
            get {
                return ResourceManager.GetString("ValidationError_EmailIsAlreadyUsed", resourceCulture);
            }
        }
        
        public static string ValidationError_InvalidValue {
            get {
                return ResourceManager.GetString("ValidationError_InvalidValue", resourceCulture);
            }
        }
        
        public static string ValidationError_NullValue {
            get {
                return ResourceManager.GetString("ValidationError_NullValue", resourceCulture);
            }
        }
        
        public static string ValidationError_PasswordTooShort {
            get {
                return ResourceManager.GetString("ValidationError_PasswordTooShort", resourceCulture);
            }
        }
        
        public static string ValidationError_StringTooLongFormat {
            get {
                return ResourceManager.GetString("ValidationError_StringTooLongFormat", resourceCulture);
            }
        }
        
        public static string ValidationError_StringTooShortFormat {
            get {
                return ResourceManager.GetString("ValidationError_StringTooShortFormat", resourceCulture);
            }
        }
        
        public static string ValidationError_UserNameIsAlreadyUsed {
            get {
                return ResourceManager.GetString("ValidationError_UserNameIsAlreadyUsed", resourceCulture);
            }
        }
        
        public static string ValidationError_UserNotExists {
            get {
                return ResourceManager.GetString("ValidationError_UserNotExists", resourceCulture);
            }
        }
        
        public static string ValidationError_WrongValueFormatFormat {
            get {
                return ResourceManager.GetString("ValidationError_WrongValueFormatFormat", resourceCulture);
            }
        }
        
        public static string ValidValueInterval {
            get {
                return ResourceManager.GetString("ValidValueInterval", resourceCulture);
            }
        }
        
        public static string Value {
            get {
                return ResourceManager.GetString("Value", resourceCulture);
            }
        }
        
        public static string Variant {
            get {
                return ResourceManager.GetString("Variant", resourceCulture);
            }
        }
        
        public static string Version {
            get {
                return ResourceManager.GetString("Version", resourceCulture);
            }
        }
        
        public static string View {
            get {
                return ResourceManager.GetString("View", resourceCulture);
            }
        }
        
        public static string Volt_Name {
            get {
                return ResourceManager.GetString("Volt_Name", resourceCulture);
            }
        }
        
        public static string Volt_Shortcut {
            get {
                return ResourceManager.GetString("Volt_Shortcut", resourceCulture);
            }
        }
        
        public static string Voltage_Name {
            get {
                return ResourceManager.GetString("Voltage_Name", resourceCulture);
            }
        }
        
        public static string Voltage_Shortcut {
            get {
                return ResourceManager.GetString("Voltage_Shortcut", resourceCulture);
            }
        }
        
        public static string Volume_Name {
            get {
                return ResourceManager.GetString("Volume_Name", resourceCulture);
            }
        }
        
        public static string Volume_Shortcut {
            get {
                return ResourceManager.GetString("Volume_Shortcut", resourceCulture);
            }
        }
        
        public static string VolumeFlow_Name {
            get {
                return ResourceManager.GetString("VolumeFlow_Name", resourceCulture);
            }
        }
        
        public static string VolumeFlow_Shortcut {
            get {
                return ResourceManager.GetString("VolumeFlow_Shortcut", resourceCulture);
            }
        }
        
        public static string Water_Name {
            get {
                return ResourceManager.GetString("Water_Name", resourceCulture);
            }
        }
        
        public static string WaterTemperatureDrop {
            get {
                return ResourceManager.GetString("WaterTemperatureDrop", resourceCulture);
            }
        }
        
        public static string Watt_Name {
            get {
                return ResourceManager.GetString("Watt_Name", resourceCulture);
            }
        }
        
        public static string Watt_Shortcut {
            get {
                return ResourceManager.GetString("Watt_Shortcut", resourceCulture);
            }
        }
        
        public static string WattPerKelvin_Name {
            get {
                return ResourceManager.GetString("WattPerKelvin_Name", resourceCulture);
            }
        }
        
        public static string WattPerKelvin_Shortcut {
            get {
                return ResourceManager.GetString("WattPerKelvin_Shortcut", resourceCulture);
            }
        }
        
        public static string Weber_Name {
            get {
                return ResourceManager.GetString("Weber_Name", resourceCulture);
            }
        }
        
        public static string Weber_Shortcut {
            get {
                return ResourceManager.GetString("Weber_Shortcut", resourceCulture);
            }
        }
        
        public static string Week_Name {
            get {
                return ResourceManager.GetString("Week_Name", resourceCulture);
            }
        }
        
        public static string Week_Shortcut {
            get {
                return ResourceManager.GetString("Week_Shortcut", resourceCulture);
            }
        }
        
        public static string Width {
            get {
                return ResourceManager.GetString("Width", resourceCulture);
            }
        }
        
        public static string Yard_Name {
            get {
                return ResourceManager.GetString("Yard_Name", resourceCulture);
            }
        }
        
        public static string Yard_Shortcut {
            get {
                return ResourceManager.GetString("Yard_Shortcut", resourceCulture);
            }
        }
        
        public static string Year_Name {
            get {
                return ResourceManager.GetString("Year_Name", resourceCulture);
            }
        }
        
        public static string Year_Shortcut {
            get {
                return ResourceManager.GetString("Year_Shortcut", resourceCulture);
            }
        }
        
        public static string Yes {
            get {
                return ResourceManager.GetString("Yes", resourceCulture);
            }
        }

        public static string Yocto_Name {
            get {
                return ResourceManager.GetString("Yocto_Name", resourceCulture);
            }
        }
        
        public static string Yocto_Shortcut {
            get {
                return ResourceManager.GetString("Yocto_Shortcut", resourceCulture);
            }
        }
        
        public static string Yotta_Name {
            get {
                return ResourceManager.GetString("Yotta_Name", resourceCulture);
            }
        }
        
        public static string Yotta_Shortcut {
            get {
                return ResourceManager.GetString("Yotta_Shortcut", resourceCulture);
            }
        }
        
        public static string Zepto_Name {
            get {
                return ResourceManager.GetString("Zepto_Name", resourceCulture);
            }
        }
        
        public static string Zepto_Shortcut {
            get {
                return ResourceManager.GetString("Zepto_Shortcut", resourceCulture);
            }
        }
        
        public static string Zetta_Name {
            get {
                return ResourceManager.GetString("Zetta_Name", resourceCulture);
            }
        }
        
        public static string Zetta_Shortcut {
            get {
                return ResourceManager.GetString("Zetta_Shortcut", resourceCulture);
            }
        }
    }

}
