/*
 * Hosts the views onto one scene. It exposes the scene manager, the scene root, the render
 * windows, the working plane and cursor state, and relays viewer input. Input arrives through the
 * On... methods, and most of them have a matching event. The Observers list holds
 * IObserver<ISceneViewerHost<V>> entries, the interface that scene node factories implement. The
 * host is IDisposable and also declares a Disposed event.
 */
using System;
using System.ComponentModel;

using LorsaRa.Common;
using LorsaRa.Common.Collections;
using LorsaRa.Common.Events;
using LorsaRa.Common.MVVM;
using LorsaRa.Math.LinearAlgebra;
using LorsaRa.Math.LinearAlgebra.Geometry;
using LorsaRa.Modelling.Scene.Nodes;

namespace LorsaRa.Modelling.Scene
{
    public interface ISceneViewerHost<V>: INotifyPropertyChanged, IDisposable
        where V: struct, IVector<V, double>
    {
        // Events
        event PropertyChangedEventHandler           PropertyChanging;
        event EventHandler<ValueEventArgs<
                                    RenderWindow<V>>> RenderWindowAdded;
        event EventHandler<ValueEventArgs<
                                    RenderWindow<V>>> RenderWindowRemoved;
        // Viewer Events
        event EventHandler                          SceneViewerMouseLeftButtonDoubleClick;
        event EventHandler                          SceneViewerMouseLeftButtonDown;
        event EventHandler                          SceneViewerMouseLeftButtonUp;
        event EventHandler                          SceneViewerMouseRightButtonDown;
        event EventHandler                          SceneViewerMouseRightButtonUp;
        event EventHandler                          SceneViewerMouseMiddleButtonDown;
        event EventHandler                          SceneViewerMouseMiddleButtonUp;
        event EventHandler                          SceneViewerMouseEnter;
        event EventHandler                          SceneViewerMouseLeave;
        /// <summary>
        /// Carries an int that matches the parameter of OnSceneViewerMouseWheel.
        /// </summary>
        event EventHandler<ValueEventArgs<int>>     SceneViewerMouseWheel;
        event EventHandler<ValueEventArgs<MVVMKey>> SceneViewerKeyDown;
        event EventHandler<ValueEventArgs<MVVMKey>> SceneViewerKeyUp;
        event EventHandler                          InvalidateMeasure;
        event EventHandler                          Disposed;

        // Properties
        NotifyChangeList<LorsaRa.Common.IObserver<
                                ISceneViewerHost<V>>>   Observers               { get; }
        ISceneManager<V>                                SceneManager            { get; }
        RenderWindow<V>                                 CurrentRenderWindow     { get; }
        RenderWindow<V>[]                               RenderWindows           { get; }
        /// <summary>
        /// SnapNode and CursorNode are typed with Vector2 whatever V is, unlike Scene, which uses
        /// the host's own vector type.
        /// </summary>
        ISceneNode<Vector2>                             SnapNode                { get; set; }
        ISceneNode<Vector2>                             CursorNode              { get; set; }
        WorkingPlane<V>                                 WorkingPlane            { get; set; }
        /// <summary>
        /// The cursor is kept in two spaces. World space uses V and comes with a normal. Viewport
        /// space uses Vector2, with one value that excludes snapping and one that does not.
        /// </summary>
        V                                               CursorPositionInWorld   { get; set; }
        V                                               CursorPositionNormal    { get; set; }
        Vector2                                         CursorPositionOnViewportWithoutSnap { get; set; }
        Vector2                                         CursorPositionOnViewport { get; set; }
        ContentViewMode                                 ContentViewMode         { get; set; }
        ISceneNode<V>                                   Scene                   { get; set; }

        /// <summary>
        /// Creating a render window and adding it are separate members. Adding and removing pair
        /// with the RenderWindowAdded and RenderWindowRemoved events.
        /// </summary>
        RenderWindow<V>     CreateRenderWindow();
        void                AddRenderWindow(RenderWindow<V> renderWindow);
        void                RemoveRenderWindow(RenderWindow<V> renderWindow);
        void                EnsureAutoZoomSizeAll(RenderWindow<V> renderWindow);

        // Mouse controls 
        void                OnSceneViewerMouseLeftButtonDoubleClick();
        /// <summary>
        /// The three Click methods have no matching event, unlike the double click and the Down and
        /// Up methods.
        /// </summary>
        void                OnSceneViewerMouseLeftButtonClick();
        void                OnSceneViewerMouseRightButtonClick();
        void                OnSceneViewerMouseMiddleButtonClick();
        void                OnSceneViewerMouseLeftButtonDown();
        void                OnSceneViewerMouseLeftButtonUp();
        void                OnSceneViewerMouseRightButtonDown();
        void                OnSceneViewerMouseRightButtonUp();
        void                OnSceneViewerMouseMiddleButtonDown();
        void                OnSceneViewerMouseMiddleButtonUp();
        void                OnSceneViewerMouseWheel(int delta);
        void                OnSceneViewerMouseEnter();
        void                OnSceneViewerMouseLeave();
        void                OnSceneViewerKeyDown(MVVMKey key);
        void                OnSceneViewerKeyUp(MVVMKey key);
    }
}
