/*
 * Base view model for a project view that edits a 2D scene. It takes the project model from the
 * given ProjectViewModel and builds a SceneEditor with one render window. It then wires mouse,
 * property and selection events, sets up the trackball, snapper, selector and translator, and
 * fills the scene from the project. Observers, including the translator, are subscribed to the
 * editor only after the scene is filled. The static CutNode splits a group node's children along a
 * horizontal or vertical line into the original group and an optional new group.
 */
using LorsaRa.Common;
using LorsaRa.Common.Actions;
using LorsaRa.Common.Collections;
using LorsaRa.Common.Colors;
using LorsaRa.Common.MVVM;
using LorsaRa.Math;
using LorsaRa.Math.LinearAlgebra;
using LorsaRa.Math.LinearAlgebra.Geometry;
using LorsaRa.Math.LinearAlgebra.Geometry.D2;
using LorsaRa.Modelling.Materials;
using LorsaRa.Modelling.Scene;
using LorsaRa.Modelling.Scene.Animations;
using LorsaRa.Modelling.Scene.D2;
using LorsaRa.Modelling.Scene.Materials;
using LorsaRa.Modelling.Scene.Nodes;
using LorsaRa.Modelling.Scene.Nodes.D2;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Windows;

namespace CalreLor.Core.Project
{
  /// <summary>
  /// Base <see cref="ViewModel"/> of <see cref="ProjectView"/>.
  /// </summary>
  public abstract partial class ProjectViewViewModel : SimpleViewModelBase<Project>, IWeakEventListener
  {
    private const double _borderSize = 75.0;
    /// <summary>
    /// Tolerance in viewport units, not world units: the snapper measures its snap distances on
    /// the viewport, and the snapper's and the selector's hit tests turn it into a world distance
    /// through ViewportToWorld, so it covers the same area on screen at any zoom.
    /// </summary>
    private const int _hitTestTolerance = 5;

    #region fields

    /// <summary>
    /// Backing field of ActiveFactory; the setter passes a changed flag to SetValue, so assigning
    /// the same factory again does not raise a change.
    /// </summary>
    ObservableWithStateMachine<Vector2> _activeFactory;
    bool _panCamera;
    bool? _workingPlaneTmpVisibility;

    bool _canMoveCameraDuringModeling;

    Trackball _trackball;

    Snapper _snapper;
    Selector _selector;
    Translator _translator;

    SceneEditor _sceneEditor;
    /// <summary>
    /// Every entry is subscribed to the scene editor at the end of the constructor, so observers
    /// must be added before that loop runs.
    /// </summary>
    List<ObserverBase<Vector2>> _observers;

    ProjectViewModel _projectViewModel;
    PanTrackball _panTrackball;

    AnimationManager _animationManager;

    TextNodeViewModel _textNodeViewModel;
    CurveMaterialViewModel _curveMaterialViewModel;
    DimensionMaterialViewModel _dimensionMaterialViewModel;

    IDisposable _actionTransaction;

    /// <summary>
    /// Set to the construction time so there is a value before the first middle button press.
    /// </summary>
    DateTime _middleButtonPressTime;
    /// <summary>
    /// The 10 is only an initial capacity; the stack can grow past it.
    /// </summary>
    Stack<ISceneNode<Vector2>> _lastMovedNodesStack;

    DragData _dragData;

    IDisposable _bvhSuppressHelper;
    bool _isDnD;

    CancellationTokenSource _cameraMoveCancellationTokenSource;

    #endregion

    #region Public Properties

    public abstract DynamicProperty BackGroundColorProperty { get; }
    public abstract void SetFromSettings();

