/*
 * Builds one flat record of text fields for a conformity certificate report from a project and one
 * of its switchgear items. The static constructor runs once, before the first use of the type. It
 * creates a property descriptor for each text property, gives each a display name, and collects
 * them into ReportProperties. The instance constructor reads values mainly from the switchgear's
 * main cabinet and turns them into strings. Catalog numbers and IP codes are the exception: they
 * are gathered from every cabinet and joined into one text.
 */
using LorsaRa.Common;
using LorsaRa.Common.Collections;
using LorsaRa.Common.PropertyDefinitions;
using LorsaRa.Products;
using LorsaRa.UI.WPF.PropertyDefinitions;
using CalreLor.Core.Project;
using System;
using System.Collections.Generic;
using System.Linq;

namespace CalreLor.Core.Report
{
    public class ConformityCertificateData
    {
        /// <summary>
        /// Two labels are copied from existing metadata: the project name label comes from the
        /// project's Name property and the catalog number label from the catalog number property,
        /// so they match those columns elsewhere. The other six labels are resource strings looked
        /// up by key.
        /// </summary>
        static ConformityCertificateData()
        {
            var prop = LorsaRa.Common.PropertyDefinitions.Helper.PropertyOf<ConformityCertificateData>(nameof(ProjectName));
            ProjectNameProperty = prop;
            LorsaRa.Common.Metadata.Name[prop.Metadata] = LorsaRa.Common.Metadata.Name[LorsaRa.Data.Project.Project.NameProperty.Metadata];
            prop = LorsaRa.Common.PropertyDefinitions.Helper.PropertyOf<ConformityCertificateData>(nameof(CabinetCatalogNumber));
            CabinetCatalogNumberProperty = prop;
            LorsaRa.Common.Metadata.Name[prop.Metadata] = LorsaRa.Common.Metadata.Name[Helper.CatalogNumberProperty.Metadata];
            prop = LorsaRa.Common.PropertyDefinitions.Helper.PropertyOf<ConformityCertificateData>(nameof(SwitchgearId));
            SwitchgearIdProperty = prop;
            LorsaRa.Common.Metadata.Name[prop.Metadata] = ResourceValue<string>.GetValue("SchemeNumber");
            prop = LorsaRa.Common.PropertyDefinitions.Helper.PropertyOf<ConformityCertificateData>(nameof(Description));
            DescriptionProperty = prop;
            LorsaRa.Common.Metadata.Name[prop.Metadata] = ResourceValue<string>.GetValue("Description");
            prop = LorsaRa.Common.PropertyDefinitions.Helper.PropertyOf<ConformityCertificateData>(nameof(IPCode));
            IPCodeProperty = prop;
            LorsaRa.Common.Metadata.Name[prop.Metadata] = ResourceValue<string>.GetValue("IPCode");
            prop = LorsaRa.Common.PropertyDefinitions.Helper.PropertyOf<ConformityCertificateData>(nameof(EmvNorms));
            EmvNormsProperty = prop;
            LorsaRa.Common.Metadata.Name[prop.Metadata] = ResourceValue<string>.GetValue("EMVNorm");
            prop = LorsaRa.Common.PropertyDefinitions.Helper.PropertyOf<ConformityCertificateData>(nameof(Norms));
            NormsProperty = prop;
            LorsaRa.Common.Metadata.Name[prop.Metadata] = ResourceValue<string>.GetValue("Norms");
            prop = LorsaRa.Common.PropertyDefinitions.Helper.PropertyOf<ConformityCertificateData>(nameof(WeekAndYear));
            WeekAndYearProperty = prop;
            LorsaRa.Common.Metadata.Name[prop.Metadata] = ResourceValue<string>.GetValue("Production");

            // The array holds the eight descriptors in the order listed here, so anything that
            // iterates ReportProperties sees them in this order.
            ReportProperties = new IProperty[]{ ProjectNameProperty, CabinetCatalogNumberProperty, SwitchgearIdProperty, DescriptionProperty,
                IPCodeProperty, EmvNormsProperty, NormsProperty, WeekAndYearProperty};
        }

