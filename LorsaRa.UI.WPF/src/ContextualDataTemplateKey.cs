/*
 * A DataTemplateKey that also carries a context object, so resource lookups can tell apart
 * templates for the same data type by context; the context takes part in equality and in the hash.
 */
namespace LorsaRa.UI.WPF
{
    using System.Windows;
    using System.Windows.Markup;

    public class ContextualDataTemplateKey : DataTemplateKey
    {
        #region fields
        private object _context;
        private int? _hash;

        #endregion fields

        #region constructors
        public ContextualDataTemplateKey(object dataType, object context)
            : base(dataType)
        {
            this.Context = context;
        }

        public ContextualDataTemplateKey()
        {
        }
        #endregion constructors

        #region properties
        [ConstructorArgument("context")]
        public object Context
        {
            get { return _context; }
            // Changing the context drops the cached hash, so GetHashCode recomputes it.
            set { _context = value; _hash = null; }
        }
        #endregion properties
        public override bool Equals(object o)
        {
            // With a null context, equality is left entirely to the base key.
            if (Context != null)
                if (!(o is ContextualDataTemplateKey) || !Context.Equals((o as ContextualDataTemplateKey).Context))
                    return false;

            return base.Equals(o);
        }

        public override int GetHashCode()
        {
            // The hash is computed once and cached until Context changes.
            if (!_hash.HasValue)
            {
                var hash = base.GetHashCode();
                if (Context != null)
                    hash += Context.GetHashCode();    // the data type hash already affects the base hash code

                _hash = hash;
            }

            return _hash.Value;
        }
    }
}
