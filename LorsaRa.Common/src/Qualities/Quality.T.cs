namespace LorsaRa.Common.Qualities
{
   using Containments;
   using Contexts;
   using System;
   using XML;

   /// <summary>
   /// This class serves as base for defining quality types. It provides the required properties for naming.</summary>
   /// <typeparam name="T">The quality type</typeparam>
   public class Quality<T> : Quality, IQuality<T>
   {
      #region FIELDS
      // This field holds the reference to the context.
      private IContextWithShortcut<Guid> _context;
      // This field holds the Containment property value.
      private IContainment<T> _containment;
      // This field holds the DefaultValue property value.
      private T _defaultValue;
      #endregion FIELDS
      #region Constructors
      public Quality(IContextWithShortcut<Guid> baseContext, IContextWithShortcut<Guid> context, T defaultValue, IContainment<T> containment)
         : base(baseContext)
      {
         // Context is non-null after construction, because the private setter rejects null.
         this.Context = context;
         this.Containment = containment;

         // Checked only after Containment is set, because Validate relies on it.
         this.Validate(defaultValue);
         _defaultValue = defaultValue;
      }

      // Constructor for defult constructor
      protected Quality(T defaultValue, IContainment<T> containment)
      {
         // This constructor leaves Context unset, so Context stays null until a subclass assigns
         // it.
         this.Containment = containment;

         this.Validate(defaultValue);
         _defaultValue = defaultValue;
      }
      #endregion Constructors

      #region Properties
      /// <summary>
      /// Gets the context that defines the quality.</summary>
      public IContextWithShortcut<Guid> Context
      {
         get { return _context; }
         protected set
         {
            value.ValidateNonNullArgument("Context");
            _context = value;
         }
      }

      /// <summary>
      /// Gets the context that defines the quality.</summary>
      IContext<Guid> IHaveContext<Guid>.Context { get { return this.Context; } }

      /// <summary>
      /// Gets the default value for the quality.</summary>
      public virtual T DefaultValue { get { return _defaultValue; } }

      /// <summary>
      /// Gets the containment property.</summary>
      public IContainment<T> Containment
      {
         get { return _containment; }
         private set
         {
            value.ValidateNonNullArgument("Containment");
            _containment = value;
         }
      }
      #endregion Properties

      #region Methods
      /// <summary>
      /// Checks if the value is contained by the containment..</summary>
      /// <param name="value">the value to check</param>
      /// <returns></returns>
      public virtual bool Contains(T value)
      {
         return this.Containment.Contains(value);
      }

      /// <summary>
      /// Checks if the value is okay.</summary>
      /// <param name="value">the value to check.</param>
      /// <exception cref="ValidationMultiException">The value is not valid.</exception>
      public virtual void Validate(T value)
      {
         // Throws if the value lies outside the containment.
         value.ValidateArgument(this.Containment, "value");
      }

      /// <summary>
      /// This method creates a clone of this context with <paramref name="context"/> as the new context.</summary>
      /// <param name="context">The base context.</param>
      /// <returns>A mirror context</returns>
      public IQuality<T> ForContext(IContextWithShortcut<Guid> context)
      {
         // This is a shallow copy, so the base context, containment and default value are shared
         // with the original. The id comes from the base context, so the clone keeps the
         // original's id.
         Quality<T> clone = this.MemberwiseClone() as Quality<T>;
         clone.Context = context;
         return clone;
      }
      #endregion Methods
   }
}
