/*
 * Lets a collection view group items by a delegate. The constructor rejects a null delegate. Each
 * call to GroupNameFromItem passes item, level and culture unchanged to the delegate and returns
 * its result as the group name.
 */
using System;
using System.ComponentModel;
using System.Globalization;

namespace LorsaRa.Common.WPF.Collections
{
    public class DelegateGroupDescription : GroupDescription
    {
        private Func<object, int, CultureInfo, object> _groupNameFromItemMethod;

        public DelegateGroupDescription(Func<object, int, CultureInfo, object> groupNameFromItemMethod)
        {
            ValidationHelper.ValidateNonNullArgument(groupNameFromItemMethod, nameof(groupNameFromItemMethod));

            _groupNameFromItemMethod = groupNameFromItemMethod;
        }

        public override object GroupNameFromItem(object item, int level, CultureInfo culture)
        {
            return _groupNameFromItemMethod.Invoke(item, level, culture);
        }
    }
}
