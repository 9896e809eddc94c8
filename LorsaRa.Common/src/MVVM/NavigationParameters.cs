/*
 * Holds named navigation arguments in a dictionary keyed by string.
 */
using System.Collections.Generic;

namespace LorsaRa.Common.MVVM
{
    public class NavigationParameters : INavigationParameters
    {
        private Dictionary<string, object> _parameters = new Dictionary<string, object>();

        public object this[string key]
        {
            // The getter throws for an unknown key, while the setter adds the key or overwrites
            // its value.
            get { return _parameters[key]; }
            set { _parameters[key] = value; }
        }

        /// <summary>
        /// Returns default(T) both when the key is missing and when the stored value is not a T;
        /// for example, TryGet&lt;int&gt; on a stored string yields 0.
        /// </summary>
        public T TryGet<T>(string key)
        {
            _parameters.TryGetValue(key, out object val);
            if (val is T t)
            {
                return t;
            }

            return default;
        }
    }
}
