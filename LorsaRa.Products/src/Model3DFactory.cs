/*
 * Builds 3D-model product appearances. CreateObject wraps the node from CreateNode in a
 * ProductSceneNodeAppearance linked to the specification's owner. If dimensions are enabled and a
 * node exists, it then passes the node to AddDimensionsData, which does nothing unless a subclass
 * overrides it.
 */
using LorsaRa.Common;
using LorsaRa.Common.Collections;
using LorsaRa.Math.LinearAlgebra;
using LorsaRa.Modelling;
using LorsaRa.Modelling.Scene.Nodes;
using LorsaRa.Products.Specifications;

namespace LorsaRa.Products
{
   public abstract class Model3DFactory : ProductSceneNodeAppearanceFactory<Vector3>
   {
      readonly bool _addDimensions;

      public Model3DFactory(Specification specification, bool addDimensions = true)
         : base("Model3D", specification)
      {
         this.AppearanceTag = "AppearanceTag_3DModel";
         _addDimensions = addDimensions;
      }

      public override SceneNodeAppearance<Vector3> CreateObject()
      {
         ProductSceneNodeAppearance<Vector3> result = new ProductSceneNodeAppearance<Vector3>(CreateNode(),
            new ResourceValue<string>("AppearanceModel3D"), AppearanceTag) { DependsOnObject = Specification.Owner };

         // A null scene node skips the hook, so overrides never receive null.
         if (_addDimensions && result.SceneNode != null)
            AddDimensionsData(result.SceneNode);

         return result;
      }

      /// <summary>
      /// Empty by default. Subclasses override it to attach dimension data to the freshly created
      /// node.
      /// </summary>
      public virtual void AddDimensionsData(ISceneNode<Vector3> sceneNode) { }
   }
}
