using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Xml.Serialization;
using LorsaRa.Common.Collections;
using LorsaRa.Common.Contexts;
using LorsaRa.Common.PropertyDefinitions;

namespace LorsaRa.Common.Conditions
{
    /// <summary>
    /// Answer that is a collection from a collection of conditions and corresponding answers in relation to a specified
    /// data to check each condition for.
    /// </summary>
    /// <typeparam name="T">Type of the data to check each condition for.</typeparam>
    /// <remarks>
    /// 	<para>
    /// The resulting answer therefore incorporates both, the answers of several conditions, and the data against which
    /// the conditions are checked. This may be useful when answers are used in other combinations, e.g. to define
    /// collections of answers of rules resulting if they are matching the corresponding rules.
    /// </para>
    /// </remarks>
    public class AnswerGroup<T>
      : Answer,
        IAnswerGroup<T>,
        ICustomTypeDescriptor
    {
        // construction /////////////////////////////////////////////////

        /// <summary>
        /// Initializes an instance of <see cref="AnswerGroup{T}"/>.
        /// </summary>
        /// <param name="operation">Operation (to form the resulting combination of conditions' answers).</param>
        /// <param name="children">Conditions with answers.</param>
        public AnswerGroup(LogicalMultaryOperators                operation,
                           params IConditionAnswer<T>[] children)
          : this(operation,
                 (IEnumerable<IConditionAnswer<T>>)children)
        { }

        /// <summary>
        /// Initializes an instance of <see cref="AnswerGroup{T}"/>.
        /// </summary>
        /// <param name="operation">Operation (to form the resulting combination of conditions' answers).</param>
        /// <param name="children">Conditions with answers.</param>
        public AnswerGroup(LogicalMultaryOperators operation,
                           IEnumerable<IConditionAnswer<T>> children)
          : base(Answer(operation,
                        children))
        {
            // Both values are kept as given; the base answer was already computed from them, so a
            // later change to the children sequence is not reflected in the weight.
            _operation = operation;
            _children  = children;
        }

        // properties ///////////////////////////////////////////////////

        private LogicalMultaryOperators           _operation;
        /// <summary>
        /// Stored without copying; if the caller passes a lazy query, every access to Children or
        /// HasChildren enumerates it again.
        /// </summary>
        private IEnumerable<IConditionAnswer<T>> _children;

        /// <summary>
        /// The operation defines how conditions and answers are combined to calculate the resulting answer.
        /// </summary>
        public LogicalMultaryOperators Operation
        {
            get { return _operation; }
        }

        // IAnswerGroup<T> //////////////////////////////////////////////

        /// <summary>
        /// Gets a value indicating whether this instance has children.
        /// </summary>
        public bool HasChildren
        {
            // Null and empty are treated alike, so a group built from no children reports false
            // here.
            get { return !LorsaRa.Common.Collections.Helper.IsNullOrEmpty(_children); }
        }

        /// <summary>
        /// Conditions with answers.
        /// </summary>
        public IEnumerable<IConditionAnswer<T>> Children
        {
            get { return _children; }
        }

        // object ///////////////////////////////////////////////////////

        /// <summary>
        /// Returns a human-readable string representation of this instance.
        /// </summary>
        /// <returns>A string representation of this instance.</returns>
        public override string ToString()
        {
            // Evaluated once so the count and the child text agree with the same check, and Count
            // is never called on a null sequence.
            bool hasChildren = HasChildren;
            // Format is the base text, then the child count and operation in parentheses, then one
            // child per line; with no children the count shows 0 and the trailing text is empty.
            return String.Format("{0} ({1} {2}):\n{3}",
                                 base.ToString(),
                                 (hasChildren)  ?  Children.Count()  :  0,
                                 Operation,
                                 (hasChildren)  ?  LorsaRa.Common.Collections.Helper.ToText(Children,
                                                                                            null,
                                                                                            "\n")  :  null);
        }

        // ICustomTypeDescriptor ////////////////////////////////////////

        AttributeCollection ICustomTypeDescriptor.GetAttributes()
        {
            // Type-level descriptors come from the runtime type, so derived classes keep their own
            // attributes, converters and editors.
            return TypeDescriptor.GetAttributes(GetType());
        }

        string ICustomTypeDescriptor.GetClassName()
        {
            return TypeDescriptor.GetClassName(GetType());
        }

        string ICustomTypeDescriptor.GetComponentName()
        {
            // The group has no component name, which TypeDescriptor treats as unnamed.
            return null;
        }

        TypeConverter ICustomTypeDescriptor.GetConverter()
        {
            return TypeDescriptor.GetConverter(GetType());
        }

        EventDescriptor ICustomTypeDescriptor.GetDefaultEvent()
        {
            return TypeDescriptor.GetDefaultEvent(GetType());
        }

        PropertyDescriptor ICustomTypeDescriptor.GetDefaultProperty()
        {
            return TypeDescriptor.GetDefaultProperty(GetType());
        }

        object ICustomTypeDescriptor.GetEditor(Type editorBaseType)
        {
            return TypeDescriptor.GetEditor(GetType(),
                                            editorBaseType);
        }

        EventDescriptorCollection ICustomTypeDescriptor.GetEvents(Attribute[] attributes)
        {
            return TypeDescriptor.GetEvents(GetType(),
                                            attributes);
        }

        EventDescriptorCollection ICustomTypeDescriptor.GetEvents()
        {
            // The parameterless overload forwards with null attributes so both overloads share one
            // path.
            return ((ICustomTypeDescriptor)this).GetEvents(null);
        }

        PropertyDescriptorCollection ICustomTypeDescriptor.GetProperties(Attribute[] attributes)
        {
            // Properties are resolved by name through ChildDescriptor.Find, so each child is
            // exposed as a read-only property of the group.
            return new PropertyDescriptors<AnswerGroup<T>>(this,
                                                           ChildDescriptor.Find,
                                                           attributes,
                                                           true);
        }

        PropertyDescriptorCollection ICustomTypeDescriptor.GetProperties()
        {
            // Forwards with null attributes so both overloads produce the same collection.
            return ((ICustomTypeDescriptor)this).GetProperties(null);
        }

        object ICustomTypeDescriptor.GetPropertyOwner(PropertyDescriptor pd)
        {
            // Every descriptor, including child ones, is owned by the group itself.
            return this;
        }

        /// <summary>
        /// Class that represents the descriptor of a child of an <see cref="AnswerGroup&lt;T&gt;"/>-instance.
        /// </summary>
        /// <remarks>
        /// Since conditions and hence often their answers do not have any properties that can be dynamically adapted, a
        /// child is represented by a read-only property.
        /// </remarks>
        public class ChildDescriptor
          : PropertyDescriptor
        {
            // construction /////////////////////////////////////////////

            /// <summary>
            /// Initializes an instance of <see cref="ChildDescriptor"/>.
            /// </summary>
            /// <param name="name">Property name.</param>
            /// <param name="child">Child to represent.</param>
            public ChildDescriptor(String name,
                                   IConditionAnswer<T> child)
              : base(name,
                     null)
            {
                // The child is held directly; GetValue returns it regardless of the component
                // passed in.
                _child = child;
            }

            // properties ///////////////////////////////////////////////

            private IConditionAnswer<T> _child;

            /// <summary>
            /// The child that is represented by this descriptor.
            /// </summary>
            public IConditionAnswer<T> Child
            {
                get { return _child; }
            }

            public override Type ComponentType
            {
                get { return typeof(AnswerGroup<T>); }
            }

            public override Boolean IsReadOnly
            {
                get { return true; }
            }

            public override Type PropertyType
            {
                get { return typeof(IConditionAnswer<T>); }
            }

            // methods //////////////////////////////////////////////////

            /// <summary>
            /// Gets the name under which a condition child will be represented on the holder's level.
            /// </summary>
            /// <param name="condition">Child for which to get the property name.</param>
            /// <returns>The property name.</returns>
            public static String GetPropertyName(ICondition<T> condition)
            {
                // Every child property name starts with this prefix so it cannot collide with the
                // group's own properties.
                String result = "Child_";
                // Wrapped conditions are unwrapped first, so the name comes from the innermost
                // condition that carries an identifier or property.
                IEnumerable<ICondition<T>> unwrappedConditions = Helper.UnwrapAll(condition,
                                                                                  true);
                IHaveContext<String> conditionWithId = unwrappedConditions.OfType<IHaveContext<String>>()
                                                                           .FirstOrDefault();
                IUseProperty conditionWithProperty = unwrappedConditions.OfType<IUseProperty>()
                                                                        .FirstOrDefault();
                // An identifier takes precedence over a property name, and the type name is the
                // last resort; two children of the same kind without an identifier therefore get
                // the same name.
                if (conditionWithId != null)
                    result += conditionWithId.Context.Id;
                else if (conditionWithProperty != null)
                    result += conditionWithProperty.Property.Name;
                else
                    result += GetPropertyName(condition.GetType());
                // Example: a condition with context identifier "Age" yields "Child_Age".
                return result;
            }

            /// <summary>
            /// Finds a child for a property name in the context of an issue.
            /// </summary>
            /// <param name="owner">Issue in whose context to find a property descriptor.</param>
            /// <param name="name">Property name.</param>
            /// <param name="ignoreCase">Specify true to ignore case, otherwise false.</param>
            /// <returns>The property descriptor corresponding to the property name, or null if not found.</returns>
            public static ChildDescriptor Find(AnswerGroup<T> owner,
                                               String name,
                                               Boolean ignoreCase)
            {
                // A group without children exposes no child properties, so any name lookup fails.
                if (!owner.HasChildren)
                    return null;
                String conditionTypeName = name;
                // Matching is by suffix, so a short name can match a longer child name; the first
                // matching child wins when several share the suffix.
                IConditionAnswer<T> ca = owner.Children.Where(c => GetPropertyName(c.Condition).EndsWith(conditionTypeName,
                                                                                                         ignoreCase,
                                                                                                         null))
                                                       .FirstOrDefault();
                // No matching child means the property does not exist on this group.
                if (ca == null)
                    return null;
                // The descriptor keeps the requested name rather than the full generated one.
                return new ChildDescriptor(name,
                                           ca);
            }

            public override object GetValue(object component)
            {
                return Child;
            }

            public override bool CanResetValue(object component)
            {
                return false;
            }

            public override void ResetValue(object component)
            {
                // Children are read-only, so resetting is not supported; CanResetValue returns
                // false to keep callers from reaching this.
                throw new NotImplementedException();
            }

            public override void SetValue(object component,
                                          object value)
            {
                // Children are read-only, as IsReadOnly reports, so assignment is not supported.
                throw new NotImplementedException();
            }

            public override bool ShouldSerializeValue(object component)
            {
                // Child values are never written out during serialization.
                return false;
            }

            private static String GetPropertyName(Type conditionType)
            {
                // Dots in the namespace and the generic-arity backtick become underscores, so
                // "A.B" with type "C`1" gives "A_B_C_1".
                return conditionType.Namespace.Replace('.',
                                                       '_') + '_' +
                       conditionType.Name.Replace('`',
                                                  '_');
            }
        }

        // Static ///////////////////////////////////////////////////////

        private static double Answer(LogicalMultaryOperators operation,
                                     IEnumerable<IConditionAnswer<T>> children)
        {
            // With no children the group counts as fully matching, whatever the operation.
            if (LorsaRa.Common.Collections.Helper.IsNullOrEmpty(children))
                return 1.0;
            // Only the answers' weights take part; the conditions themselves are not consulted
            // here.
            IEnumerable<double> weights = children.Select(c => c.Answer.Weight);
            // And takes the weakest child and any other operation takes the strongest; e.g.
            // weights 0.2 and 0.9 give 0.2 for And and 0.9 otherwise.
            return (operation == LogicalMultaryOperators.And)  ?  weights.Min()  :  weights.Max();
        }
    }
}
