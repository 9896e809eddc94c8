/*
 * Defines an abstract appearance that owns a typed list of child appearances and derives its own
 * state from them. It counts as dependent when any child does. When its DependsOnObject changes,
 * the new value is passed on to the dependent children. Cloning rebuilds the child list under the
 * new clone.
 */
namespace LorsaRa.Data
{
    using LorsaRa.Common;
    using LorsaRa.Common.Collections;
    using LorsaRa.Common.XML;
    using System.Linq;

    /// <summary>
    /// Abstract base for appearances made of child appearances of type T, kept in an AppearanceList
    /// owned by this instance.
    /// </summary>
    public abstract class CompoundAppearance<T> : Appearance, ICompoundAppearance, IAppearance
        where T : Appearance
    {
        private AppearanceList<T> _content;

        public CompoundAppearance()
        {
            // Passing this gives the list its owning appearance; DoClone later replaces the list
            // with one tied to the clone.
            _content = new AppearanceList<T>(this);
        }

        public bool HasContent
        {
            get
            {
                return _content.Count > 0;
            }
        }

        public AppearanceList<T> Content
        {
            get
            {
                return _content;
            }
        }

        System.Collections.Generic.IEnumerable<IAppearance> IContent<IAppearance>.Content
        {
            get
            {
                // Casts each child lazily to satisfy the non-generic IContent view; no new list is
                // built.
                return Content.Cast<IAppearance>();
            }
        }

        public override bool IsDependent
        {
            get
            {
                // True as soon as one child is dependent; an empty list yields false.
                foreach (T appearance in Content)
                {
                    if (appearance.IsDependent)
                    {
                        return true;
                    }
                }

                return false;
            }
        }

        protected override void DoOnPropertyChanged(string propertyName, object newValue = null, object oldValue = null)
        {
            // The base handler runs first, so the compound's own change is processed before its
            // children are touched.
            base.DoOnPropertyChanged(propertyName, newValue, oldValue);

            if (propertyName == nameof(DependsOnObject))
            {
                // Only dependent children receive the new object; independent children keep their
                // own DependsOnObject.
                foreach (T appearance in Content)
                {
                    if (appearance.IsDependent)
                    {
                        appearance.DependsOnObject = newValue;
                    }
                }
            }
        }

        protected override object DoClone()
        {
            var clone = base.DoClone() as CompoundAppearance<T>;
            
            // The list is cloned with the clone as parent, and the callback stores the cloned list
            // in the clone's field, so the clone does not hold whatever list base.DoClone left in
            // _content.
            this.Content.Clone(clone, true, (parent, clonedList) =>
            {
                clone._content = clonedList;
            });

            return clone;
        }
    }
}
