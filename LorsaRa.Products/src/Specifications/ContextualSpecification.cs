/*
 * Adds a set of string-keyed contexts to a specification, kept as an array that is serialized,
 * restored on load and copied on clone. Assignments go through the virtual SetContexts, which
 * derived types can override to react.
 */
using LorsaRa.Common.Contexts;
using LorsaRa.Common.XML;
using LorsaRa.Modelling;
using System;
using System.Collections.Generic;
using System.Linq;

namespace LorsaRa.Products.Specifications
{
    public abstract class ContextualSpecification : Specification, LorsaRa.Common.Specifications.IContextualSpecification<String>
    {
        #region Nested Types

        #region Activator

        public abstract new class Activator : Specification.Activator
        {
            #region Methods

            /// <summary>
            /// Accepts the stored contexts either as an array or as a list, which is converted to
            /// an array; any other value leaves _contexts untouched.
            /// </summary>
            public override void FillProperties(IDeserializationData data, object item)
            {
                base.FillProperties(data, item);

                ContextualSpecification spec = item as ContextualSpecification;

                object contexts = data.GetPropertyValue(nameof(Contexts));
                if (contexts is IContext<String>[])
                    spec._contexts = (IContext<String>[])contexts;
                else if (contexts is IList<IContext<String>>)
                    spec._contexts = ((IList<IContext<String>>)contexts).ToArray();

            }
            #endregion
        }
        #endregion

        #endregion

        #region Constructors

        protected ContextualSpecification()
            : base()
		{
		}
		#endregion

		#region Instance Variables

        private IContext<String>[] _contexts;

		#endregion

        #region Properties

        public IContext<String>[] Contexts
        {
            get { return _contexts; }
            // SetContexts runs only when a different array reference is assigned; changing
            // elements inside the current array raises nothing.
            set { if (_contexts != value) SetContexts(value); }
        }

		#endregion

		#region Methods

		public override void Serialize(ISerializationData data)
		{
			base.Serialize(data);
			// Written under the "Contexts" name that the Activator reads back.
			data.AddArray<IContext<String>>(_contexts, nameof(Contexts));
        }

		protected virtual void SetContexts(IContext<String>[] contexts)
		{
            SetValue(nameof(Contexts), contexts, ref _contexts);
        }

		/// <summary>
		/// Gives the clone its own array so replacing entries on one side does not affect the
		/// other; the context objects themselves are shared. Assigning through the Contexts setter
		/// makes the change go through SetContexts on the clone.
		/// </summary>
		protected override void AfterDoClone(Object clone, Object context)
		{
			base.AfterDoClone(clone, context);

			if (Contexts != null)
			{
                IContext<String>[] contexts = new IContext<String>[Contexts.Length];
				Array.Copy(Contexts, contexts, Contexts.Length);
				(clone as ContextualSpecification).Contexts = contexts;
			}
		}			
		#endregion
		
	}
}