    public ProjectViewViewModel(ProjectViewModel projectViewModel)
    {
      ValidationHelper.ValidateNonNullArgument(projectViewModel, nameof(projectViewModel));
      // Set first, so DefaultColor and the later setup steps see the project instead of falling
      // back to their defaults.
      Model = projectViewModel.Model;

      _observers = new List<ObserverBase<Vector2>>();

      // Weak listener: the settings singleton does not keep this view model alive, and the empty
      // property name subscribes to changes of every property.
      PropertyChangedEventManager.AddListener(ApplicationSettings.Instance, this, string.Empty);

      _animationManager = new AnimationManager(16L);
      _animationManager.AnimationDone += OnAnimationDone;
      _animationManager.AnimationAdded += OnAnimationAdded;
      _middleButtonPressTime = DateTime.Now;
      _lastMovedNodesStack = new Stack<ISceneNode<Vector2>>(10);

      _projectViewModel = projectViewModel;
      _projectViewModel.PropertyChanged += OnProjectViewModelPropertyChanged;

      // Front views use the project's front view color and all other views use the scheme color,
      // the same choice DefaultColor makes.
      IColor backgroundColor = this is FrontViewViewModel ? projectViewModel.Model.DefaultFrontViewColor : projectViewModel.Model.DefaultSchemeColor;
      var sceneViewMode = new SceneViewMode(Helper.CreateSurfaceMaterial(backgroundColor), Helper.CreateTextMaterial(10.0, "Arial", RelativePositions.RightCenter, LorsaRa.Modelling.Materials.FontStyles.Normal, LorsaRa.Modelling.Materials.FontWeights.Normal, Alignment.Center, backgroundColor));

      _sceneEditor = new SceneEditor(sceneViewMode, _animationManager);
      _sceneEditor.SceneViewerMouseLeftButtonDown += OnSceneViewerMouseLeftButtonDown;
      _sceneEditor.SceneViewerMouseLeftButtonUp += OnSceneViewerMouseLeftButtonUp;
      _sceneEditor.SceneViewerMouseMiddleButtonUp += OnSceneViewerMouseMiddleButtonUp;
      _sceneEditor.SceneViewerMouseMiddleButtonDown += OnSceneViewerMouseMiddleButtonDown;
      _sceneEditor.PropertyChanging += OnSceneViewerPropertyChanging;
      _sceneEditor.SceneViewerMouseEnter += OnSceneEditorMouseEnter;
      _sceneEditor.SceneViewerMouseLeave += OnSceneEditorMouseLeave;
      _sceneEditor.SceneViewerMouseLeftButtonDoubleClick += OnSceneEditorMouseLeftButtonDoubleClick;

      _sceneEditor.SceneManager.SelectedNodes.CollectionChanged += OnSelectedNodesChanged;
      // IsAnimatingCamera reads the camera of this window through CurrentRenderWindow.
      _sceneEditor.AddRenderWindow(_sceneEditor.CreateRenderWindow());

      // Traversal stops at a node whose parent is selected, at a node that is its own component
      // root, or at a node with no component root. Example: a child of a selected group returns
      // true at once.
      Editor.SceneManager.NodeTranversalEndPredicate = delegate (ISceneNode<Vector2> n)
      {
        if (Editor.SceneManager.SelectedNodes.Contains(n.Parent))
        {
          return true;
        }

        var rootNode = Helper.FindComponentRootNode(n);
        return rootNode == n || rootNode == null;
      };

      InitSceneManagerPredicates();

      // All three material and text view models are given the same ActionStack instance.
      _textNodeViewModel = new TextNodeViewModel(ActionStack);
      _curveMaterialViewModel = new CurveMaterialViewModel(ActionStack);
      _dimensionMaterialViewModel = new DimensionMaterialViewModel(ActionStack);

      _dragData = new DragData();

      InitTrackball();
      InitSnapper();
      InitSelector();

      // The translator is the only observer added in this constructor; it is subscribed together
      // with the others after UpdateSceneFromProject.
      _translator = CreateTranslator();
      _translator.PropertyChanged += OnTranslatorPropertyChanged;
      _observers.Add(_translator);

      InitNodeFactories();

      // The scene is filled before the subscription loop, so observers attach to a populated
      // editor.
      UpdateSceneFromProject();
      foreach (var observer in _observers)
      {
        observer.Subscribe(_sceneEditor);
      }
    }
    public virtual void Activate() { }
    public virtual void Deactivate() { }
    public ProjectViewModel ProjectViewModel => _projectViewModel;
    public bool PanCamera
    {
      get
      {
        return _panCamera;
      }
      set
      {
        SetValue(nameof(PanCamera), _panCamera != value, value, ref _panCamera);
      }
    }
    public SceneEditor Editor
    {
      get
      {
        return _sceneEditor;
      }
    }
    /// <summary>
    /// Defaults to true; subclasses may override it to leave text nodes out of auto zoom.
    /// </summary>
    public virtual bool IncludeTextNodesToAutoZoom
    {
      get { return true; }
    }
    public Selector Selector
    {
      get
      {
        return _selector;
      }
    }
    public Translator Translator
    {
      get
      {
        return _translator;
      }
    }

    public Snapper Snapper
    {
      get
      {
        return _snapper;
      }
    }

    public CurveMaterialViewModel CurveMaterialViewModel
    {
      get { return _curveMaterialViewModel; }
    }

