using LorsaRa.Common.Collections;
using LorsaRa.Common.PropertyDefinitions;
using LorsaRa.Data.Project;
using static LorsaRa.Products.Helper;
using SM = LorsaRa.Common.PropertyDefinitions;
using SP = LorsaRa.Data.Project.Project;
using System.Collections.Generic;
using System.Linq;
using LorsaRa.Data;

namespace CalreLor.Core.Project
{
    public class PropertiesProvider : AvailablePropertiesProvider
    {
        #region constructors

        static PropertiesProvider()
        {
            CalreLorInstance = new PropertiesProvider();
        }

        #endregion

        #region interface

        public static readonly PropertiesProvider CalreLorInstance;

        #endregion

        #region protected methods

        /// <summary>
        /// For a project, its own properties are listed except supplier, customer and date, and the
        /// customer is shown as a group of its sub-properties. Other items get the base list plus a
        /// memo property, added only once.
        /// </summary>
        protected override void DoPropertiesOf(object item, List<IProperty> properties)
        {
            if(item is Project)
            {
                var project = item as Project;

                // Usually, we want to use the following properties directly as
                // DescriptionProperty etc. have done that for us.
                // But for example, its Value is not instantly updated and this may lead to wrong display.
                // Therefore we add them all except the supplier, customer and date properties

                properties.Add(project.AvailableProperties.Except(SP.SupplierProperty, SP.CustomerProperty, SP.DateProperty));

                // With no customer set, the customer group is left out entirely.
                if(project.Customer != null)
                {
                    properties.Add(SM.Helper.SubPropertiesToGroup(SP.CustomerProperty, project.Customer));
                }
            }
            else
            {
                base.DoPropertiesOf(item, properties);

                properties.AddNotContained(MemoProperty.Property);
            }
        }

        #endregion
    }

}