        /// <summary>
        /// Both arguments are checked before any value is read, because cabinet access and project
        /// reads below dereference them directly.
        /// </summary>
        public ConformityCertificateData(Project.Project project, SwitchgearItem switchgearItem)
        {
            ValidationHelper.ValidateNonNullArgument(project, nameof(project));
            ValidationHelper.ValidateNonNullArgument(switchgearItem, nameof(switchgearItem));
            // Description, EmvNorms, Norms and WeekAndYear come from this single Cabinet.
            // CabinetCatalogNumber and IPCode iterate all Cabinets instead.
            Product cabinet = switchgearItem.Cabinet;
            ProjectName = project.Name.CurrentOrDefault();
            var projectDescription = project.Description.CurrentOrDefault();
            var protClass = cabinet.Value<string>(Helper.ProtectionClassProperty);
            // Voltage, main fuse current and frequency go through the UI property helper rather
            // than Value<T>, unlike the protection class above.
            var voltage = LorsaRa.UI.WPF.PropertyDefinitions.Helper.GetPropertyValue(LorsaRa.Products.Helper.RatedVoltageProperty.Property, cabinet, null, true);
            var maxAmp = LorsaRa.UI.WPF.PropertyDefinitions.Helper.GetPropertyValue(Helper.MainFuseCurrentProperty.Property, cabinet, null, true);
            var freq = LorsaRa.UI.WPF.PropertyDefinitions.Helper.GetPropertyValue(LorsaRa.Products.Helper.VoltageFrequencyProperty.Property, cabinet, null, true);
            // The five parts go through NonNull and are joined by ToText with a single space. For
            // example, a project description "Hall 3", no protection class, a voltage "400 V", no
            // fuse current and a frequency "50 Hz" give "Hall 3 400 V 50 Hz".
            Description = new object[] { projectDescription, protClass, voltage, maxAmp, freq }.NonNull().ToText(null, " ");
            // Each cabinet contributes its catalog number or, through GetCatalogNumberOrName, its
            // name. The results are joined with ToText's default separator.
            CabinetCatalogNumber = switchgearItem.Cabinets.Select(p => Helper.GetCatalogNumberOrName(p)).NonNull().ToText();
            SwitchgearId = switchgearItem.Id;
            IPCode = switchgearItem.Cabinets.Select(p => p.Value<string>(LorsaRa.Products.Helper.IPCodeProperty)).NonNull().ToText();
            EmvNorms = switchgearItem.Cabinet.Value<string>(Helper.EMVNormProperty);
            // When the cabinet has no norm list, Norms stays null. Every other field is assigned
            // on every path.
            var normList = switchgearItem.Cabinet.Value<IList<string>>(Helper.NormListProperty);
            if (normList != null)
            {
                Norms = normList.ToText();
            }
            WeekAndYear = Helper.FormatProductionDate(switchgearItem.Cabinet.Value<DateTime>(Helper.ProductionDateProperty));
        }

        public string ProjectName { get; set; }

        public string CabinetCatalogNumber { get; set; }

        public string SwitchgearId { get; set; }

        public string Description { get; set; }

        public string IPCode { get; set; }

        public string EmvNorms { get; set; }

        public string Norms { get; set; }

        public string WeekAndYear { get; set; }

        /// <summary>
        /// These descriptors are public writable fields. ReportProperties keeps the references
        /// taken in the static constructor, so reassigning a field later does not change what
        /// ReportProperties holds.
        /// </summary>
        public static LorsaRa.Common.PropertyDefinitions.IProperty ProjectNameProperty;

        public static LorsaRa.Common.PropertyDefinitions.IProperty CabinetCatalogNumberProperty;

        public static LorsaRa.Common.PropertyDefinitions.IProperty SwitchgearIdProperty;

        public static LorsaRa.Common.PropertyDefinitions.IProperty DescriptionProperty;

        public static LorsaRa.Common.PropertyDefinitions.IProperty IPCodeProperty;

        public static LorsaRa.Common.PropertyDefinitions.IProperty EmvNormsProperty;

        public static LorsaRa.Common.PropertyDefinitions.IProperty NormsProperty;

        public static LorsaRa.Common.PropertyDefinitions.IProperty WeekAndYearProperty;

        /// <summary>
        /// The setter is private and is called only from the static constructor.
        /// </summary>
        public static LorsaRa.Common.PropertyDefinitions.IProperty[] ReportProperties { get; private set; }
    }
}