    public TextNodeViewModel TextNodeViewModel
    {
      get { return _textNodeViewModel; }
    }

    public DimensionMaterialViewModel DimensionMaterialViewModel
    {
      get { return _dimensionMaterialViewModel; }
    }

    public ActionStack ActionStack { get; protected set; }
    #endregion

    #region Public/internal Methods
    public ObservableWithStateMachine<Vector2> ActiveFactory
    {
      get { return _activeFactory; }
      set { SetValue(nameof(ActiveFactory), _activeFactory != value, value, ref _activeFactory); }
    }

    /// <summary>
    /// False before a render window or camera exists, because the null-conditional chain then
    /// yields null; otherwise true only while the animation manager holds an animation for that
    /// camera.
    /// </summary>
    public bool IsAnimatingCamera
    {
      get
      {
        var camera = Editor?.CurrentRenderWindow?.SceneViewer.Camera;
        return (camera != null) && (_animationManager.GetObjectAnimation<IObjectAnimation>(camera) != null);
      }
    }

    public ColorSRGB DefaultColor
    {
      get
      {
        if (Model == null)
        {
          // "dummy color", because getter is called during initialization of `ProjectViewViewModel`, before `Project` is set
          return Colors.White.ToScRGB().ColorSRGB;
        }
        // The model color goes through scRGB to get an sRGB value.
        return (this is FrontViewViewModel ? Model.DefaultFrontViewColor : Model.DefaultSchemeColor).ToScRGB().ColorSRGB;
      }
    }

    /// <summary>
    /// Only holds the transaction; nothing shown here opens or disposes it.
    /// </summary>
    internal IDisposable ActionTransaction
    {
      get { return _actionTransaction; }
      set { _actionTransaction = value; }
    }

