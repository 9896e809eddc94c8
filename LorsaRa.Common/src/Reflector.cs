using System;
using System.Linq.Expressions;

namespace LorsaRa.Common
{
    /// <summary>
    /// Names of members taken from expressions, so renaming a member renames its uses.
    /// </summary>
    public static class Reflector
    {
        /// <summary>
        /// Name of the property the expression reads, e.g. x => x.Name gives "Name".
        /// </summary>
        public static string Property<T, TProperty>(Expression<Func<T, TProperty>> property)
        {
            var body = property.Body is UnaryExpression unary ? unary.Operand : property.Body;
            return ((MemberExpression)body).Member.Name;
        }
    }
}
