/*
 * Context that also carries a non-null shortcut, which ToString shows after the name. For example,
 * name "Open" with shortcut "Ctrl+O" gives "Open [Ctrl+O]".
 */
namespace LorsaRa.Common.Contexts
{
    public class ContextWithShortcut<T> : Context<T>, IContextWithShortcut<T>
    {
        string _shortcut;

        public ContextWithShortcut(T id, string name, string shortcut)
            : base(id, name)
        {
            Shortcut = shortcut;
        }

        public string Shortcut
        {
            get { return _shortcut; }
            set
            {
                ValidationHelper.ValidateNonNullArgument(value, nameof(Shortcut));
                _shortcut = value;
            }
        }

        public override string ToString()
        {
            return $"{Name} [{Shortcut}]";
        }

        /// <summary>
        /// The explicit IName member returns the same value as the inherited Name property.
        /// </summary>
        string IName.Name { get { return Name; } }
    }
}
