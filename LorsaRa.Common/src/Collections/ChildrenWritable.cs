using System.Collections.Generic;
using LorsaRa.Common.XML;

namespace LorsaRa.Common.Collections
{
    /// <summary>
    /// <see cref="IChildrenWritable{T}"/> holding its <see cref="ChildrenWritable{T}.Children"/> using internal member of type <see cref="IList{T}"/>.
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public class ChildrenWritable<T> : ChildrenBase<T>, IChildrenWritable<T>, XML.ISerializable
    {
        private IList<T> _children;

        /// <summary>
        /// Initializes a new instance of the <see cref="ChildrenWritable{T}"/> class.
        /// </summary>
        /// <param name="children"></param>
        public ChildrenWritable(IList<T> children = null)
        {
            // When no list is given, a NotifyChangeList is used so that changes to the items can
            // be passed on through sub-change registration.
            if (children == null)
                children = new NotifyChangeList<T>();
            _children = children;
            // Changes inside the list are raised as changes of the Children property of this
            // object.
            RegisterSubChange(true, _children, nameof(Children));
        }

        /// <summary>
        /// Return all items in this collection.
        /// </summary>
        public IList<T> Children
        {
            get { return _children; }
        }

        public virtual void Serialize(ISerializationData data)
        {
            data.AddArray(_children, nameof(Children));
        }

        /// <summary>
        /// Retruns inner list.
        /// </summary>
        protected override IEnumerable<T> ChildrenInternal { get { return _children; } }

        protected override object DoClone(object context)
        {
            // The base clone still points to the original list. The clone gets its own copy and
            // registers for its changes; without this step, the clone would share the list and
            // pass on events raised by the original.
            var clone = base.DoClone(context) as ChildrenWritable<T>;
            clone._children = Children.Clone<T>();
            clone.RegisterSubChange(true, clone._children, nameof(Children));
            return clone;
        }

        /// <summary>
        /// <see cref="IObjectActivator"/> class that support deserialization of <see cref="ChildrenWritable{T}"/>
        /// using class <see cref="ChildrenWritable{T}"/>.
        /// </summary>
        public class Activator : IObjectActivator
        {
            public bool CanFillProperties => true;

            // Default constructor needed by Serialization mechanism
            public Activator()
            { }

            public virtual object CreateObject(IDeserializationData data)
            {
                return new ChildrenWritable<T>();
            }

            public virtual void FillProperties(IDeserializationData data, object item)
            {
                var props = item as ChildrenWritable<T>;
                var vals = data.GetPropertyValue(nameof(Children)) as IEnumerable<T>;
                // A null or empty stored value leaves the empty default list from CreateObject in
                // place.
                if (!vals.IsNullOrEmpty())
                {
                    // Notifications are turned off during the bulk add so that loading raises no
                    // event for each item. Disposing the returned scope turns them back on.
                    if (props.Children is Events.ISuppressChangeNotifications)
                    {
                        using ((props.Children as Events.ISuppressChangeNotifications).SuppressChangeNotifications())
                            props.Children.Add(vals);
                    }
                    else
                        props.Children.Add(vals);
                }
            }
        }
    }
}
