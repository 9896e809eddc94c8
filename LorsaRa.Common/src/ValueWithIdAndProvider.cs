/*
 * Value-with-id types that act as their own provider: Provider returns this, so a subclass
 * implements the id-to-value lookup itself. In the writable variant, the Value setter first calls
 * the abstract SetValue(V) hook, then stores the id from GetValueId and caches the value without a
 * lookup. CultureInfoContainer keeps a culture by LCID, using two negative placeholder ids for the
 * current culture and the current UI culture while KeepCurrentCulture is on. It resolves those
 * placeholders at each read.
 */
using System;

namespace LorsaRa.Common
{
    public abstract class ValueWithIdAndProviderInternal<V, I> : ValueWithId<V, I>, IValueWithIdProvider<V,I>
    {
        public abstract bool GetValue(I id, out V value, bool throwException);

        public ValueWithIdAndProviderInternal(I valueId, bool validateId = true) : base(valueId, validateId)
        {
        }

        public override IValueWithIdProvider<V, I> Provider
        {
            get { return this; }
        }

        public virtual I GetValueId(V value)
        {
            // The default mapping works only for values implementing IId<I>; any other value
            // throws NotImplementedException.
            if (value is IId<I>)
                return (value as IId<I>).Id;
            else
                throw new NotImplementedException();
        }
    }

    public abstract class ValueWithIdAndProviderInternalWritable<V, I> : ValueWithIdAndProviderInternal<V, I>, IValueWritable<V>, IValueWithIdProviderWritable<V, I>
    {
        public ValueWithIdAndProviderInternalWritable(I valueId, bool validateId = true) : base(valueId, validateId)
        {
        }

        /// <summary>
        /// Starts with the default id and no validation, so no lookup runs before the setter
        /// derives the real id.
        /// </summary>
        public ValueWithIdAndProviderInternalWritable(V value) : base(default(I), false)
        {
            Value = value;
        }

        public abstract void SetValue(V value);

        public new V Value
        {
            get { return base.Value; }
            set
            {
                // The hook runs first, so it can reject the value before the id or cache change;
                // CultureInfoContainer throws here on null.
                SetValue(value);
                // Passing false caches the given value instead of looking it up by its new id.
                SetValue(value, false);

                OnPropertyChanged("Value", null, null);
            }
        }
    }

    public class CultureInfoContainer : ValueWithIdAndProviderInternalWritable<System.Globalization.CultureInfo, Int32>
    {
        /// <summary>
        /// Placeholder ids, mapped back to live cultures in LCID and GetValue.
        /// </summary>
        const int s_currentCultureLCID = -1;
        const int s_currentUICultureUILCID = -2;

        /// <summary>
        /// Field initializers run before the base constructor, so the Value assignment made during
        /// construction already sees true and can store placeholders.
        /// </summary>
        private Boolean _keepCurrentCulture = true;

        public CultureInfoContainer(System.Globalization.CultureInfo value) : base(value)
        {    
        }

        public int LCID { get { 
            // A placeholder is replaced by the LCID of the culture current at the time of the
            // call.
            int lcid = ValueId;

            if (lcid == s_currentCultureLCID)
                lcid = System.Globalization.CultureInfo.CurrentCulture.LCID;
            else if (lcid == s_currentUICultureUILCID)
                lcid = System.Globalization.CultureInfo.CurrentUICulture.LCID;

            return lcid;
        } }

        public bool KeepCurrentCulture
        {
            get { return _keepCurrentCulture; }
            set
            {
                if (_keepCurrentCulture == value)
                    return;

                // The value is read under the old mode, then written back under the new one, so
                // the id is recomputed. If the current culture has LCID 1033, the stored id is -1;
                // turning the flag off reads that culture and stores 1033 as a fixed id.
                var currentValue = this.Value;

                _keepCurrentCulture = value;

                this.Value = currentValue;
            }
        }

        public override int GetValueId(System.Globalization.CultureInfo value)
        {
            var lcid = value.LCID;

            if (KeepCurrentCulture)
            {
                // The current culture is checked first, so when it matches the UI culture, -1 is
                // stored.
                if (lcid == System.Globalization.CultureInfo.CurrentCulture.LCID)
                    lcid = s_currentCultureLCID;
                else if (lcid == System.Globalization.CultureInfo.CurrentUICulture.LCID)
                    lcid = s_currentUICultureUILCID;
            }

            return lcid;
        }
        public override bool GetValue(int id, out System.Globalization.CultureInfo value, bool throwException)
        {
            if (id == s_currentCultureLCID)
                value = System.Globalization.CultureInfo.CurrentCulture;
            else if (id == s_currentUICultureUILCID)
                value = System.Globalization.CultureInfo.CurrentUICulture;
            else
                value = System.Globalization.CultureInfo.GetCultureInfo(id);

            // Always returns true, whatever throwException is; an unknown id throws from
            // GetCultureInfo instead.
            return true;
        }

        /// <summary>
        /// A placeholder id is resolved at each read, not taken from the cache, so the value follows
        /// the culture current at that time as LCID does.
        /// </summary>
        protected override bool GetValue(out System.Globalization.CultureInfo value, bool throwException)
        {
            if (ValueId == s_currentCultureLCID || ValueId == s_currentUICultureUILCID)
                return GetValue(ValueId, out value, throwException);

            return base.GetValue(out value, throwException);
        }

        public override void SetValue(System.Globalization.CultureInfo value)
        {
            // Only checks for null; the Value setter stores the value after this returns.
            ValidationHelper.ValidateNonNullArgument(value, "Value");
        }
    }
}
