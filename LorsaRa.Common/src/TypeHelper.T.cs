using System;
using System.Reflection;

namespace LorsaRa.Common
{
    public static class TypeHelper<T>
    {
        /// <summary>
        /// Lowest or highest value of T: its MinValue/MaxValue fields, or with infinity its
        /// NegativeInfinity/PositiveInfinity fields where T has them.
        /// </summary>
        public static T GetBound(bool lower, bool infinity = false)
        {
            Type type = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
            FieldInfo field = null;
            if (infinity)
                field = type.GetField(lower ? "NegativeInfinity" : "PositiveInfinity", BindingFlags.Public | BindingFlags.Static);
            if (field == null)
                field = type.GetField(lower ? "MinValue" : "MaxValue", BindingFlags.Public | BindingFlags.Static);
            if (field == null)
                throw new NotSupportedException(string.Format("{0} has no bounds.", type));
            return (T)field.GetValue(null);
        }
    }
}
