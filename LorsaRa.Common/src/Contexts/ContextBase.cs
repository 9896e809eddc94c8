/*
 * Base for contexts: it pairs an identifier kept by the Id base class with a name each subclass
 * supplies through GetName, and the public Id setter goes through SetId.
 */
namespace LorsaRa.Common.Contexts
{
    public abstract class ContextBase<T> : Id<T>, IContext<T>
    {
        protected abstract string GetName();

        public ContextBase(T id)
            : base(id)
        {

        }

        protected ContextBase()
        {

        }
        #region IContext members

        public T Id
        {
            get { return base.Id; }
            set { SetId(value); }
        }
        public string Name
        {
            get { return GetName(); }
        }

        #endregion

        public override string ToString()
        {
            return Name;
        }
    }
}
