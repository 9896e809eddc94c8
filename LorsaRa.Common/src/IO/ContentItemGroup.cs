using System.Collections.Generic;
using LorsaRa.Common.Collections;
using System.Linq;
using LorsaRa.Common.IO;

namespace LorsaRa.Common.IO
{
    /// <summary>
    /// Content item that may have children content items.
  /// </summary>
    public abstract class ContentItemGroupBase<TContent,
                                               TParent,
                                               TChild>
      : ContentItem<TContent,
                    TParent>,
        IContentItemGroup<TContent>
        where TParent : class,
                        IContentItem<TContent>
        where TChild : IContentItem<TContent>
    {
        // construction /////////////////////////////////////////////////

        /// <summary>
        /// Initializes an instance of <see cref="ContentItemGroupBase{TContent, TParent, TChild}"/>.
        /// </summary>
        /// <param name="parent">Parent of the content item.</param>
        public ContentItemGroupBase(TParent parent)
          : base(parent)
        { }

        // properties ///////////////////////////////////////////////////

        /// <summary>
        /// Collection of the children, to be overridden by derived classes.
      /// </summary>
        protected abstract IEnumerable<TChild> ChildrenInternal { get; }

        // IContentItem<TContent> ///////////////////////////////////////

        /// <summary>
        /// Check for existence of children.
      /// </summary>
        public bool HasChildren
        {
            // Null and empty children both count as having none.
            get { return !LorsaRa.Common.Collections.Helper.IsNullOrEmpty(ChildrenInternal); }
        }

        /// <summary>
        /// Children of the content item.
      /// </summary>
        public IEnumerable<IContentItem<TContent>> Children
        {
            // Each child is cast lazily as the sequence is enumerated.
            get { return ChildrenInternal.Cast<IContentItem<TContent>>(); }
        }
    }

    /// <summary>
    /// Content item that may have children content items.
  /// </summary>
    public abstract class ContentItemGroup<TContent,
                                           TParent,
                                           TChild>
      : ContentItemGroupBase<TContent,
                             TParent,
                             TChild>,
        IChildrenWritable<TChild>
        where TParent : class,
                        IContentItem<TContent>
        where TChild : IContentItem<TContent>
    {
        // construction /////////////////////////////////////////////////

        /// <summary>
        /// Initializes an instance of <see cref="ContentItemGroup{TContent, TParent, TChild}"/>.
        /// </summary>
        /// <param name="parent">Parent of the content item.</param>
        public ContentItemGroup(TParent parent)
          : this(parent,
                 new List<TChild>())
        { }

        /// <summary>
        /// Initializes an instance of <see cref="ContentItemGroup{TContent, TParent, TChild}"/>.
        /// </summary>
        /// <param name="parent">Parent of the content item.</param>
        /// <param name="children">Children of the content item.</param>
        public ContentItemGroup(TParent parent,
                                IList<TChild> children)
          : base(parent)
        {
            // Rejects null so Children and HasChildren never see a null list.
            ValidationHelper.ValidateNonNullArgument(children,
                                                     "children");
            // The list is kept as given, not copied, so the caller and this item share the same
            // children.
            _children = children;
        }

        // properties ///////////////////////////////////////////////////

        private IList<TChild> _children;

        /// <summary>
        /// Children of the content item.
      /// </summary>
        public IList<TChild> Children
        {
            get { return _children; }
        }

        /// <summary>
        /// Children of the content item.
      /// </summary>
        IEnumerable<TChild> IChildren<TChild>.Children
        {
            get { return _children; }
        }

        /// <summary>
        /// Children of the content item.
      /// </summary>
        protected override IEnumerable<TChild> ChildrenInternal
        {
            get { return _children; }
        }
    }

    /// <summary>
    /// Result of processing a bundle of content.
  /// </summary>
    public class ContentProcessingResult<T>
      : IContent<IContentItem<T>>
    {
        // construction /////////////////////////////////////////////////

        /// <summary>
        /// Initializes an instance of <see cref="ContentProcessingResult&lt;T&gt;"/>.
        /// </summary>
        /// <param name="content">Content to return.</param>
        /// <param name="fullyProcessed">Specify true to denote this bundle of content has been processed fully.</param>
        /// <param name="unprocessedContent">Unprocessed content to return.</param>
        public ContentProcessingResult(IEnumerable<IContentItem<T>> content,
                                       bool fullyProcessed,
                                       T unprocessedContent)
        {
            // Content may be null, as in the unprocessed constructor; HasContent covers that case.
            _content = content;
            _fullyProcessed = fullyProcessed;
            _unprocessedContent = unprocessedContent;
        }

        /// <summary>
        /// Initializes an instance of <see cref="ContentProcessingResult&lt;T&gt;"/> that is fully processed.
        /// </summary>
        /// <param name="content">Content to return.</param>
        public ContentProcessingResult(IEnumerable<IContentItem<T>> content)
          : this(content,
                 true,
                 default(T))
        { }

        /// <summary>
        /// Initializes an instance of <see cref="ContentProcessingResult&lt;T&gt;"/> that is not processed at all.
        /// </summary>
        /// <param name="unprocessedContent">Unprocessed content to return.</param>
        public ContentProcessingResult(T unprocessedContent)
          : this(null,
                 false,
                 unprocessedContent)
        { }

        // properties ///////////////////////////////////////////////////

        private IEnumerable<IContentItem<T>> _content;

        /// <summary>
        /// True if enumeration of the items would return any items.
      /// </summary>
        public bool HasContent
        {
            get
            {
                // Null and empty content are both reported as having none.
                return !LorsaRa.Common.Collections.Helper.IsNullOrEmpty(_content);
            }
        }

        /// <summary>
        /// Content items.
      /// </summary>
        public IEnumerable<IContentItem<T>> Content
        {
            get { return _content; }
        }

        private bool _fullyProcessed;

        /// <summary>
        /// Check whether this bundle of content has been fully processed.
      /// </summary>
        public bool FullyProcessed
        {
            get { return _fullyProcessed; }
        }

        private T _unprocessedContent;

        /// <summary>
        /// The unprocessed content, in case processing was not complete.
      /// </summary>
        public T UnprocessedContent
        {
            get { return _unprocessedContent; }
        }
    }
}
