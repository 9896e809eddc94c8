/*
 * Stores arbitrary objects under format keys as weak references, so a stored object can be
 * collected while its key stays. It also offers PrepareIndices, which turns dragged list items and
 * a drop target into the index sequence needed to reorder the list. Type keys go through
 * Type.ToString(), so typeof(X) and the matching type-name string address the same entry.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace LorsaRa.Common.MVVM
{
    public class DataContainer
    {
        #region Fields
        /// <summary>
        /// Once a target is collected, GetData returns null even though ContainsData still reports
        /// the key.
        /// </summary>
        private Dictionary<string, WeakReference> _values = new Dictionary<string, WeakReference>();
        #endregion

        #region CTOR
        public DataContainer()
        {
        }
        public DataContainer(object data)
        {
            // The runtime type of data becomes the key, so data must be non-null here.
            SetData(data.GetType(), data);
        }
        public DataContainer(Type type, object data)
        {
            SetData(type, data);
        }
        public DataContainer(string format, object data)
        {
            SetData(format, data);
        }
        #endregion

        #region Methods
        public object GetData(Type dataType)
        {
            return GetData(dataType.ToString());
        }
        public object GetData(string dataType)
        {
            WeakReference reference = null;
            if (_values.TryGetValue(dataType, out reference) && reference != null && reference.IsAlive)
                return reference.Target;
            return null;
        }
        public void SetData(Type dataType, object value)
        {
            _values[dataType.ToString()] = new WeakReference(value);
        }
        public void SetData(string dataType, object value)
        {
            _values[dataType] = new WeakReference(value);
        }
        public bool ContainsData(Type dataType)
        {
            return _values.ContainsKey(dataType.ToString());
        }
        public bool ContainsData(string dataType)
        {
            return _values.ContainsKey(dataType);
        }
        public string[] GetFormats()
        {
            return _values.Keys.ToArray();
        }

        /// <summary>
        /// A rejected drop leaves movedIndices null and targetIndex -1. The cases are: the target
        /// is missing, the target is itself dragged, any dragged item is missing, or dragged items
        /// lie on both sides of the target.
        /// </summary>
        public static void PrepareIndices<T>(IList<T> items, T targetItem, T[] draggedItems, out int[] movedIndices, out int targetIndex)
            where T : class
        {
            ValidationHelper.ValidateNonNullArgument(items, nameof(items));
            ValidationHelper.ValidateNonNullArgument(targetItem, nameof(targetItem));
            ValidationHelper.ValidateNonNullArgument(draggedItems, nameof(draggedItems));

            targetIndex = items.IndexOf(targetItem);
            movedIndices = null;

            if (targetIndex < 0)                                // target not found
                return;

            movedIndices = draggedItems.Select(i => items.IndexOf(i)).ToArray();

            if (Array.IndexOf(movedIndices, targetIndex) >= 0)  // target cannot be also source
            {
                movedIndices = null;
                targetIndex = -1;
                return;
            }

            if (movedIndices.Any(i => i < 0))                   // source not found
            {
                movedIndices = null;
                targetIndex = -1;
                return;
            }

            // After sorting, the first and last entries bound the dragged range; for example,
            // indices 1 and 5 with target 3 straddle it and are rejected.
            Array.Sort(movedIndices);
            if (movedIndices[0] < targetIndex && movedIndices[movedIndices.Length - 1] > targetIndex)
            {   // target must be either before the first item or after the last
                movedIndices = null;
                targetIndex = -1;
                return;
            }

            // Copied to a local because a lambda cannot capture an out parameter.
            int ct = targetIndex;
            if (movedIndices.All(i => i < ct))
            {   // prepare transfer before first item: all new indices must be after target
                // Example: items a–e, target e (4), dragged b and c at [1, 2] become [1, 1]. Each
                // earlier item moved from before the target shifts the next one down by one.
                for (int j = 0; j < movedIndices.Length; j++)
                    movedIndices[j] -= j;
            }
            else
            {   // prepare transfer after last item: all new indices must be before target
                // Reversed so the highest index comes first. Example: target a (0), dragged c and
                // d at [2, 3] become [3, 3]. Each item moved ahead of them pushes the next one up
                // by one.
                Array.Reverse(movedIndices);
                for (int j = 0; j < movedIndices.Length; j++)
                    movedIndices[j] += j;
            }
        }
        #endregion
    }
}
