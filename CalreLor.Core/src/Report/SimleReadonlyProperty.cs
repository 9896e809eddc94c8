/*
 * Base class for computed report columns. The value type is ValueType and the owner type is
 * OwnerType. Every instance is read-only, its default is default(ValueType) (0.0 for double, null
 * for string), and any attempt to set a value throws InvalidOperationException. Subclasses supply
 * only GetValue.
 */
using LorsaRa.Common.PropertyDefinitions;
using System;

namespace CalreLor.Core.Report
{
    public abstract class SimleReadonlyProperty<ValueType, OwnerType> : Property
    {
        public SimleReadonlyProperty(string name)
            : base(name, typeof(OwnerType))
        {
        }

        protected override object GetDefaultValue(object owner)
        {
            return default(ValueType);
        }

        protected override bool GetIsReadOnly(object owner)
        {
            return true;
        }

        protected override Type GetValueType(object owner)
        {
            return typeof(ValueType);
        }

        protected override void SetValue(object owner, object value)
        {
            throw new InvalidOperationException();
        }
    }
}
