/*
 * Defines a scene-node appearance bound to another object, which the factories set to the
 * specification's owner. DependsOnObject is mirrored into the scene node's Tag and written
 * alongside the base data. It also decides whether the node is copied when the appearance is
 * cloned.
 */
using LorsaRa.Common.Collections;
using LorsaRa.Common.XML;
using LorsaRa.Math.LinearAlgebra;
using LorsaRa.Modelling;
using LorsaRa.Modelling.Scene.Nodes;
using System;

namespace LorsaRa.Products
{
   public class ProductSceneNodeAppearance<V> : SceneNodeAppearance<V>, Data.IDependantAppearance
      where V : struct, IVector<V, double>
   {
      object _dependsOnObject;

      public ProductSceneNodeAppearance(ISceneNode<V> sceneNode) : base(sceneNode) { }
      public ProductSceneNodeAppearance(ISceneNode<V> sceneNode, IMultiCulture<string> name, object tag)
      : base(sceneNode, name, tag) { }

      public object DependsOnObject
      {
         get { return _dependsOnObject; }
         set
         {
            // Assigning the same reference returns early. With no scene node the Tag is not
            // touched, and only the field is stored.
            if (_dependsOnObject == value)
               return;
            if (SceneNode != null)
               SceneNode.Tag = value;
            _dependsOnObject = value;
         }
      }

      public override void Serialize(ISerializationData data)
      {
         base.Serialize(data);

         data.Add(DependsOnObject, "DependsOnObject", SerializationType.Unknown);
      }

      protected override bool CloneSceneNode
      {
         // The scene node is cloned unless the linked object is a Product that has a
         // specification.
         get { return !(DependsOnObject is Product) || (DependsOnObject as Product).Specification == null; }
      }

      public new class Activator : SceneNodeAppearance<V>.Activator
      {
         public override object CreateObject(IDeserializationData data)
         {
            // The appearance is built from the stored node alone. FillProperties then restores
            // DependsOnObject through its setter, which also updates the node's Tag.
            return new ProductSceneNodeAppearance<V>((ISceneNode<V>)data.GetPropertyValue("SceneNode"));
         }

         public override void FillProperties(IDeserializationData data, object item)
         {
            base.FillProperties(data, item);

            (item as ProductSceneNodeAppearance<V>).DependsOnObject = data.GetPropertyValue("DependsOnObject");
         }
      }
   }
}
