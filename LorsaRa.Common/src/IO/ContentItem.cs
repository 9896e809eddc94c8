using LorsaRa.Common.Collections;
using LorsaRa.Common.IO;

namespace LorsaRa.Common.IO
{
    /// <summary>
    /// Base class for content items.
  /// </summary>
    public abstract class ContentItem<TContent, TParent>
      : IContentItem<TContent>,
        IParent<IContentItem<TContent>>
        where TParent : class,
                        IContentItem<TContent>
    {
        // construction /////////////////////////////////////////////////

        /// <summary>
        /// Initializes an instance of <see cref="ContentItem{TContent, TParent}"/>.
        /// </summary>
        /// <param name="parent">Parent of the content item.</param>
        public ContentItem(TParent parent)
        {
            // Goes through the private setter so ValidateParent runs; overrides run before the
            // derived constructor body.
            Parent = parent;
        }

        // properties ///////////////////////////////////////////////////

        private TParent _parent;

        /// <summary>
        /// Cached on first request; a root item with no parent returns null rather than itself.
        /// </summary>
        private IContentItem<TContent> _root;

        // IContentItem<TContent> ///////////////////////////////////

        public abstract TContent Content { get; }

        private TContent _originalContent;

        /// <summary>
        /// Parent of the content item.
      /// </summary>
        public TParent Parent
        {
            get { return _parent; }
            private set
            {
                // Validation runs before the field changes, so a rejected parent leaves the
                // previous one in place.
                ValidateParent(value);
                _parent = value;
            }
        }

        /// <summary>
        /// Root of the content item.
      /// </summary>
        public IContentItem<TContent> Root
        {
            get
            {
                // Computed only for items with a parent and then cached; the parent never changes
                // after construction, so the cache stays valid.
                if (_root == null  &&  Parent != null)
                    _root = LorsaRa.Common.Helper.Root<IContentItem<TContent>>(this) as IContentItem<TContent>;
                return _root;
            }
        }

        /// <summary>
        /// Parent of the content item.
      /// </summary>
        IContentItem<TContent> IParent<IContentItem<TContent>>.Parent
        {
            // Same parent as the typed property, seen as a plain content item.
            get { return _parent; }
        }

        /// <summary>
        /// The original content before any processing described by the derivation of <see
        /// cref="IContentItem&lt;TContent&gt;"/>.
        /// </summary>
        public TContent OriginalContent
        {
            get { return _originalContent; }
            set
            {
                // Stored before processing so ProcessOriginalContent reads the new value.
                _originalContent = value;
                ProcessOriginalContent();
            }
        }

        // methods //////////////////////////////////////////////////////

        protected virtual void ValidateParent(TParent parent)
        { }

        /// <summary>
        /// Called on every assignment of OriginalContent, including assignment of the same value.
        /// </summary>
        protected abstract void ProcessOriginalContent();

    }
}
