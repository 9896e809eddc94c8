/*
 * Represents a value identified by an id and resolved through the abstract Provider. The resolved
 * value is cached, and _hasValue marks whether that cache is valid. SetValueId either resolves at
 * once through ValidateId or clears the cache so the next GetValue looks the id up.
 * InvalidateCache forces that next lookup.
 */
using LorsaRa.Common.Events;

namespace LorsaRa.Common
{
    public abstract class ValueWithId<V, I> : ValueBase<V>, IValueWithId<V,I>
    {
        public ValueWithId(I valueId, bool validateId = true)
        {
            // Provider and ValidateId are virtual and run here, before any subclass constructor
            // body.
            SetValueId(valueId, validateId);
        }

        public I ValueId
        {
            get { return _valueId; }
        }

        public void InvalidateCache()
        {
            _hasValue = false;
            _value = default(V);
        }

        public abstract IValueWithIdProvider<V, I> Provider { get; }

        protected virtual void ValidateId(I valueId)
        {
            // Validation is a lookup with throwException true, so an unknown id throws, and a
            // known one leaves its value cached.
            _hasValue = Provider.GetValue(valueId, out _value, true);
        }

        protected override bool GetValue(out V value, bool throwException)
        {
            if (!_hasValue)
                _hasValue = Provider.GetValue(ValueId, out _value, throwException);

            value = _value;

            return _hasValue;
        }

        protected void SetValueId(I valueId, bool validateId = true)
        {
            if (validateId)
                ValidateId(valueId);
            else
            {
                _hasValue = false;
                _value = default(V);
            }

            // The id is stored only after validation, so if ValidateId throws, the old id is kept.
            _valueId = valueId;
        }

        protected virtual void SetValue(V value, bool validateId)
        {
            I valueId = Provider.GetValueId(value);
            SetValueId(valueId, validateId);

            if (!validateId)
            {
                // Without validation, the given value is cached as it is, and the id just derived
                // from it is not looked up.
                _hasValue = true;
                _value = value;
            }
        }

        #region Internals

        private I _valueId;

        private bool _hasValue;
        private V _value;

        #endregion
    }
}
