/*
 * Keeps items that carry their own Id and finds them by that Id, through KeyedCollection's lookup
 * dictionary when one exists.
 */
using System.Collections.Generic;

namespace LorsaRa.Common.Collections {
    public class ItemsWithIdList<TItem, TId> : System.Collections.ObjectModel.KeyedCollection<TId, TItem> where TItem : IId<TId> where TId : System.IEquatable<TId> {

        /// <summary>
        /// A null comparer makes the base class use the default equality comparer for TId. A
        /// threshold of 0 creates the lookup dictionary when the first item is added.
        /// </summary>
        public ItemsWithIdList( System.Collections.Generic.IEqualityComparer<TId> comparer = null, int dictionaryCreationThreshold = 0 ) : base( comparer, dictionaryCreationThreshold ) { }

        public bool TryGetItem(TId key, out TItem item) {
            // Dictionary stays null while the item count is at or below the threshold. Until then
            // the loop below scans the items in order with the same comparer and returns the first
            // match.
            if ( Dictionary != null ) {
                return Dictionary.TryGetValue( key, out item );
            }

            foreach ( TItem it in Items ) {
                if ( Comparer.Equals( GetKeyForItem( it ), key ) ) {
                    item = it;
                    return true;
                }
            }

            item = default(TItem);
            return false;
        }

        protected override TId GetKeyForItem( TItem item ) {
            return item.Id;
        }
    }
}
