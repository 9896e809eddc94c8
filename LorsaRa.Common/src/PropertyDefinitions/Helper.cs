/*
 * Static extension helpers over IProperty. They order and group properties by their Group
 * metadata, combine property sequences with order-keeping merge and intersect, and build
 * PropertyWithDescriptor instances with metadata preset. They also read values, types and
 * read-only state with fallbacks, and walk SubProperty chains. Metadata.Name, Group, IsReadOnly
 * and related keys on each property's MetadataCollection drive naming, sorting and read-only
 * decisions here. The fluent setters return the property they were given, so calls can be chained
 * after PropertyOf. The "Safe" variants catch exceptions and return a caller-supplied default.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using LorsaRa.Common.Collections;
using LorsaRa.Common.Qualities;
using LorsaRa.Common.Text;
using LorsaRa.Common.XML;

namespace LorsaRa.Common.PropertyDefinitions
{
    public static class Helper
    {
        /// <summary>
        /// Properties that have a group sort before those without one. Groups are compared with
        /// Comparer.Default, so non-null group values must implement IComparable. Ties, including
        /// two null groups, fall back to the display name from NameWithMetadata. Example: group "A"
        /// against no group gives -1, so the "A" property comes first.
        /// </summary>
        public static readonly IComparer<IProperty> GroupNameComparer = ComparisonHelper.ToComparer<IProperty>(
            (p1, p2) =>
            {
                var group1 = Metadata.Group.GetValue(p1.Metadata);
                var group2 = Metadata.Group.GetValue(p2.Metadata);
                if (group1 == null && group2 != null)
                    return +1;
                else if (group1 != null && group2 == null)
                    return -1;
                // Both groups are non-null here, or both are null. Comparer.Default treats two
                // nulls as equal, so ungrouped properties are ordered by name alone.
                var result = Comparer.Default.Compare(group1, group2);
                if (result == 0)
                    result = string.Compare(p1.NameWithMetadata(), p2.NameWithMetadata());
                return result;
            });

        /// <exception cref="ArgumentException">
        /// owner is not valid owner of the property.
        /// </exception>
        public static void ValidateOwner(this IProperty property, object owner)
        {
            // IsValidOwner is the only test. Owner overrides it to accept everything, so this
            // never throws for that property.
            if (!property.IsValidOwner(owner))
                throw new ArgumentException(owner + " is not valid owner of property " + property + ".", nameof(owner));
        }

        /// <exception cref="ArgumentNullException">
        /// It is <see langword="null"/>.
        /// </exception>
        public static IEnumerable<IProperty> PropertiesOf(this IPropertyProvider provider, IEnumerable items)
        {
            // Intersects the property sets of all items, so the result holds only the properties
            // every item has. Example: items with {X, Y} and {Y, Z} give {Y}. An empty items
            // sequence returns null, not an empty sequence.
            ValidationHelper.ValidateNonNullArgument(items, nameof(items));
            IEnumerable<IProperty> result = null;
            foreach (var item in items)
            {
                // Each step wraps the previous result in the lazy Intersect below, so nothing is
                // compared until the caller enumerates the result.
                var properties = provider.PropertiesOf(item);
                if (result == null)
                    result = properties;
                else
                    result = result.Intersect(properties);
            }
            return result;
        }

        /// <summary>
        /// Yields all of properties1 in order, then each item of properties2 that Equals none of
        /// them. Example: {A, B} merged with {B, C} gives A, B, C. properties1 is enumerated again
        /// for every item of properties2, so it must be re-enumerable. Duplicates inside
        /// properties2 are kept.
        /// </summary>
        public static IEnumerable<IProperty> Merge(this IEnumerable<IProperty> properties1, IEnumerable<IProperty> properties2)
        {
            foreach (var item in properties1)
                yield return item;
            foreach (var item in properties2)
            {
                var visit = true;
                foreach (var item1 in properties1)
                {
                    if (item1.Equals(item))
                    {
                        visit = false;
                        break;
                    }
                }
                if (visit)
                    yield return item;
            }
        }

        /// <summary>
        /// Keeps the items of properties1, in their order and with their duplicates, that Equals
        /// some item of properties2. The break yields each item1 at most once, even when
        /// properties2 holds several matches. properties2 is re-enumerated for every item of
        /// properties1.
        /// </summary>
        public static IEnumerable<IProperty> Intersect(this IEnumerable<IProperty> properties1, IEnumerable<IProperty> properties2)
        {
            foreach (var item1 in properties1)
            {
                foreach (var item2 in properties2)
                {
                    if (item1.Equals(item2))
                    {
                        yield return item1;
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Builds a property named by this string on owner type T. A null metadata is replaced by a
        /// fresh collection. The descriptor lookup is deferred to DescriptorFromType, so a name T
        /// lacks fails only when the property is first used.
        /// </summary>
        public static PropertyWithDescriptor PropertyOf<T>(this string name, bool allowDescriptorFromType = true, bool allowCustomTypeDescriptor = false, MetadataCollection metadata = null)
        {
            return new PropertyWithDescriptor(name, typeof(T), allowDescriptorFromType, allowCustomTypeDescriptor, metadata ?? new MetadataCollection());
        }

        /// <summary>
        /// Always allows a descriptor from the type and disallows custom type descriptors. It
        /// stores the IValue&lt;string&gt; as the Name metadata and forces IsReadOnly to false
        /// before applying the two value flags.
        /// </summary>
        public static PropertyWithDescriptor PropertyOf<T>(this string name, bool isReadOnlyValue, bool isReadOnlyValueAccess, IValue<string> nameMetadateValue, MetadataCollection metadata = null)
        {
            var result = new PropertyWithDescriptor(name, typeof(T), true, false, metadata ?? new MetadataCollection());
            // Rebinds metadata to the collection the property actually holds, so the writes below
            // land there even when the argument was null and a fresh collection was created.
            metadata = result.Metadata;
            Metadata.Name.SetValue(metadata, nameMetadateValue);
            Metadata.IsReadOnly[metadata] = false;
            Metadata.IsReadOnlyValue[metadata] = isReadOnlyValue;
            Metadata.IsReadOnlyValueAccess[metadata] = isReadOnlyValueAccess;
            return result;
        }

        /// <summary>
        /// Same setup as the overload above, but IsReadOnly is set to true. The value-level
        /// read-only flags are left unset.
        /// </summary>
        public static PropertyWithDescriptor PropertyOfReadOnly<T>(this string name, IValue<string> nameMetadateValue, MetadataCollection metadata = null)
        {
            var result = new PropertyWithDescriptor(name, typeof(T), true, false, metadata ?? new MetadataCollection());
            metadata = result.Metadata;
            Metadata.Name.SetValue(metadata, nameMetadateValue);
            Metadata.IsReadOnly[metadata] = true;
            return result;
        }

        /// <summary>Sets the display name of the property and returns it.</summary>
        public static T Name<T>(this T property, string name) where T : IProperty
        {
            // The generic T keeps the caller's concrete type, so these setters can chain after
            // PropertyOf and still yield a PropertyWithDescriptor.
            Metadata.Name[property.Metadata] = name;
            return property;
        }

        /// <summary>Marks the property as read-only (or not) and returns it.</summary>
        public static T ReadOnly<T>(this T property, bool isReadOnly = true) where T : IProperty
        {
            Metadata.IsReadOnly[property.Metadata] = isReadOnly;
            return property;
        }

        /// <summary>Marks the property's value as read-only (or not) and returns it.</summary>
        public static T Value<T>(this T property, bool isReadOnlyValue) where T : IProperty
        {
            Metadata.IsReadOnlyValue[property.Metadata] = isReadOnlyValue;
            return property;
        }

        /// <summary>
        /// A null metadata is passed through unchanged here, unlike PropertyOf, which substitutes a
        /// new collection.
        /// </summary>
        public static SubProperty SubProperty(this IProperty parent, IProperty child, MetadataCollection metadata = null)
        {
            return new SubProperty(parent, child, metadata);
        }

        public static string NameWithMetadata(this IProperty property, object owner = null, string context = null)
        {
            // Name metadata is evaluated for this owner and context. Only null falls back to
            // property.Name, so an empty metadata name is returned as-is.
            var result = Metadata.Name.GetValue(property.Metadata, owner, context);
            if (result == null)
                result = property.Name;
            return result;
        }

        public static string NameWithMetadata(this IProperty property, Type ownerType, string context = null)
        {
            // Same fallback as above, but the metadata value is resolved for an owner type rather
            // than an owner instance.
            var result = Metadata.Name.GetValueForType(property.Metadata, ownerType, context);
            if (result == null)
                result = property.Name;
            return result;
        }

        /// <summary>
        /// IsReadOnly metadata set to true wins outright. If it is null or false,
        /// IsReadOnlyValueAccess metadata replaces it. Only when that is also null is the property
        /// itself asked. Example: IsReadOnly false with IsReadOnlyValueAccess unset gives null, so
        /// property.IsReadOnly(owner) decides; if that throws, defaultValue is returned.
        /// </summary>
        public static bool IsReadOnlyValueAccessSafe(this IProperty property, object owner, string context, bool includeMetadata = true, bool defaultValue = true)
        {
            bool? result = null;
            if (property != null)
            {
                if (includeMetadata)
                {
                    result = Metadata.IsReadOnly.GetValue(property.Metadata, owner, context);
                    if (result == null || !(bool)result)
                        result = Metadata.IsReadOnlyValueAccess.GetValue(property.Metadata, owner, context);
                }
                if (result == null)
                {
                    try
                    {
                        result = property.IsReadOnly(owner);
                    }
                    catch
                    {
                        result = defaultValue;
                    }
                }
            }
            else
                result = defaultValue;
            // result cannot be null here, because every path above ends in either a metadata value
            // or a bool.
            return (bool)result;
        }

        /// <summary>
        /// A null property, or any exception from ValueType, yields defaultValue. A null returned
        /// by ValueType is passed through.
        /// </summary>
        public static Type ValueTypeSafe(this IProperty property, object owner, Type defaultValue = null)
        {
            var result = defaultValue;
            try
            {
                if (property != null)
                    result = property.ValueType(owner);
            }
            catch
            {
            }
            return result;
        }

        /// <summary>
        /// Same pattern as ValueTypeSafe: a null property or any exception from DefaultValue yields
        /// defaultValue.
        /// </summary>
        public static object DefaultValueSafe(this IProperty property, object owner, object defaultValue = null)
        {
            var result = defaultValue;
            try
            {
                if (property != null)
                    result = property.DefaultValue(owner);
            }
            catch
            {
            }
            return result;
        }

        public static T Value<T>(this IProperty property, object owner, T defaultValue = default(T))
        {
            // Uses the non-throwing indexer, so a failed read gives defaultValue. The cast throws
            // if the stored value is not a T.
            return (T)property[owner, defaultValue];
        }

        public static bool TryGetValue<T>(this IProperty property, object owner, out T value)
        {
            // The owner itself is passed as the "not found" default. Any value that is
            // reference-equal to the owner is therefore indistinguishable from a failed read and
            // reported as false. This includes the Owner property, whose value is always the
            // owner.
            object content = property[owner, owner];
            if (content == owner)
            {
                value = default(T);
                return false;
            }
            else
            {
                value = (T)content;
                return true;
            }
        }

        public static bool TryGetValue(this IProperty property, object owner, out object value)
        {
            // Same owner-as-sentinel test as the generic overload, but value is reset to null on a
            // miss.
            value = property[owner, owner];
            if (value == owner)
            {
                value = null;
                return false;
            }
            else
                return true;
        }

        public static IEnumerable<IGrouping<object, IProperty>> SortAndGroup(this IEnumerable<IProperty> properties)
        {
            // Sorting first matters because GroupBy keeps keys in first-seen order. Grouped
            // properties therefore come out first and the null-key group last, with names ordered
            // inside each group.
            properties = properties.OrderBy(p => p, GroupNameComparer);
            return properties.GroupBy(p => Metadata.Group.GetValue(p.Metadata));
        }

        public static IEnumerable<IProperty> Where(this IEnumerable<IProperty> properties, IEnumerable<string> names)
        {
            // A null or empty names list leaves the sequence unfiltered. Matching uses the raw
            // Name, not the metadata display name, and a property passes if its name contains any
            // entry.
            if (!names.IsNullOrEmpty())
                properties = properties.Where(p =>
                {
                    var name = p.Name;
                    return names.Any(n => name.Contains(n, FindTextTypes.IgnoreCase, false, true));
                });
            return properties;
        }

        public static IProperty CloneWithForcedMetadata(this IProperty property)
        {
            // The clone is only accepted when it is a PropertyBase. Otherwise
            // NotSupportedException is thrown after Clone has already run.
            var result = property.Clone() as IProperty;
            var impl = result as PropertyBase;
            if (impl != null)
            {
                // PropertyBase.Clone already copies metadata, but an override might not. This
                // check guarantees the result never shares the source's collection, so metadata
                // edits on the copy stay local.
                if (impl.Metadata != null && impl.Metadata == property.Metadata)
                    impl.Metadata = impl.Metadata.Clone();
            }
            else
                throw new NotSupportedException("Only " + nameof(PropertyBase) + " is supported.");

            return result;
        }

        /// <summary>
        /// With last false, one SubProperty layer is stripped. With last true, Child is followed
        /// until the result is not a SubProperty. Example: for S1 = SubProperty(A, S2) and S2 =
        /// SubProperty(B, C), false gives S2 and true gives C.
        /// </summary>
        public static IProperty Unwrap(this IProperty property, bool last = false)
        {
            if (last)
            {
                var result = property;
                while (result is LorsaRa.Common.PropertyDefinitions.SubProperty)
                    result = (result as SubProperty).Child;
                return result;
            }
            else
            {
                if (property is LorsaRa.Common.PropertyDefinitions.SubProperty)
                    return (property as SubProperty).Child;
                else
                    return property;
            }
        }

        /// <summary>
        /// Lazily yields each Child along the SubProperty chain, preceded by the start property
        /// when includeThis is set. With S1 from the Unwrap example and includeThis true, it yields
        /// S1, S2, C. A non-SubProperty yields only itself, or nothing.
        /// </summary>
        public static IEnumerable<IProperty> UnwrapAll(this IProperty property, bool includeThis)
        {
            var current = property;
            if (includeThis)
                yield return current;
            while (current is LorsaRa.Common.PropertyDefinitions.SubProperty)
            {
                var child = (current as SubProperty).Child;
                current = child;
                yield return child;
            }
        }

        /// <summary>
        /// Wraps each available property of item, optionally filtered, as a SubProperty of property
        /// with its own metadata. Every wrapper is then put in a group named by the parent's Name
        /// metadata.
        /// </summary>
        public static IEnumerable<IProperty> SubPropertiesToGroup(IProperty property, IHaveAvailableProperties item, Predicate<IProperty> propertyPredicate = null)
        {
            IProperty[] result = null;
            if (propertyPredicate == null)
                result = item.AvailableProperties.Select(p => SubProperty(property, p).CloneWithForcedMetadata()).ToArray();
            else
                result = item.AvailableProperties.Where(p => propertyPredicate(p)).Select(p => SubProperty(property, p).CloneWithForcedMetadata()).ToArray();
            // This reads the raw Name metadata entry, not NameWithMetadata, so no fallback to
            // property.Name is applied.
            var group = Metadata.Name[property.Metadata];
            foreach (var child in result) // force copy sub-properties into group
                Metadata.Group[child.Metadata] = group;
            return result;
        }

        /// <summary>
        /// Gives the object a property's metadata should be evaluated against. For a plain property
        /// that is the owner. For a SubProperty it is the Parent's value on the owner, or null if
        /// the owner is not valid for the Parent or the read fails. Only the outermost Parent is
        /// resolved.
        /// </summary>
        public static object GetSubPropertyParentValue(object owner, IProperty property)
        {
            if (owner == null)
                return null;
            if (property == null || !(property is LorsaRa.Common.PropertyDefinitions.SubProperty))
                return owner;
            var parent = (property as SubProperty).Parent;
            object result = null;
            if (parent.IsValidOwner(owner))
                parent.TryGetValue(owner, out result);
            return result;
        }

        /// <summary>
        /// Returns the display name, with " [shortcut]" appended when metadata yields a display
        /// quality or, failing that, a quality. A property for which TypeHelper.IsNull holds gives
        /// null.
        /// </summary>
        public static string NameWithQualityFromMetadata(this IProperty property, object owner = null, string context = null)
        {
            if (TypeHelper.IsNull(property))
                return null;
            var collection = property.Metadata;
            var result = property.NameWithMetadata(owner, context);
            LorsaRa.Common.Helper.GetQualityAndDisplayQuality(collection, owner, context, out var qualityType, out var displayQualityType);
            if (displayQualityType == null)
                displayQualityType = qualityType;
            if (displayQualityType == null)
                return result;
            return string.Format("{0} [{1}]", result, LorsaRa.Common.Qualities.Helper.FormatQualityShortcut(displayQualityType?.Shortcut ?? string.Empty));
        }

        /// <summary>
        /// Like NameWithQualityFromMetadata, but starts from the Shortcut metadata. A null or empty
        /// shortcut returns null before any quality lookup.
        /// </summary>
        public static string ShortcutWithQualityFromMetadata(this IProperty property, object owner = null, string context = null)
        {
            if (TypeHelper.IsNull(property))
                return null;
            var collection = property.Metadata;
            var result = Metadata.Shortcut.GetValue(collection, owner, context);
            if (string.IsNullOrEmpty(result))
                return null;
            LorsaRa.Common.Helper.GetQualityAndDisplayQuality(collection, owner, context, out var qualityType, out var displayQualityType);
            if (displayQualityType == null)
                displayQualityType = qualityType;
            if (displayQualityType == null)
                return result;
            return string.Format("{0} [{1}]", result, LorsaRa.Common.Qualities.Helper.FormatQualityShortcut(displayQualityType?.Shortcut ?? string.Empty));
        }
    }
}
