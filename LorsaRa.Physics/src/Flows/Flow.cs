/*
 * Defines a property bag type with no members of its own, plus a nested activator that builds one
 * during deserialization, seeding it from the "Material" value when that value is itself a
 * DynamicProperties.
 */
using System;
using System.Collections.Generic;
using LorsaRa.Common.Collections;
using LorsaRa.Common.IO;
using LorsaRa.Common.XML;
using LorsaRa.Math;

namespace LorsaRa.Physics.Flows
{
    public class Flow : DynamicProperties
    {
        #region Static Constructors
        #endregion

        #region Static Fields
        #endregion

        #region Construction
        public Flow()
        {
        }
        #endregion

        #region Methods
        #endregion

        #region Overrides
        #endregion

        #region Subclasses - Activator

        public class Activator : DynamicProperties.Activator
        {
            public override object CreateObject(IDeserializationData data)
            {
                var f = new Flow();
                var mat = data.GetPropertyValue("Material") as DynamicProperties;
                // A missing or non-DynamicProperties Material value leaves the new Flow empty
                // rather than failing.
                if (mat != null) mat.CopyTo(f, false, null);
                return f;
            }
        }

        #endregion
    }
}
