/*
 * Tests the value a multi-culture item holds for one culture against the wrapped condition. The
 * culture defaults to the current culture at construction and is serialized. The Activator
 * restores it onto an instance made by the private constructor.
 */
using System;
using System.Globalization;
using LorsaRa.Common.Collections;
using LorsaRa.Common.XML;

namespace LorsaRa.Common.Conditions
{

    public class MultiCultureValueCondition<T> : ValueCondition<IMultiCulture<T>, T>
    {
        /// <summary>
        ///  Constructor for XML activation
        /// </summary>
        private MultiCultureValueCondition()
        {
            //
        }

        public MultiCultureValueCondition(ICondition<T> condition, CultureInfo culture = null) :
            base(condition, condition.Name)
        {
            if (culture == null)
            {
                // Captured once, so later changes to the current culture do not affect this
                // instance.
                culture = CultureInfo.CurrentCulture;
            }
            _culture = culture;
        }

        public CultureInfo Culture => _culture;

        protected override bool GetValue(IMultiCulture<T> item, out T value)
        {
            // A culture with no value gives default(T), which is then tested. Extraction always
            // reports success.
            value = item[Culture, default(T)];
            return true;
        }

        public override void Serialize(ISerializationData data)
        {
            base.Serialize(data);
            data.Add(Culture, nameof(Culture));
        }

        public new class Activator : ConditionWithCondition<IMultiCulture<T>, T>.Activator
        {
            public override object CreateObject(IDeserializationData data)
            {
                return new MultiCultureValueCondition<T>();
            }

            public override void FillProperties(IDeserializationData data, object item)
            {
                // A missing Culture is restored as null here. Unlike the public constructor, no
                // current culture is put in its place.
                base.FillProperties(data, item);
                (item as MultiCultureValueCondition<T>)._culture = data.GetPropertyValue(nameof(Culture), (CultureInfo)null);
            }
        }

        private CultureInfo _culture;
    }

}