    internal bool SkipSelectedItemsChange { get; set; }
    internal bool SkipSelectedNodesChange { get; set; }
    /// <summary>
    /// The cut point starts at the top-left corner of the group's bounding box (min X1, max X2).
    /// Example: a box from (0,0) to (10,8) with offset 3 gives (0,5) for a horizontal cut and (3,8)
    /// for a vertical one.
    /// </summary>
    public static GroupNode CutNode(GroupNode originalNode, double offset, bool horizontalCut)
    {
      ValidationHelper.ValidateNonNullArgument(originalNode, nameof(originalNode));

      // calculate bounding box and deduct offset
      var bbox = Helper.GetBoundingBoxOfGeometryNodes(originalNode, false, true);
      var minPoint = new Vector2(bbox.MinCorner.X1, bbox.MaxCorner.X2);

      if (horizontalCut)
      {
        minPoint += new Vector2(0.0, -offset);
      }
      else
      {
        minPoint += new Vector2(offset, 0.0);
      }
      // Brings the cut point into the group's local space; each child then maps it further into
      // its own space.
      originalNode.InverseTransformation?.TransformPoint(ref minPoint);
      List<ISceneNode<Vector2>> children = new List<ISceneNode<Vector2>>();
      Vector2[] triangle = new Vector2[3];
      // Replacing Children[i] below does not change the count, so the backwards index stays valid.
      for (int i = originalNode.Children.Count - 1; i >= 0; --i)
      {
        var node = originalNode.Children[i];
        Vector2 cutPosition = minPoint;
        Vector2 cutLine = horizontalCut ? Vector2.E1 : Vector2.E2;
        node.InverseTransformation?.TransformLine(ref cutPosition, ref cutLine);
        if (node is IGeometryNode<Vector2> islandNode)
        {
          var geometry = islandNode.Geometry;
          var material = islandNode.Material;
          // A triangle made of the cut point, a second point on the cut line and a box corner
          // shows which side of the line that corner lies on. If the far corner is on the
          // clockwise side, the whole child goes to the new part. If only the opposite corner is,
          // the child straddles the line and is cut. Otherwise it stays.
          triangle[0] = cutPosition;
          triangle[1] = cutPosition + cutLine;
          triangle[2] = horizontalCut ? geometry.BoundingBox.MaxCorner : geometry.BoundingBox.MinCorner;
          if (triangle.IsClockwise())
          {
            children.Add(node);
          }
          else
          {
            triangle[2] = horizontalCut ? geometry.BoundingBox.MinCorner : geometry.BoundingBox.MaxCorner;
            if (triangle.IsClockwise())
            {
              if (geometry is PolylineMesh mesh)
              {
                mesh.CloneOrDefault();
                Helper.CutMesh(mesh, cutPosition, cutLine, LineTypes.Line, out var otherClippingResult);
                if (otherClippingResult != null && otherClippingResult.ChildrenIndexes.Count > 0)
                {
                  var newlineNode = otherClippingResult.Node2D(material);
                  newlineNode.Transformation = node.Transformation;
                  children.Add(newlineNode);
                }
              }
              else if (geometry is IMeshable<ICurveMeshParameters<Vector2>, Vector2> curve)
              {
                // Curves are turned into polylines first. Only when the cut produces another part
                // does the original child get replaced by the kept polyline, using the original
                // material. The new part gets a cloned material.
                PolylineMesh clippingResult = curve.ToPolylines(Helper.MeshParameters2D);
                Helper.CutMesh(clippingResult, cutPosition, cutLine, LineTypes.Line, out var otherClippingResult);
                if (otherClippingResult != null && otherClippingResult.ChildrenIndexes.Count > 0)
                {
                  var newlineNode = otherClippingResult.Node2D(material.CloneOrDefault());
                  newlineNode.Transformation = node.Transformation;
                  children.Add(newlineNode);
                  var newArcNode = clippingResult.Node2D(material);
                  newArcNode.Transformation = node.Transformation;
                  originalNode.Children[i] = newArcNode;
                }
              }
            }
          }

        }
        else if (node is TextNode<Vector2> textNode)
        {
          // Text is placed by its bounding box minimum corner, or by its transformation offset
          // when it has no box.
          Vector2 position;
          var islandBoundingBox = textNode.BoundingBox;
          if (islandBoundingBox != null)
          {
            position = islandBoundingBox.MinCorner;
          }
          else
          {
            position = node.Transformation.ToMatrixD2().Offset;

          }
          // Text is assigned by comparing X2 with the cut point for horizontal cuts and X1 for
          // vertical ones.
          if (horizontalCut ? position.X2 < minPoint.X2 : position.X1 > minPoint.X1)
          {
            children.Add(node);
          }
        }
      }

      // Cached values are dropped because children may have been replaced, so bounds are
      // recomputed before the closing line is placed.
      originalNode.InvalidateCachedValues();
      if (horizontalCut)
      {
        // Closes the remaining part along the cut coordinate: X2 for horizontal cuts, X1 for
        // vertical ones.
        Helper.AddClosingLine(originalNode, minPoint.X2, horizontalCut);
      }
      else
      {
        Helper.AddClosingLine(originalNode, minPoint.X1, horizontalCut);
      }
      if (children.Count > 0)
      {
        // A new group is built only if at least one collected node is not text. A list holding
        // only text gives null, and those text nodes are not put in any new group.
        if (children.Any(n => !(n is TextNode<Vector2>)))
        {
          GroupNode newNode = new GroupNode();
          // Tag, name and description are copied explicitly, alongside CopyTo.
          newNode.Tag = originalNode.Tag;
          newNode.Name = originalNode.Name;
          newNode.Description = originalNode.Description;
          originalNode.CopyTo(newNode);
          newNode.Children.Add(children);

          bbox = Helper.GetBoundingBoxOfGeometryNodes(newNode, false, true);
          // The closing line of the new part uses the top-left corner of its own bounding box,
          // which lies on the cut, as for the first part.
          minPoint = new Vector2(bbox.MinCorner.X1, bbox.MaxCorner.X2);
          // The original group's inverse transformation is used here, as for the first part.
          originalNode.InverseTransformation?.TransformPoint(ref minPoint);
          if (horizontalCut)
          {
            Helper.AddClosingLine(newNode, minPoint.X2, horizontalCut);
          }
          else
          {
            Helper.AddClosingLine(newNode, minPoint.X1, horizontalCut);
          }

          return newNode;
        }
      }
      // Null means nothing geometric fell on the new side of the cut.
      return null;
    }

    public void ClearLastMovedNodes()
    {
      // The null-conditional call tolerates a missing stack.
      _lastMovedNodesStack?.Clear();
    }
    #endregion

    #region Protected Methods

    /// <summary>
    /// Each concrete view supplies its own camera width, camera property, dragging transaction text
    /// and view.
    /// </summary>
    protected abstract double InitialCameraWidth { get; }
    protected abstract DynamicProperty ProjectCameraProperty { get; }
    protected abstract string DraggingTransactionText { get; }
    protected abstract ProjectView ProjectView { get; }
    #endregion
  }
}
