using System;
using System.ComponentModel;
using LorsaRa.Math.LinearAlgebra;
using LorsaRa.Math.LinearAlgebra.Geometry;
using LorsaRa.Common;
using LorsaRa.Common.Events;
using LorsaRa.Common.Collections;
using LorsaRa.Common.Colors;
using LorsaRa.Modelling.Scene.Nodes;
using System.Collections.Generic;
using LorsaRa.Modelling.Scene.Viewers;
using LorsaRa.Common.PropertyDefinitions;

namespace LorsaRa.Modelling.Scene
{
    /// <summary>
    /// The base contract for named items that support property-change notifications and cloning.
    /// </summary>
    public interface ISceneItem :
        System.ICloneable,
        ISuppressChangeNotifications,
        INotifyPropertyChanged,
        IHaveAvailableProperties
    {
        #region Properties

        string Name
        {
            get;
            set;
        }

        /// <summary>
        /// The name used when Name has not been set.
        /// </summary>
        string DefaultName
        {
            get;
        }

        string Description
        {
            get;
            set;
        }

        /// <summary>
        /// A free slot for temporary values attached to the item.
        /// </summary>
        object Tag
        {
            get;
            set;
        }

        #endregion Properties
    }

    public interface ISceneNodeLayer :
        ISceneItem,
        IId<Guid>
    {
        #region Properties

        bool IsVisible
        {
            get; set;
        }

        #endregion Properties
    }

    public enum BoxSelectionMode :
        byte
    {
        None,
        Intersect,
        Overlap,
    }

    /// <summary>
    /// Holds the scene tree, the selection and highlight lists, and the spatial and snap data used
    /// for hit testing.
    /// </summary>
    public interface ISceneManager<V> :
        INotifyPropertyChanged
        where V : struct, IVector<V, Double>
    {
        #region Properties

        ISceneNode<V> Root
        {
            get;
        }

        ISceneNode<V> Scene
        {
            get;
            set;
        }

        INotifyChangeList<ISceneNode<V>> SelectedNodes
        {
            get;
        }

        INotifyChangeList<ISceneNode<V>> HighlightedNodes
        {
            get;
        }

        BoundingVolumeHierarchy<ISceneNode<V>, V> BoundingVolumeHierarchy
        {
            get;
        }

        Dictionary<ISceneNode<V>, SnapData<V>> SnapData
        {
            get;
        }

        /// <summary>
        /// Together with the next two members, this controls where node traversal starts and stops,
        /// and whether a parent is used in place of a child.
        /// </summary>
        Predicate<ISceneNode<V>> NodeTranversalStartPredicate
        {
            get; set;
        }

        Predicate<ISceneNode<V>> NodeTranversalEndPredicate
        {
            get; set;
        }

        Func<ISceneNode<V>, ISceneNode<V>, Boolean> NodeTranversalUseParentPredicate
        {
            get; set;
        }

        /// <summary>
        /// True while a SuppressBVHRegeneration scope is open.
        /// </summary>
        bool IsBVHRegenerationSuppressed
        {
            get;
        }

        /// <summary>
        /// Gets the nodes that has to be snapped to.
        /// 
        /// This can be used, if nodes can't be inserted manually into the SnapData or BVH, because lazy evaluation is needed.
        /// </summary>
        IEnumerable<ISceneNode<V>> RootSnapNodes
        {
            // Use this when nodes can't be added to the snap data or the hierarchy up front.
            get;
        }

        #endregion Properties

        #region Methods

        void AddRootSnapNode(ISceneNode<V> sceneNode);

        /// <summary>
        /// Rebuilds the hierarchy only if a rebuild was put off during suppression.
        /// </summary>
        void RegenerateBVHIfSuppressed();

        void RemoveSnapNode(ISceneNode<V> sceneNode);

        /// <summary>
        /// Disposing the returned object ends the suppression. Use it to batch many scene changes
        /// into a single rebuild.
        /// </summary>
        IDisposable SuppressBVHRegeneration();

        void RemoveAllSnapLines();

        #endregion Methods
    }

    public interface ISceneEditorHost<V> :
        ISceneViewerHost<V>,
        INotifyPropertyChanged, IDisposable
        where V : struct, IVector<V, Double>
    {
        #region Properties

        ModellingHelper<V> ModellingHelper
        {
            get;
        }

        #endregion Properties
    }

    public enum CameraView : byte
    {
        /// <summary>
        /// Looks in the positive z-axis
        /// </summary>
        Front,

        /// <summary>
        /// Looks in the negative z-axis
        /// </summary>
        Back,

        /// <summary>
        /// Looks in the negative x-axis
        /// </summary>
        Left,

        /// <summary>
        /// Looks in the positive x-axis
        /// </summary>
        Right,

        /// <summary>
        /// Looks in the negative y-axis
        /// </summary>
        Top,

        /// <summary>
        /// Looks in the positive y-axis
        /// </summary>
        Bottom,
    }

    public enum ContentViewMode : byte
    {
        /// <summary>
        /// The view does not zoom or resize its content.
        /// </summary>
        AutoSize,

        /// <summary>
        /// The view zooms to its content.
        /// </summary>
        AutoZoom,

        /// <summary>
        /// The view does not resize or zoom on its content, the scene comparison will be made in screen space and not in the scene space, therefore you have to convert it into scene space
        /// </summary>
        Manual
    }

    #region Host

    /// <summary>
    /// Defines a host for a render window.
    /// </summary>
    public interface IRenderWindowHost :
        INotifyPropertyChanged
    {
        #region Properties

        /// <summary>
        /// Indicates if the Host is ready.
        /// </summary>
        Boolean IsReady
        {
            get;
        }

        /// <summary>
        /// Indicates that the window will be rendered again.
        /// </summary>
        Boolean NeedsRedraw
        {
            get;
            set;
        }

        Size2 Size
        {
            get;
        }

        /// <summary>
        /// Check this before using Size or AspectRatio, because a host without a size has no
        /// meaningful ratio.
        /// </summary>
        bool HasSize
        {
            get;
        }

        Double AspectRatio
        {
            get;
        }

        IColor BackgroundColor
        {
            get;
            set;
        }

        double DPI
        {
            get;
            set;
        }

        bool RenderingEnabled
        {
            get;
            set;
        }

        bool CanBeAsync
        {
            get;
            set;
        }

        #endregion Properties

        #region Methods

        void AddSceneViewer(ISceneViewer sceneViewer);
        void RemoveSceneViewer(ISceneViewer sceneViewer);

        #endregion Methods

        #region Events

        event EventHandler BeforeRendering;
        event EventHandler AfterRendering;

        event EventHandler RenderWindowMouseEnter;

        event EventHandler Rendering;
        event EventHandler RenderingDone;

        #endregion Events
    }

    #endregion Host
}
