/*
 * Notifying list of appearances that belongs to a parent object. The public constructors reject a
 * null parent. The private capacity-only constructor is used by Clone, which sets the parent
 * itself and does not check it. Clone copies the items into a new list for a new parent. It always
 * clones appearances that depend on their parent and repoints them, and it shares or clones the
 * others as the caller chooses.
 */
using System;
using System.Collections.Generic;

using LorsaRa.Common;
using LorsaRa.Common.Collections;
using LorsaRa.Common.Events;

namespace LorsaRa.Data
{
    public class AppearanceList<T> : NotifyChangeList<T>
        where T : IAppearance
    {
        public AppearanceList(object parent) : base(false)
        {
            #region Check Params
            ValidationHelper.ValidateNonNullArgument(parent, nameof(parent));

            #endregion

            _parent = parent;
        }

        public AppearanceList(object parent, IEnumerable<T> appearances) : base(appearances, false)
        {
            #region Check Params
            ValidationHelper.ValidateNonNullArgument(parent, nameof(parent));

            #endregion

            _parent = parent;
        }

        public AppearanceList(object parent, int capacity) : base(capacity, false)
        {
            #region Check Params
            ValidationHelper.ValidateNonNullArgument(parent, nameof(parent));

            #endregion

            _parent = parent;
        }


        /// <summary>
        /// Skips the parent check; Clone assigns _parent right after construction.
        /// </summary>
        private AppearanceList(int capacity) : base(capacity, false)
        {
        }



       


        private object _parent;
        public object Parent
        {
            get { return _parent; }
        }

        /// <summary>
        /// Erstellt eine Kopie der Liste
        /// </summary>
        /// <param name="newParent">Das neue Parent für die Kopie</param>
        /// <param name="cloneIndependentAppearances">Wenn false wird bei Appearances das nicht von <see cref="IDependantAppearance"/> erben, nur die Referenz kopiert</param>
        /// <param name="afterCloneCreate">Wird vor dem befüllen der Collection aufgerufen. Kann zum bearbeiten der Liste verwendet werden.</param>
        public AppearanceList<T> Clone(object newParent, 
            bool cloneIndependentAppearances, Action<object, AppearanceList<T>> afterCloneCreate)
        {
            // The capacity is preset to the current count, since the clone receives every item.
            AppearanceList<T> clone = new AppearanceList<T>(this.Count) ;
            clone._parent = newParent;

            afterCloneCreate?.Invoke(newParent, clone);

            {
                for (int i = 0; i < Items.Count; i++)
                {
                    T current = Items[i];
                    
                    {
                        // Dependent appearances are always cloned. Independent ones are cloned
                        // only when cloneIndependentAppearances is true; otherwise the same
                        // instance ends up in both lists. For example, with the flag false, a list
                        // of one dependent and one independent item yields a fresh dependent copy
                        // pointing at newParent plus the shared independent instance.
                        bool isIndependentAppearance = (current is IDependantAppearance) == false;
                        bool cloneIt = cloneIndependentAppearances || !isIndependentAppearance;

                        if (cloneIt)
                            current = ((T)current.Clone());
                        
                        // Dependent items were always cloned just above, so only the copy is
                        // repointed and the original keeps its DependsOnObject.
                        if (!isIndependentAppearance)
                        {
                            ((current as IDependantAppearance).DependsOnObject) = newParent;
                        }
                    }
#pragma warning disable CS4014 //Absichtlich
                    // Items are added one per iteration in the original order, so the clone keeps
                    // the same item order.
                    clone.Add(current);
#pragma warning restore
                }
            }

            return clone;
        }


    }
}
