namespace LorsaRa.Common.Qualities
{
   using LorsaRa.Common.Collections;
   using Containments;
   using Contexts;
   using XML;
   using System;
   using System.Collections.Generic;
   using System.Linq;

   /// <summary>
   /// This class serves as base for defining quality types. It provides the required properties for naming.</summary>
   public abstract class QualityModifier<T> : Quality<T>, IQualityModifier<T>
   {

      #region FIELDS
      // This field holds the reference to the Qualities property.
      private IEnumerable<IQuality<T>> _qualities;
      /// <summary>
      /// Cached id, computed once on first request.
      /// </summary>
      private Guid? _id;
      #endregion FIELDS

      #region Constructors
      protected QualityModifier(T defaultValue, IContainment<T> containment)
         : base(defaultValue, containment)
      {

      }

      protected QualityModifier(IEnumerable<IQuality<T>> qualities, T defaultValue, IContainment<T> containment, IContextWithShortcut<Guid> context = null, IContextWithShortcut<Guid> baseContext = null)
         : base(defaultValue, containment)
      {
         // Without given contexts, name, shortcut and id are derived from the modified qualities.
         Qualities = qualities;
         BaseContext = baseContext ?? new QualityBaseContext(this);
         Context = context ?? new QualityContext(this);
      }
      #endregion Constructors

      #region Properties
      public IEnumerable<IQuality<T>> Qualities
      {
         get { return _qualities; }
         protected set
         {
            this.Validate(value);
            _qualities = value;
         }
      }

      public virtual bool ChangesContext { get { return true; } }
      #endregion Properties

      #region Methods

      public virtual Guid GetId(IEnumerable<IContextWithShortcut<Guid>> contexts)
      {
         // The modifier's ContextId is combined with the context ids, so the same contexts under
         // different modifiers give different ids.
         return contexts.Select(c => c.Id).Concat(this.ContextId).Add();
      }

      public virtual string GetDescription(IEnumerable<IContextWithShortcut<Guid>> contexts)
      {
         return null;
      }

      public abstract string GetName(IEnumerable<IContextWithShortcut<Guid>> contexts);

      public abstract string GetShortcut(IEnumerable<IContextWithShortcut<Guid>> contexts);

      /// <summary>
      /// Uses the base context's id unless it is empty, otherwise derives one from Qualities. The
      /// result is cached, so later changes to Qualities do not change it.
      /// </summary>
      protected override Guid GetId()
      {
         if (!_id.HasValue)
         {
            var id = base.GetId();
            if (id == Guid.Empty) id = this.GetId(this.Qualities);
            _id = id;
         }
         return _id.Value;
      }

      protected abstract Guid ContextId { get; }

      /// <summary>
      /// Unlike the base class, an empty id is allowed here; GetId then replaces it with the
      /// derived id.
      /// </summary>
      protected override void Validate(IContextWithShortcut<Guid> baseContext)
      {
         baseContext.ValidateNonNullArgument("baseContext");
      }

      protected virtual void Validate(IEnumerable<IQuality> qualities)
      {
         // At least one quality is required.
         qualities.ValidateNonNullOrEmptyArgument("Qualities");
      }

      /// <summary>
      /// This class represents the base context of the multiplier.</summary>
      public class QualityBaseContext : IdBase<Guid>, IContextWithShortcut<Guid>, ISerializable
      {
         #region FIELDS
         // This field holds the reference to the property Modifier.
         private IQualityModifier<T> _modifier;
         // This field holds the reference to the cached ID.
         private Guid? _id;
         #endregion FIELDS

         #region Constructors
         /// <summary>
         /// Constructor.</summary>
         /// <param name="modifier">The base modifier.</param>
         public QualityBaseContext(IQualityModifier<T> modifier)
         {
            // Null is accepted so that activators can create the object first and set Modifier in
            // FillProperties.
            _modifier = modifier;
         }
         #endregion Constructors

         #region Properties
         /// <summary>
         /// Gets the modifier of this context.</summary>
         public IQualityModifier<T> Modifier
         {
            get { return _modifier; }
            internal set { _modifier = value; }
         }

         /// <summary>
         /// Name, shortcut and description are recomputed from the modifier on every access.
         /// </summary>
         public string Name { get { return this.Modifier.GetName(this.Contexts); } }

         public string Shortcut { get { return this.Modifier.GetShortcut(this.Contexts); } }

         public string Description { get { return Modifier.GetDescription(this.Contexts); } }
         #endregion Properties

         public override string ToString()
         {
            return string.Format("{0} [{1}]", this.Name, this.Shortcut);
         }

         public void Serialize(ISerializationData data)
         {
            // Only the modifier is written, because everything else is derived from it.
            data.Add(_modifier, "Modifier", SerializationType.Unknown);
         }

         /// <summary>
         /// The base context names and identifies itself through the qualities themselves.
         /// </summary>
         protected virtual IEnumerable<IContextWithShortcut<Guid>> Contexts { get { return this.Modifier.Qualities; } }

         protected override Guid GetId()
         {
            // Cached on first use, so a later change of Modifier does not change the id.
            if (!_id.HasValue) _id = this.Modifier.GetId(this.Contexts);
            return _id.Value;
         }

         /// <summary>
         /// This class helps activating the class with a reference or a name..</summary>
         public class Activator : IObjectActivator
         {
            public bool CanFillProperties
            {
               get { return true; }
            }

            public virtual object CreateObject(IDeserializationData data)
            {
               // Modifier is set afterwards, because CanFillProperties is true.
               return new QualityBaseContext(null);
            }

            public virtual void FillProperties(IDeserializationData data, object item)
            {
               (item as QualityBaseContext).Modifier = data.GetPropertyValue("Modifier") as IQualityModifier<T>;
            }
         }
      }

      /// <summary>
      /// This class represents the context of the multiplier.</summary>
      public class QualityContext : QualityBaseContext
      {
         #region Constructors
         /// <summary>
         /// Constructor.</summary>
         /// <param name="modifier">The base modifier.</param>
         public QualityContext(IQualityModifier<T> modifier)
            : base(modifier)
         {
         }
         #endregion Constructors

         /// <summary>
         /// Uses each quality's Context instead of the quality itself, so names and ids follow the
         /// contexts.
         /// </summary>
         protected override IEnumerable<IContextWithShortcut<Guid>> Contexts { get { return this.Modifier.Qualities.Select(q => q.Context); } }

         /// <summary>
         /// This class helps activating the class with a reference or a name..</summary>
         public new class Activator : QualityBaseContext.Activator
         {
            public override object CreateObject(IDeserializationData data)
            {
               return new QualityContext(null);
            }
         }
      }
      #endregion Methods
   }
}
