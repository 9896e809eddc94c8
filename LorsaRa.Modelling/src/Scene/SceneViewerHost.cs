/*
 * Hosts one scene for one or more render windows and keeps a 2D cursor overlay in step with
 * whichever window is current, generic over the vector type V. Each added window shares the host's
 * 3D scene manager but gets its own fresh 2D scene manager. The cursor and snap nodes live in the
 * current window's 2D scene and move to another window when the current one changes, which happens
 * on mouse enter, on addition and when the current window is removed. The cursor position setters
 * map viewport coordinates to 2D world coordinates through the current window's ViewportToWorld
 * and reposition those nodes. Scene changes, window additions and host size changes all funnel
 * into EnsureAutoZoomSizeAll, which applies ContentViewMode, while mouse and key input arrives
 * through the public On... methods and is re-raised as events.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

using LorsaRa.Common;
using LorsaRa.Common.Collections;
using LorsaRa.Common.Colors;
using LorsaRa.Common.Events;
using LorsaRa.Common.MVVM;
using LorsaRa.Math.LinearAlgebra;
using LorsaRa.Math.LinearAlgebra.Geometry;
using LorsaRa.Math.LinearAlgebra.Geometry.D2;
using LorsaRa.Modelling.Materials;
using LorsaRa.Modelling.Scene.Materials;
using LorsaRa.Modelling.Scene.Nodes;
using D2Nodes = LorsaRa.Modelling.Scene.Nodes.D2;
using D2 = LorsaRa.Modelling.Scene.D2;


namespace LorsaRa.Modelling.Scene
{
    /// <summary>
    /// テンプレート クラス V は 2 または 3 を指定します。
    /// </summary>
    /// <typeparam name="V">テンプレート クラス V は 2 または 3 を指定します。</typeparam>
    public abstract class SceneViewerHost<V> : DynamicProperties, ISceneViewerHost<V> where V : struct, IVector<V, double>
    {
        //-------------------------------------------------------------------------
        // フィールド
        //-------------------------------------------------------------------------

        /// <summary> コンテンツ表示方法 </summary>
        private ContentViewMode _contentViewMode;
        /// <summary> シーンのルート ノード </summary>
        private ISceneNode<V> _scene;
        /// <summary> シーン マネージャー </summary>
        private ISceneManager<V> _sceneManager;
        /// <summary> レンダー ウィンドウ配列 </summary>
        private RenderWindow<V>[] _renderWindows;
        /// <summary> 現在のレンダー ウィンドウ </summary>
        private RenderWindow<V> _currentRenderWindow;
        /// <summary> オブザーバーのリスト </summary>
        private NotifyChangeList<LorsaRa.Common.IObserver<ISceneViewerHost<V>>> _observers;
        /// <summary> カーソルのシーン ノード </summary>
        private ISceneNode<Vector2> _cursorNode;
        /// <summary> スナップノードのシーン ノード </summary>
        private ISceneNode<Vector2> _snapNode;
        /// <summary> ビューポート上のカーソル座標 </summary>
        private Vector2 _cursorPositionOnViewport;
        /// <summary> ビューポート上のカーソル座標（スナップ無しの生座標） </summary>
        private Vector2 _cursorPositionOnViewportWithoutSnap;
        /// <summary> 作業面 </summary>
        private WorkingPlane<V> _workingPlane;
        /// <summary> ワールドのカーソル座標 </summary>
        private V _cursorPositionInWorld;
        /// <summary> ワールドのカーソル座標の法線ベクトル </summary>
        private V _cursorPositionNormal;
        /// <summary> 浮動小数点誤差の許容値 </summary>
        private const double _tolerance = 1E-12;

        //-------------------------------------------------------------------------
        // 抽象メソッド
        //-------------------------------------------------------------------------

        /// <summary>
        /// 作業面を生成します。
        /// </summary>
        /// <returns>作業面</returns>
        protected abstract WorkingPlane<V> CreateDefaultWorkingPlane();

        //-------------------------------------------------------------------------
        // コンストラクタ
        //-------------------------------------------------------------------------

        /// <summary>
        /// 初期化子
        /// </summary>
        /// <param name="sceneManager">シーン マネージャー</param>
        public SceneViewerHost(ISceneManager<V> sceneManager)
        {
            // The scene manager is checked before anything else because the WorkingPlane setter
            // called below dereferences SceneManager.Root.
            ValidationHelper.ValidateNonNullArgument(sceneManager, "sceneManager");

            // パブリック プロパティ初期値
            _sceneManager = sceneManager;
            _contentViewMode = ContentViewMode.Manual;
            // Starting from an empty array rather than null lets every loop over _renderWindows,
            // and the Contains and IndexOf checks, run without null tests.
            _renderWindows = new RenderWindow<V>[0];
            _observers = new NotifyChangeList<LorsaRa.Common.IObserver<ISceneViewerHost<V>>>(false);

            // Order matters: _sceneManager must already be assigned because the WorkingPlane
            // setter adds the plane to SceneManager.Root, and on this first call _workingPlane is
            // still null, so nothing is removed. Both factory calls run before any derived
            // constructor body, so overrides cannot rely on fields a subclass sets in its own
            // constructor.
            this.WorkingPlane = CreateDefaultWorkingPlane();
            // No render window exists yet, so the CursorNode setter finds no 2D scene and
            // CursorNodeOffset returns the raw position unchanged. The node is therefore placed at
            // the default raw cursor position and is attached to a scene only once AddRenderWindow
            // makes a window current.
            CursorNode = CreateDefaultCursorNode();
        }

        //-------------------------------------------------------------------------
        // パブリック イベント
        //-------------------------------------------------------------------------

        /// <summary>
        /// プロパティ変更直前通知イベント
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanging;

        /// <summary>
        /// レンダー ウィンドウ追加通知イベント
        /// </summary>
        public event EventHandler<ValueEventArgs<RenderWindow<V>>> RenderWindowAdded;
        /// <summary>
        /// レンダー ウィンドウ削除通知イベント
        /// </summary>
        public event EventHandler<ValueEventArgs<RenderWindow<V>>> RenderWindowRemoved;

        /// <summary>
        /// シーン ビューアー マウスダブル クリック通知イベント
        /// </summary>
        public event EventHandler SceneViewerMouseLeftButtonDoubleClick;
        /// <summary>
        /// シーン ビューアー左ボタン押下通知イベント
        /// </summary>
        public event EventHandler SceneViewerMouseLeftButtonDown;
        /// <summary>
        /// シーン ビューアー左ボタン開放通知イベント
        /// </summary>
        public event EventHandler SceneViewerMouseLeftButtonUp;
        /// <summary>
        /// シーン ビューアー右ボタン押下通知イベント
        /// </summary>
        public event EventHandler SceneViewerMouseRightButtonDown;
        /// <summary>
        /// シーン ビューアー右ボタン開放通知イベント
        /// </summary>
        public event EventHandler SceneViewerMouseRightButtonUp;
        /// <summary>
        /// シーン ビューアー中ボタン押下通知イベント
        /// </summary>
        public event EventHandler SceneViewerMouseMiddleButtonDown;
        /// <summary>
        /// シーン ビューアー中ボタン開放通知イベント
        /// </summary>
        public event EventHandler SceneViewerMouseMiddleButtonUp;
        /// <summary>
        /// シーン ビューアー マウス進入通知イベント
        /// </summary>
        public event EventHandler SceneViewerMouseEnter;
        /// <summary>
        /// シーン ビューアー マウス脱退通知イベント
        /// </summary>
        public event EventHandler SceneViewerMouseLeave;
        /// <summary>
        /// シーン ビューアー マウスホイール通知イベント
        /// </summary>
        public event EventHandler<ValueEventArgs<int>> SceneViewerMouseWheel;
        /// <summary>
        /// シーン ビューアー キー押下通知イベント
        /// </summary>
        public event EventHandler<ValueEventArgs<MVVMKey>> SceneViewerKeyDown;
        /// <summary>
        /// シーン ビューアー キー開放通知イベント
        /// </summary>
        public event EventHandler<ValueEventArgs<MVVMKey>> SceneViewerKeyUp;
        /// <summary>
        /// サイズ変更への反映通知イベント
        /// </summary>
        public event EventHandler InvalidateMeasure;
        /// <summary>
        /// 破棄されたときに発生するイベントです。
        /// </summary>
        public event EventHandler Disposed;

        //-------------------------------------------------------------------------
        // パブリック メソッド
        //-------------------------------------------------------------------------

        /// <summary>
        /// シーン マネージャーのマウスダブル クリック通知メソッド
        /// </summary>
        public void OnSceneViewerMouseLeftButtonDoubleClick()
        {
            // The input notifications carry no coordinates; listeners get the position separately
            // through the cursor position properties.
            SceneViewerMouseLeftButtonDoubleClick?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// シーン マネージャーのマウスクリック通知メソッド
        /// </summary>
        public void OnSceneViewerMouseLeftButtonClick()
        {
            // A click is turned into a down then an up, both raised synchronously, so subscribers
            // to the separate down and up events see a full press-release pair; there is no
            // dedicated click event.
            OnSceneViewerMouseLeftButtonDown();
            OnSceneViewerMouseLeftButtonUp();
        }

        /// <summary>
        /// シーン マネージャーのマウスクリック通知メソッド
        /// </summary>
        public void OnSceneViewerMouseRightButtonClick()
        {
            // Same down-then-up pairing as the left-button click, using the right-button events.
            OnSceneViewerMouseRightButtonDown();
            OnSceneViewerMouseRightButtonUp();
        }

        /// <summary>
        /// シーン マネージャーのマウスクリック通知メソッド
        /// </summary>
        public void OnSceneViewerMouseMiddleButtonClick()
        {
            // Same down-then-up pairing as the left-button click, using the middle-button events.
            OnSceneViewerMouseMiddleButtonDown();
            OnSceneViewerMouseMiddleButtonUp();
        }

        /// <summary>
        /// シーン マネージャーのマウス左ボタン押下通知メソッド
        /// </summary>
        public void OnSceneViewerMouseLeftButtonDown()
        {
            SceneViewerMouseLeftButtonDown?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// シーン マネージャーのマウス左ボタン開放通知メソッド
        /// </summary>
        public void OnSceneViewerMouseLeftButtonUp()
        {
            SceneViewerMouseLeftButtonUp?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// シーン マネージャーのマウス右ボタン押下通知メソッド
        /// </summary>
        public void OnSceneViewerMouseRightButtonDown()
        {
            SceneViewerMouseRightButtonDown?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// シーン マネージャーのマウス右ボタン開放通知メソッド
        /// </summary>
        public void OnSceneViewerMouseRightButtonUp()
        {
            SceneViewerMouseRightButtonUp?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// シーン マネージャーのマウス中ボタン押下通知メソッド
        /// </summary>
        public void OnSceneViewerMouseMiddleButtonDown()
        {
            SceneViewerMouseMiddleButtonDown?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// シーン マネージャーのマウス中ボタン開放通知メソッド
        /// </summary>
        public void OnSceneViewerMouseMiddleButtonUp()
        {
            SceneViewerMouseMiddleButtonUp?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// シーン マネージャーのマウス進入通知メソッド
        /// </summary>
        public void OnSceneViewerMouseEnter()
        {
            SceneViewerMouseEnter?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// シーン マネージャーのマウス脱退通知メソッド
        /// </summary>
        public void OnSceneViewerMouseLeave()
        {
            SceneViewerMouseLeave?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// シーン マネージャーのマウスホイール通知メソッド
        /// </summary>
        /// <param name="delta">マウスホイールの回転量</param>
        public void OnSceneViewerMouseWheel(int delta)
        {
            // The wheel delta is passed through unchanged, so its sign and scale are whatever the
            // caller supplied.
            SceneViewerMouseWheel?.Invoke(this, new ValueEventArgs<int>(delta));
        }

        /// <summary>
        /// シーン マネージャーのキー押下通知メソッド
        /// </summary>
        /// <param name="key">キー情報</param>
        public void OnSceneViewerKeyDown(MVVMKey key)
        {
            // The key is forwarded as given, wrapped in ValueEventArgs; key up below works the
            // same way.
            SceneViewerKeyDown?.Invoke(this, new ValueEventArgs<MVVMKey>(key));
        }

        /// <summary>
        /// シーン マネージャーのキー開放通知メソッド
        /// </summary>
        /// <param name="key">キー情報</param>
        public void OnSceneViewerKeyUp(MVVMKey key)
        {
            SceneViewerKeyUp?.Invoke(this, new ValueEventArgs<MVVMKey>(key));
        }

        //-------------------------------------------------------------------------
        // パブリック プロパティ
        //-------------------------------------------------------------------------

        /// <summary>
        /// シーンのルート ノードを取得または設定します。
        /// </summary>
        public ISceneNode<V> Scene
        {
            get { return _scene; }
            // The change test is by reference, so assigning a different but equal node still
            // counts as a change. The name "Scene" must match the check in DoOnPropertyChanged,
            // which pushes the new root into the scene manager and re-fits every window.
            set { SetValue("Scene", !ReferenceEquals(_scene, value), value, ref _scene); }
        }

        /// <summary>
        /// 作業面を取得または設定します。
        /// </summary>
        public WorkingPlane<V> WorkingPlane
        {
            get { return _workingPlane; }
            set
            {
                // Null is rejected because the plane is expected to exist as a child of
                // SceneManager.Root at all times after construction.
                ValidationHelper.ValidateNonNullArgument(value, "WorkingPlane");
                if (ReferenceEquals(value, _workingPlane))
                {
                    return;   // 同じなので何もしない
                }

                if (_workingPlane != null)
                {
                    // Removing the old plane before storing the new one keeps a single working
                    // plane among the root's children.
                    SceneManager.Root.Children.Remove(_workingPlane);   // ルートから削除
                }

                // WorkingPlaneを設定（値を設定 → PropertyChangedイベント発生 → 値の保存）
                SetValue("WorkingPlane", value, _workingPlane, v => _workingPlane = v, true);

                // The new plane is attached only after the change has been stored. On the
                // constructor's first call, storing the value and this add are the only steps that
                // run.
                SceneManager.Root.Children.Add(value);   // ルートに追加
            }
        }

        /// <summary>
        /// シーン マネージャーを取得します。
        /// </summary>
        public ISceneManager<V> SceneManager
        {
            get { return _sceneManager; }
        }

        /// <summary>
        /// 現在のレンダー ウィンドウを取得または設定します。
        /// </summary>
        public RenderWindow<V> CurrentRenderWindow
        {
            get { return _currentRenderWindow; }
            protected set
            {
                // Assigning the current window again neither moves the overlay nodes nor raises a
                // notification.
                if (ReferenceEquals(_currentRenderWindow, value))
                {
                    return;
                }

                // The previous window is kept so the change notification can report it as the old
                // value.
                RenderWindow<V> oldWindow = _currentRenderWindow;

                // 現在更新中のレンダー ウィンドウに登録していたノードはシーンから削除
                if (_currentRenderWindow != null)
                {
                    // Any link in this chain may be null, for example a window whose 2D viewer has
                    // no scene manager, and then nothing is detached.
                    ISceneNode<Vector2> scene = _currentRenderWindow?.SceneViewer2D?.SceneManager?.Scene;
                    if (scene != null)
                    {
                        if (CursorNode != null)
                        {
                            scene.Children.Remove(CursorNode);
                        }
                        if (SnapNode != null)
                        {
                            scene.Children.Remove(SnapNode);
                        }
                    }
                }

                // The field is stored between the detach and the attach, so both steps use the
                // right window. As a result, the cursor and snap nodes sit in only one window's 2D
                // scene at a time.
                _currentRenderWindow = value;

                // 次に更新対象とするレンダー ウィンドウに向けて登録
                if (_currentRenderWindow != null)
                {
                    // Reattached nodes keep their last Transformation; it is recomputed for the
                    // new window's viewport only when a cursor position is next set.
                    ISceneNode<Vector2> scene = _currentRenderWindow?.SceneViewer2D?.SceneManager?.Scene;
                    if (scene != null)
                    {
                        if (CursorNode != null)
                        {
                            scene.Children.Add(CursorNode);
                        }
                        if (SnapNode != null)
                        {
                            scene.Children.Add(SnapNode);
                        }
                    }
                }

                // The notification is raised after the nodes have moved. Its new value is null
                // when the last window was removed, and its old value is null when the first
                // window is added.
                OnPropertyChanged(new LorsaRa.Common.Events.PropertyChangedEventArgs("CurrentRenderWindow", value, oldWindow));
            }
        }

        /// <summary>
        /// レンダ リング対象の RenderWindow のコレクションを取得します。
        /// </summary>
        public RenderWindow<V>[] RenderWindows
        {
            get { return _renderWindows; }
        }

        /// <summary>
        /// ビューポート上のカーソルの座標を取得または設定します。
        /// </summary>
        public Vector2 CursorPositionOnViewport
        {
            get { return _cursorPositionOnViewport; }
            set
            {
                // A change within _tolerance (1E-12), as judged by VectorEqual, is ignored, so
                // sub-tolerance jitter raises no notifications and does not move the snap node.
                if (LorsaRa.Math.LinearAlgebra.Helper.VectorEqual(value, _cursorPositionOnViewport, _tolerance))
                {
                    return;
                }

                // サスペンドすると処理が抜けてしまうので処理止める
                LorsaRa.Common.Events.PropertyChangedEventArgs e = NotifyPropertyChange.Pool.Rent("CursorPositionOnViewport", value, _cursorPositionOnViewport);

                // プロパティ変更直前通知イベント
                if (PropertyChanging != null && !this.SuppressingChangeNotifications)
                {
                    // The pooled args e serve both the changing and the changed notification and
                    // go back to the pool at the end of the setter, so handlers must not keep
                    // them. PropertyChanging is skipped while SuppressingChangeNotifications is
                    // set.
                    PropertyChanging.Invoke(this, e);
                }

                // The value is stored before the snap node moves and before the changed
                // notification, so handlers read the new position.
                _cursorPositionOnViewport = value;

                // スナップノードの移動
                if (SnapNode != null)
                {
                    // The snapped position drives SnapNode, while the raw position drives
                    // CursorNode. CursorNodeOffset maps the viewport point into the current
                    // window's 2D world, so the translation is in world units.
                    SnapNode.Transformation = MatrixD2.Translation(CursorNodeOffset(value));
                }

                OnOnPropertyChangedWithArgs(e);
                // Recycled only after the changed notification has returned, so every handler sees
                // valid args during its call.
                NotifyPropertyChange.Pool.Recycle(e);
            }
        }

        /// <summary>
        /// ビューポート上のカーソルの座標（生座標）を取得または設定します。
        /// </summary>
        public Vector2 CursorPositionOnViewportWithoutSnap
        {
            get { return _cursorPositionOnViewportWithoutSnap; }
            set
            {
                // Same tolerance test as the snapped position, applied to the raw, unsnapped
                // coordinates.
                if (LorsaRa.Math.LinearAlgebra.Helper.VectorEqual(value, _cursorPositionOnViewportWithoutSnap, _tolerance))
                {
                    return;
                }

                // サスペンドすると処理が抜けてしまうので処理止める
                LorsaRa.Common.Events.PropertyChangedEventArgs e = NotifyPropertyChange.Pool.Rent("CursorPositionOnViewportWithoutSnap", value, _cursorPositionOnViewportWithoutSnap);

                // プロパティ変更直前通知イベント
                if (PropertyChanging != null && !this.SuppressingChangeNotifications)
                {
                    // Same pooled-args pattern as CursorPositionOnViewport, with the changing
                    // notification skipped while notifications are suppressed.
                    PropertyChanging.Invoke(this, e);
                }

                _cursorPositionOnViewportWithoutSnap = value;

                // カーソルノードの移動
                if (CursorNode != null)
                {
                    // Because the cursor cross follows the raw position and the snap marker
                    // follows the snapped one, the two can sit apart whenever snapping shifts the
                    // point.
                    CursorNode.Transformation = MatrixD2.Translation(CursorNodeOffset(value));
                }

                OnOnPropertyChangedWithArgs(e);
                // Returned to the pool only after the changed notification has completed.
                NotifyPropertyChange.Pool.Recycle(e);
            }
        }

        /// <summary>
        /// カーソル座標をワールドの座標で取得または設定します。
        /// </summary>
        public V CursorPositionInWorld
        {
            get { return _cursorPositionInWorld; }
            set
            {
                // The world position uses the same tolerance test, but no node depends on it; it
                // is only stored and announced.
                if (LorsaRa.Math.LinearAlgebra.Helper.VectorEqual(value, _cursorPositionInWorld, _tolerance))
                {
                    return;
                }

                // サスペンドすると処理が抜けてしまうので処理止める
                LorsaRa.Common.Events.PropertyChangedEventArgs e = NotifyPropertyChange.Pool.Rent("CursorPositionInWorld", value, _cursorPositionInWorld);

                // プロパティ変更直前通知イベント
                if (PropertyChanging != null && !this.SuppressingChangeNotifications)
                {
                    // Unlike the viewport setters, nothing moves here between the changing and the
                    // changed notification.
                    PropertyChanging.Invoke(this, e);
                }

                _cursorPositionInWorld = value;

                OnOnPropertyChangedWithArgs(e);
                // Recycled after notification, like the other pooled setters.
                NotifyPropertyChange.Pool.Recycle(e);
            }
        }

        /// <summary>
        /// カーソル座標の法線ベクトルを取得します。
        /// </summary>
        public V CursorPositionNormal
        {
            get { return _cursorPositionNormal; }
            // Unlike the three position setters, the normal goes through SetValue, with the change
            // test done by VectorEqual within _tolerance.
            set { SetValue(nameof(CursorPositionNormal), !LorsaRa.Math.LinearAlgebra.Helper.VectorEqual(value, _cursorPositionNormal, _tolerance), value, ref _cursorPositionNormal); }
        }

        /// <summary>
        /// カーソルのシーン ノードを取得または設定します。
        /// </summary>
        public ISceneNode<Vector2> CursorNode
        {
            get { return _cursorNode; }
            set
            {
                // The target scene is looked up before anything changes. It is null when there is
                // no current window, and then the node is only stored, positioned and given its
                // cache settings.
                ISceneNode<Vector2> scene = CurrentRenderWindow?.SceneViewer2D?.SceneManager?.Scene;

                // CurrentRenderWindowに対する対応
                if (_cursorNode != null)
                {
                    if (scene != null)
                    {
                        scene.Children.Remove(_cursorNode);     // 古いカーソルノードを除去
                    }
                    // This runs while _cursorNode still refers to the old node, because the helper
                    // reads the field. Calling it after the assignment would re-enable caching on
                    // the new node instead.
                    EnableCursorNodeCacheForGeoemtry();     // 古いカーソルノードのキャッシュを生かしておく
                }

                // Assigning the node that is already set detaches it, re-enables and then disables
                // its caching, and attaches it again, ending in the same state.
                _cursorNode = value;
                if (_cursorNode != null)
                {
                    // 新しいカーソルノードの移動
                    _cursorNode.Transformation = MatrixD2.Translation(CursorNodeOffset(CursorPositionOnViewportWithoutSnap));

                    // 新しいカーソルノードのキャッシュを無効にする
                    foreach (var geometryNode in _cursorNode.ThisAndAllChildren().OfType<IGeometryNode<Vector2>>())
                    {
                        // Caching is switched off for each geometry in the node and all its
                        // descendants, since the cursor moves with every update.
                        // EnableCursorNodeCacheForGeoemtry undoes this when the node is replaced
                        // or the host is disposed.
                        MeshCacheBase.DisableCacheForGeometry(geometryNode.Geometry);
                    }

                    if (scene != null)
                    {
                        scene.Children.Add(_cursorNode);     // 新しいカーソルノードを追加
                    }
                }
            }
        }

        /// <summary>
        /// スナップ座標を可視化するシーンのノードを取得または設定します。
        /// </summary>
        public ISceneNode<Vector2> SnapNode
        {
            get { return _snapNode; }
            set
            {
                // Mirrors the CursorNode setter but does no cache handling, and positions the node
                // from the snapped CursorPositionOnViewport rather than the raw position.
                ISceneNode<Vector2> scene = CurrentRenderWindow?.SceneViewer2D?.SceneManager?.Scene;

                // CurrentRenderWindowに対する対応
                if (_snapNode != null && scene != null)
                {
                    scene.Children.Remove(_snapNode);     // 古いスナップノードを除去
                }

                _snapNode = value;
                if (value != null)
                {
                    // 新しいスナップノードの移動
                    value.Transformation = MatrixD2.Translation(CursorNodeOffset(CursorPositionOnViewport));

                    if (scene != null)
                    {
                        scene.Children.Add(_snapNode);     // 新しいスナップノードを追加
                    }
                }
            }
        }

        /// <summary>
        /// コンテンツの表示方法を取得または設定します。
        /// </summary>
        public ContentViewMode ContentViewMode
        {
            get { return _contentViewMode; }
            // In this class a mode change only reaches OnContentViewModeChanged through
            // DoOnPropertyChanged. Windows pick up the new mode on the next EnsureAutoZoomSizeAll
            // call, which follows a host size change, a scene change or an addition.
            set { SetValue("ContentViewMode", _contentViewMode != value, value, ref _contentViewMode); }
        }

        /// <summary>
        /// オブザーバーのリストを取得します。
        /// </summary>
        public NotifyChangeList<LorsaRa.Common.IObserver<ISceneViewerHost<V>>> Observers
        {
            // The live list is exposed; DoDispose calls UnSubscribe(this) on each entry in it.
            get { return _observers; }
        }

        //-------------------------------------------------------------------------
        // パブリック メソッド
        //-------------------------------------------------------------------------

        /// <summary>
        /// IDisposable で定義されているタスクを実行します。
        /// </summary>
        public virtual void Dispose()
        {
            // サブクラスの一般 Dispose 処理
            DoDispose();

            // Dispose 通知イベント
            Disposed?.Invoke(this, EventArgs.Empty);
        }

        //-------------------------------------------------------------------------

        /// <summary>
        /// レンダー ウィンドウを追加します。
        /// </summary>
        /// <param name="renderWindow">レンダー ウィンドウ</param>
        public void AddRenderWindow(RenderWindow<V> renderWindow)
        {
            // Null and already-added windows are ignored, so adding the same window twice neither
            // duplicates the entry nor subscribes the handlers twice.
            if (renderWindow == null || _renderWindows.Contains(renderWindow))
            {
                return;
            }

            // 配列の非同期回避
            Array.Resize(ref _renderWindows, _renderWindows.Length + 1);
            // Array.Resize allocates a new array and copies the entries, so a caller holding the
            // earlier RenderWindows array keeps an unchanged snapshot; the new window goes last.
            _renderWindows[_renderWindows.Length - 1] = renderWindow;

            // シーン マネージャーを設定
            renderWindow.SceneViewer.SceneManager = this.SceneManager;
            // The 3D viewer shares the host's scene manager, while each window gets its own empty
            // 2D scene. This must happen before the window becomes current, because the
            // CurrentRenderWindow setter attaches the cursor and snap nodes to this 2D scene.
            renderWindow.SceneViewer2D.SceneManager = new D2.SceneManager()
            {
                Scene = new SceneNode<Vector2>(),
            };

            // 本クラスの対応対象となるSceneViewerHostに対してイベントを登録する
            renderWindow.Host.RenderWindowMouseEnter += OnSceneViewerHostMouseEnter;

            // ホストのプロパティ変更
            renderWindow.Host.PropertyChanged += OnRenderWindowHostPropertyChanged;

            // 作業対象をカーソル位置
            CurrentRenderWindow = renderWindow;

            // カメラの幅をレンダー ウィンドウの横幅に合わせて変更する
            Update2DCameraWidth(renderWindow, renderWindow.Host.Size.Width);

            // レンダー ウィンドウの状態に合わせて更新する
            EnsureAutoZoomSizeAll(renderWindow);

            // サブクラスのレンダー ウィンドウ追加イベント
            DoAddRenderWindow(renderWindow);

            // 通知イベントを発生
            if (RenderWindowAdded != null)
            {
                // Raised last, after the subclass hook, so listeners see the window fully wired,
                // current and sized.
                RenderWindowAdded.Invoke(this, new ValueEventArgs<RenderWindow<V>>(renderWindow));
            }
        }

        /// <summary>
        /// レンダー ウィンドウを削除します。
        /// </summary>
        /// <param name="renderWindow">レンダー ウィンドウ</param>
        public void RemoveRenderWindow(RenderWindow<V> renderWindow)
        {
            if (renderWindow == null)
            {
                // A null argument is ignored rather than rejected.
                return;
            }

            // 削除対象を検索
            int index = Array.IndexOf(_renderWindows, renderWindow);
            if (index < 0)
            {
                // An unknown window is ignored, so removing the same window twice has no further
                // effect.
                return;
            }

            // シーン マネージャーを削除
            renderWindow.SceneViewer.SceneManager = null;
            // Both managers are cleared so the removed window no longer renders the host's 3D
            // scene or its own 2D overlay scene.
            renderWindow.SceneViewer2D.SceneManager = null;

            // 配列の非同期回避
            RenderWindow<V>[] newArray = new RenderWindow<V>[_renderWindows.Length - 1];
            int newIndex = 0;
            for (int i = 0; i < _renderWindows.Length; i++)
            {
                if (i != index)
                {
                    // Copies every entry except the removed one, keeping their order. For example,
                    // removing index 1 from [w0, w1, w2] gives [w0, w2] in a fresh array, as in
                    // AddRenderWindow.
                    newArray[newIndex++] = _renderWindows[i];
                }
            }
            _renderWindows = newArray;

            // SceneViewerHostを無効に
            renderWindow.Host.RenderWindowMouseEnter -= OnSceneViewerHostMouseEnter;

            // プロパティ変更
            renderWindow.Host.PropertyChanged -= OnRenderWindowHostPropertyChanged;

            // 作業対象
            if (_currentRenderWindow.Equals(renderWindow))
            {
                // If the removed window was current, the first remaining window becomes current,
                // or null when none are left, and the overlay nodes move with it.
                if (_renderWindows.Length > 0)
                {
                    CurrentRenderWindow = _renderWindows[0];
                }
                else
                {
                    CurrentRenderWindow = null;
                }
            }

            // サブクラスのレンダー ウィンドウ削除イベント
            DoRemoveRenderWindow(renderWindow);

            // 通知イベントを発生
            if (RenderWindowRemoved != null)
            {
                // Raised after the subclass hook, once the window is fully detached.
                RenderWindowRemoved.Invoke(this, new ValueEventArgs<RenderWindow<V>>(renderWindow));
            }
        }

        /// <summary>
        /// レンダー ウィンドウの長さの単位を調整します。
        /// </summary>
        public void EnsureAutoZoomSizeAll(RenderWindow<V> renderWindow)
        {
            if (renderWindow == null)
            {
                return;
            }

            // The host size is read once and used for both the 2D width update and the mode
            // handling.
            Size2 size = renderWindow.Host.Size;

            // 2Dカメラの更新
            Update2DCameraWidth(renderWindow, size.Width);

            // ビューの性質に合わせてカメラの初期化
            switch (this.ContentViewMode)
            {
                case ContentViewMode.AutoSize:
                    // AutoSize only asks listeners to re-measure through InvalidateMeasure,
                    // AutoZoom fits the 3D view to the scene, and Manual leaves the cameras alone
                    // beyond the 2D width update above.
                    InvalidateMeasure?.Invoke(this, EventArgs.Empty);
                    break;

                case ContentViewMode.AutoZoom:
                    AutoZoom(renderWindow);
                    break;

                case ContentViewMode.Manual:
                default:
                    break;
            }
        }

        //-------------------------------------------------------------------------
        // 汎用保護メソッド
        //-------------------------------------------------------------------------

        /// <summary>
        /// IDisposable で定義されているタスクを実行します。
        /// </summary>
        protected virtual void DoDispose()
        {
            // これから消すオブザーバー一覧
            for (int index = _observers.Count - 1; index >= 0; index--)
            {
                // The loop counts down so that an observer removing itself from _observers during
                // UnSubscribe does not shift entries that have not been visited yet.
                _observers[index].UnSubscribe(this);
            }

            // Counting down matters because RemoveRenderWindow replaces _renderWindows with a
            // shorter copy on every pass. Removing the last entry first keeps index - 1 valid in
            // the new array, and RenderWindows is read again on each pass.
            for (int index = RenderWindows.Length - 1; index >= 0; index--)
            {
                RenderWindow<V> renderWindow = RenderWindows[index];
                // The host is captured before removal because it is disposed after the window has
                // been detached.
                IRenderWindowHost host = renderWindow.Host;

                // ウィンドウを削除
                RemoveRenderWindow(renderWindow);

                // 残る可能性のあるオブジェクトを念のため破棄する
                renderWindow.SceneViewer.Camera = null;
                // Cameras and view modes are cleared only after RemoveRenderWindow has detached
                // the window from the host.
                renderWindow.SceneViewer.SceneViewMode = null;
                renderWindow.SceneViewer2D.Camera = null;
                renderWindow.SceneViewer2D.SceneViewMode = null;

                (host as IDisposable)?.Dispose();
            }

            // キャッシュ無効化していた場合元に戻す
            EnableCursorNodeCacheForGeoemtry();
        }

        /// <summary>
        /// カーソル ノードを生成します。
        /// </summary>
        /// <returns>カーソル ノード</returns>
        protected virtual ISceneNode<Vector2> CreateDefaultCursorNode()
        {
            // Builds the default cursor as a red cross: a line-mode surface material and a curve
            // material that share the same mesh parameters.
            var polyMesher = SimpleMesher.FixedCount(25, 1);
            var meshPara = new SurfaceMeshParameters<Vector2>(polyMesher, polyMesher, 100);
            var curveMaterial = new CurveMaterial<Vector2>(1, new ColorBrush(Colors.Red), null, meshPara);
            var surfaceMaterial = new SurfaceMaterial<Vector2>(SurfaceModes.Line, new ColorBrush(Colors.Red), meshPara, curveMaterial);
            // s is the half-length of each arm. The points are (-0.003, 0), (0.003, 0), (0, 0.003)
            // and (0, -0.003); IndexPolyline(0, 1) draws the horizontal arm and (2, 3) the
            // vertical one. The cross is centred on the origin, so translating the node by the
            // cursor offset centres it on the cursor.
            double s = 3 / 1000.0;
            var mesh = new PolylineMesh(new Vector2[] { new Vector2(-s, 0), new Vector2(s, 0), new Vector2(0, s), new Vector2(0, -s) }, new IndexPolyline[] { new IndexPolyline(0, 1), new IndexPolyline(2, 3) });
            // The CursorNode setter later disables caching for this node's geometry.
            return Nodes.Helper.Node2D(mesh, surfaceMaterial);

        }

        /// <summary>
        /// <see cref="ContentViewMode"/>プロパティが変更されたときの通知メソッドです。
        /// </summary>
        /// <param name="oldValue"></param>
        /// <param name="newValue"></param>
        protected virtual void OnContentViewModeChanged(ContentViewMode oldValue, ContentViewMode newValue)
        {
        }

        /// <summary>
        /// 2D カメラの幅を更新します。
        /// </summary>
        /// <param name="renderWindow">レンダー ウィンドウ</param>
        /// <param name="width">幅</param>
        protected void Update2DCameraWidth(RenderWindow<V> renderWindow, double width)
        {
            // Applies only when the 2D camera is a D2Nodes.CameraNode and the width is positive,
            // so a zero width, such as before layout, leaves the camera unchanged. For example, a
            // width of 800 gives a camera width of 800 / MeterToWPFPoint, so doubling the window
            // width doubles the visible 2D width instead of stretching the overlay.
            if (renderWindow.SceneViewer2D.Camera is D2Nodes.CameraNode camNode && width > 0.0)
            {
                camNode.Width = width / LorsaRa.Common.Helper.MeterToWPFPoint;
            }
        }

        /// <summary>
        /// ズーム調整を行います。
        /// </summary>
        protected virtual void AutoZoom(RenderWindow<V> renderWindow)
        {
            //AspectRatio：縦横比
            double aspect = renderWindow.Host.AspectRatio;
            // Fits the 3D viewer's zoom to its scene bounding box, using the host's aspect ratio.
            renderWindow.SceneViewer.Zoom(renderWindow.SceneViewer.SceneBoundingBox, SizeModes3D.Sum, aspect);
        }

        //-------------------------------------------------------------------------
        // 仮想メソッド
        //-------------------------------------------------------------------------

        /// <summary>
        /// レンダー ウィンドウを生成
        /// </summary>
        /// <returns>レンダー ウィンドウ</returns>
        public virtual RenderWindow<V> CreateRenderWindow()
        {
            // The factory receives this host, so the window it builds is tied to this instance; it
            // still has to be passed to AddRenderWindow.
            return RenderWindowFactory<V>.Instance.CreateRenderWindow(this);
        }

        /// <summary>
        /// DoOnPropertyChanged サブクラス拡張メソッド
        /// </summary>
        /// <param name="oldNode">古いシーン</param>
        /// <param name="newNode">新しいシーン</param>
        protected virtual void DoOnSceneChanged(ISceneNode<V> oldNode, ISceneNode<V> newNode)
        {
        }

        /// <summary>
        /// SceneViewerHost 拡張メソッドインターフェース（ビューポート追加）
        /// </summary>
        /// <param name="renderWindow">レンダー ウィンドウ</param>
        protected virtual void DoAddRenderWindow(RenderWindow<V> renderWindow)
        {
        }

        /// <summary>
        /// SceneViewerHost 拡張メソッドインターフェース（ビューポート削除）
        /// </summary>
        /// <param name="renderWindow">レンダー ウィンドウ</param>
        protected virtual void DoRemoveRenderWindow(RenderWindow<V> renderWindow)
        {
        }

        //-------------------------------------------------------------------------
        // パブリック イベント ハンドラ
        //-------------------------------------------------------------------------

        /// <summary>
        /// プロパティ変更通知
        /// </summary>
        /// <param name="propertyName">プロパティ名</param>
        protected override void DoOnPropertyChanged(string propertyName, object newValue = null, object oldValue = null)
        {
            // The base handling runs first, before the scene manager or windows are updated.
            base.DoOnPropertyChanged(propertyName, newValue, oldValue);

            if (propertyName == "Scene")
            {
                // When the scene is cleared, newValue is null and the scene manager receives null.
                this.SceneManager.Scene = newValue as ISceneNode<V>;
                for (int i = 0; i < _renderWindows.Length; i++)
                {
                    // Every window is re-fitted because a new root changes the bounding box that
                    // AutoZoom uses.
                    EnsureAutoZoomSizeAll(_renderWindows[i]);
                }
                // The subclass hook runs last, after the manager and all windows reflect the new
                // scene.
                DoOnSceneChanged(oldValue as ISceneNode<V>, newValue as ISceneNode<V>);
            }
            else if (propertyName == "ContentViewMode")
            {
                // These are unboxing casts, so both values must arrive as ContentViewMode for this
                // branch to work.
                OnContentViewModeChanged((ContentViewMode)oldValue, (ContentViewMode)newValue);
            }
        }

        /// <summary>
        /// ビューワー ホストのプロパティ変更通知ハンドラ
        /// </summary>
        protected virtual void OnRenderWindowHostPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Only Size changes matter here. Each window's host is matched by reference against
            // sender, so a sender that is not in the list is ignored.
            if (e.PropertyName == "Size")
            {
                for (int i = 0; i < _renderWindows.Length; i++)
                {
                    if (_renderWindows[i].Host == sender)
                    {
                        EnsureAutoZoomSizeAll(_renderWindows[i]);
                    }
                }
            }
        }

        /// <summary>
        /// ビューワー ホストのマウス進入通知ハンドラ
        /// </summary>
        private void OnSceneViewerHostMouseEnter(object sender, EventArgs e)
        {
            for (int i = 0; i < _renderWindows.Length; i++)
            {
                if (_renderWindows[i].Host == sender)
                {
                    // The window the mouse enters becomes current, so the cursor overlay follows
                    // the mouse between windows; the loop stops at the first match.
                    CurrentRenderWindow = _renderWindows[i];
                    return;
                }
            }
        }

        /// <summary>
        /// カーソルノードの移動量を計算します。
        /// <para>マウスの移動量によってズーム率を変更するため、変更が必要になります。</para>
        /// </summary>
        /// <param name="value">カーソルノードの移動量</param>
        /// <returns>変換後のカーソルノードの移動量</returns>
        private Vector2 CursorNodeOffset(Vector2 value)
        {
            // Before any window exists, as in the constructor, viewport coordinates are returned
            // unchanged.
            if (CurrentRenderWindow == null)
            {
                return value;
            }

            // The current window's 2D ViewportToWorld is always used, whichever window the
            // position came from. A null transform also leaves the value as it is.
            var world = CurrentRenderWindow.SceneViewer2D.ViewportToWorld;
            if (world != null)
            {
                world.TransformPoint(ref value);
            }

            return value;
        }

        /// <summary>
        /// カーソルノードのキャッシュを全て生かすように戻します。
        /// <para>カーソルノードはカーソルに追従するため、キャッシュを殺しているので</para>
        /// <para>状況に合わせて変更する必要がある。</para>
        /// </summary>
        private void EnableCursorNodeCacheForGeoemtry()
        {
            // With no cursor node there is nothing to restore. Otherwise caching is re-enabled for
            // each geometry in the node and its descendants, the counterpart of the disabling in
            // the CursorNode setter.
            if (_cursorNode != null)
            {
                foreach (var geometryNode in _cursorNode.ThisAndAllChildren().OfType<IGeometryNode<Vector2>>())
                {
                    MeshCacheBase.EnableCacheForGeometry(geometryNode.Geometry);
                }
            }
        }
    }
}
