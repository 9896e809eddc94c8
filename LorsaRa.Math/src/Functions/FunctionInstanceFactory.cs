using System;

namespace LorsaRa.Math.Functions
{
    /// <summary>
    /// Factory creating instance of function type <typeparamref name="T"/>.
    /// </summary>
    /// <remarks>Derived type of <typeparamref name="T"/> from current assembly and class path must be named T.FullName + "T1,T2,...."</remarks>
    public static class FunctionInstanceFactory<T> where T : class
    {
        /// <summary>
        /// Create instance.
        /// </summary>
        public static T Create()
        {
            Type type = typeof(T);
            if (!type.IsGenericType)
            {
                // A non-generic T cannot produce a name for a concrete implementation.
                throw new NotSupportedException("T must be generic type.");
            }
            string typeHierarchyName = type.FullName;
            // Strips the generic arity suffix; Addition`1[Double] becomes Addition, then Double is
            // appended, giving Addition + Double.
            typeHierarchyName = typeHierarchyName.Substring(0, typeHierarchyName.IndexOf('`'));
            foreach (var t in type.GetGenericArguments())
            {
                typeHierarchyName += t.Name;
            }
            // A null assembly name makes Activator search the calling assembly; Unwrap returns the
            // created object, and as T yields null if it is not a T.
            return System.Activator.CreateInstance(null, typeHierarchyName).Unwrap() as T;
        }
    }
}
