/*
 * Declares the scene graph node and camera contracts. Each node has a parent and children, a
 * layer, its own visibility and enablement plus read-only structure-wide forms, and a local
 * transformation with inverse and global forms. Nodes also expose bounding boxes. ICameraNode adds
 * a view transformation, a projection and viewport size that depend on the aspect ratio, and a
 * Zoom that fits a bounding box with padding.
 */
using System;

using LorsaRa.Common;
using LorsaRa.Common.Collections;
using LorsaRa.Common.PropertyDefinitions;
using LorsaRa.Common.MVVM;
using LorsaRa.Math;
using LorsaRa.Math.LinearAlgebra;
using LorsaRa.Math.LinearAlgebra.Geometry;
using LorsaRa.Modelling.Scene.Nodes;
using LorsaRa.Modelling.Scene.Viewers;
using LorsaRa.Modelling.Scene.Views;
using LorsaRa.Modelling.Scene;
using LorsaRa.Common.Events;

namespace LorsaRa.Modelling.Scene.Nodes
{
    public interface ISceneNode<V>: ISceneItem, ICloneable,
                                    ISuppressChangeNotifications,
                                    IParentWritable<ISceneNode<V>>, 
                                    IChildren<ISceneNode<V>>,
                                    IEnableableWritable,
                                    IHaveBoundingRegion<V>, IHaveDynamicProperties,
                                    ITransformable<V>
        where V: struct, IVector<V, double>
    {
        ISceneNodeLayer                 Layer                   { get; set; }
        bool                            HasTransformation       { get; }
        ITransformation<V, double>      Transformation          { get; set; }
        ITransformation<V, double>      InverseTransformation   { get; }
        /// <summary>
        /// Only Transformation is settable. The inverse and global forms are get-only.
        /// </summary>
        ITransformation<V, double>      GlobalTransformation    { get; }
        ITransformation<V, double>      InverseGlobalTransformation { get; }
        IBoundingBox<V>                 GlobalBoundingBox       { get; }
        IBoundingBox<V>                 VisibleGlobalBoundingBox { get; }
        bool                            HasChildren             { get; }
        INotifyChangeList<ISceneNode<V>> Children               { get; }
        bool                            IsVisible               { get; set; }
        /// <summary>
        /// IsVisible is the node's own settable flag, whereas IsVisibleInStructure and
        /// IsEnabledInStructure are read-only.
        /// </summary>
        bool                            IsVisibleInStructure    { get; }
        bool                            IsEnabledInStructure    { get; }

        void                            InvalidateCachedValues();
        /// <summary>
        /// min and max are passed by ref, so the caller supplies the starting corners and one pair
        /// can collect several nodes. onlyEnabled and onlyVisible choose which nodes are taken into
        /// account, and transformation is the space the box is built in.
        /// </summary>
        void                            GrowBoundingBox(ref V min, ref V max,
                                            bool                        onlyEnabled,
                                            bool                        onlyVisible,
                                            ITransformation<V, double>  transformation);
        /// <summary>
        /// Unlike GrowBoundingBox, this takes no enabled or visible filters.
        /// </summary>
        void                            GrowBoundingBoxByThisNode(ref V min, ref V max,
                                            ITransformation<V, double>  transformation);
        /// <summary>
        /// Adds a context argument next to the parameterless Clone of ICloneable.
        /// </summary>
        object                          Clone(object context);
    }

    public interface ICameraNode<V>: ISceneNode<V>, IHaveBoundingRegion<V>,
                                     ITransformable<V>
        where V: struct, IVector<V, double>
    {
        ITransformation<V, double>      View                    { get; }

        /// <summary>
        /// Projection is a method rather than a property because it takes the aspect ratio, as
        /// GetViewportSize does.
        /// </summary>
        ITransformation<V, double>      Projection(double aspectRatio);
        void                            Zoom(IBoundingBox<V>    bounding,
                                             V                  padding,
                                             SizeModes3D        mode,
                                             double             aspectRatio);
        Size2                           GetViewportSize(double  aspectRatio);
    }
}
