/*
 * Named context whose name is validated on every assignment, the constructor's included, so Name
 * never holds null; GetName passes that value to the base class's Name.
 */
using LorsaRa.Common.XML;

namespace LorsaRa.Common.Contexts
{
    public class Context<T> : ContextBase<T>
    {
        string _name;

        public Context(T id, string name)
            : base(id)
        {
            Name = name;
        }

        public string Name
        {
            get { return _name; }
            set
            {
                ValidationHelper.ValidateNonNullArgument(value, nameof(Name));
                _name = value;
            }
        }

        protected override string GetName()
        {
            return _name;
        }
    }
}
