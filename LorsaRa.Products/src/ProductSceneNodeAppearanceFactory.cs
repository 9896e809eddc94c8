/*
 * Provides factories that build product appearances for a required Specification. CreateObject
 * wraps the node from CreateNode with the factory's AppearanceTag and links it to the
 * specification's owner. Find locates an existing appearance with the same tag.
 * SchemaSymbolFactory applies this to 2D schema symbols and gives them a default name.
 */
using LorsaRa.Common;
using LorsaRa.Common.Collections;
using LorsaRa.Common.Factories;
using LorsaRa.Math.LinearAlgebra;
using LorsaRa.Modelling;
using LorsaRa.Modelling.Scene.Nodes;
using LorsaRa.Products.Specifications;

namespace LorsaRa.Products
{
   public abstract class ProductSceneNodeAppearanceFactory<V> : SceneNodeAppearanceFactory<V>, IProductAppearanceFactory
      where V : struct, IVector<V, double>
   {
      readonly Specification _specification;

      public ProductSceneNodeAppearanceFactory(string name, Specification specification)
         : base(name)
      {
         // Rejecting null here lets CreateObject read Specification.Owner without a check.
         ValidationHelper.ValidateNonNullArgument(specification, "Specification");

         _specification = specification;
      }

      public Specification Specification
      {
         get { return _specification; }
      }

      public override SceneNodeAppearance<V> CreateObject()
      {
         return new ProductSceneNodeAppearance<V>(CreateNode(), null, this.AppearanceTag) { DependsOnObject = Specification.Owner };
      }

      public int Find(System.Collections.Generic.IList<Data.IAppearance> appearances)
      {
         // Tags are compared as strings with ==, so equal text matches. The result is the index of
         // the first match, or -1 if there is none.
         string tag = (string)AppearanceTag;
         for (int i = 0; i < appearances.Count; i++)
            if ((string)appearances[i].Tag == tag)
               return i;
         return -1;
      }
   }

   public abstract class SchemaSymbolFactory : ProductSceneNodeAppearanceFactory<Vector2>
   {

      public SchemaSymbolFactory(Specification specification)
         : base("SchemaSymbol", specification)
      {
         this.AppearanceTag = "AppearanceTag_SchemaSymbol";
      }

      public override SceneNodeAppearance<Vector2> CreateObject()
      {
         return new ProductSceneNodeAppearance<Vector2>(CreateNode(), CreateDefaultAppearanceName(),
            AppearanceTag) { DependsOnObject = Specification.Owner };
      }

      /// <summary>
      /// Virtual so that subclasses can supply a different default name for the symbol.
      /// </summary>
      protected virtual IMultiCulture<string> CreateDefaultAppearanceName()
      {
         return new Common.Collections.ResourceValue<string>("AppearanceSchemaSymbol");
      }
   }
}
