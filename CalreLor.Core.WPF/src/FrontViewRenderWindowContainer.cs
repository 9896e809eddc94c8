/*
 * Draws a measuring ruler as an adorner over a 2D render window container. Ticks and labels run
 * along the top and left edges, anchored so that zero falls on the minimum corner of the cabinet
 * nodes in the scene, or of the whole scene when no cabinet node has a bounding box. The container
 * creates the adorner once the render window host is added and an adorner layer exists. It then
 * listens weakly for the scene viewer's View property and for Model changes on three sub view
 * models of the bound FrontViewViewModel. Each such event, and each visibility change, re-attaches
 * the adorner if needed and forces a redraw.
 */
using LorsaRa.Modelling.Scene;
using LorsaRa.Math.LinearAlgebra;
using System.Windows;
using CalreLor.Core.Project;
using System.Windows.Media;
using System.Windows.Documents;
using LorsaRa.Common;
using CalreLor.Core.TemperatureCalculations;
using LorsaRa.Common.Containments;
using LorsaRa.Math.LinearAlgebra.Geometry;
using System.Collections.Generic;
using LorsaRa.Modelling.Scene.Nodes;
using System.Windows.Controls;
using System;
using LorsaRa.Modelling.Scene.Viewers;
using LorsaRa.Common.Events;
using System.Globalization;

namespace CalreLor.Core.WPF
{
  public class FrontViewRenderWindowContainer : LorsaRa.Modelling.WPF.Scene.SingleRenderWindowContainer2D
  {
    /// <summary>
    /// Changing the view model moves the Model listeners from the old view model's three sub view
    /// models to the new one's, in OnFrontViewViewModelChanged.
    /// </summary>
    public static readonly DependencyProperty FrontViewViewModelProperty = DependencyProperty.Register(
                                     nameof(FrontViewViewModel),
                                     typeof(FrontViewViewModel),
                                     typeof(FrontViewRenderWindowContainer),
                                     new PropertyMetadata(null, OnFrontViewViewModelChanged));

    /// <summary>
    /// Help ruler
    /// </summary>
    private AdornerLayer _adornerLayer;
    /// <summary>
    /// Created at most once, in AddRenderWindowHostToUI, and null until an adorner layer has been
    /// found.
    /// </summary>
    private RullerAddorner _adorner;

    /// <summary>
    /// Initializes a new instance of the <see cref="FrontViewRenderWindowContainer"/> class.
    /// </summary>
    public FrontViewRenderWindowContainer()
    {
      // Showing or hiding the container triggers a redraw, so the ruler appears or clears with it;
      // OnRender draws nothing while the element is invisible.
      IsVisibleChanged += OnIsVisibleChanged;
    }

    public FrontViewViewModel FrontViewViewModel
    {
      get { return (FrontViewViewModel)GetValue(FrontViewViewModelProperty); }
      set { SetValue(FrontViewViewModelProperty, value); }
    }

    protected override void AddRenderWindowHostToUI(RenderWindow<Vector2> renderWindow)
    {
      base.AddRenderWindowHostToUI(renderWindow);

      // if no adorner layer and there is a window - add an adorner
      if (_adornerLayer == null && renderWindow != null)
      {
        // GetAdornerLayer returns null when no ancestor provides an adorner layer; nothing is
        // created then, and a later call tries again because _adornerLayer is still null.
        _adornerLayer = AdornerLayer.GetAdornerLayer(this);
        if (_adornerLayer != null)
        {
          _adorner = new RullerAddorner(this, renderWindow.SceneViewer);
          // Redraws the ruler on pan and zoom: the View change reaches DoReceiveWeakEvent, which
          // calls UpdateAdorner. The weak subscription does not keep this container alive through
          // the scene viewer.
          System.ComponentModel.PropertyChangedEventManager.AddListener(renderWindow.SceneViewer, this, "View");
          _adornerLayer.Add(_adorner);
        }
      }
    }

    #region IWeakEventListener

    protected override void DoReceiveWeakEvent(object sender, EventArgs e)
    {
      base.DoReceiveWeakEvent(sender, e);

      // Redraws for a View change from the scene viewer, or for any event sent by one of the three
      // sub view models, whose Model value decides in OnRender whether the ruler is shown at all.
      if (LorsaRa.Common.Events.Helper.SinglePropertyName(e) == "View" ||
              sender == FrontViewViewModel.TextNodeViewModel ||
              sender == FrontViewViewModel.CurveMaterialViewModel ||
              sender == FrontViewViewModel.DimensionMaterialViewModel)
      {
        UpdateAdorner();
      }
    }

    #endregion

    /// <summary>
    /// Update visibility of layers
    /// </summary>
    private void UpdateAdorner()
    {
      if (_adornerLayer != null)
      {
        // An adorner without a visual parent has been taken out of the layer, so it is added back
        // before the layer is asked to update.
        if (_adorner != null && VisualTreeHelper.GetParent(_adorner) == null)
        {
          _adornerLayer.Add(_adorner);
        }
        // Update makes the layer re-render its adorners, which runs OnRender with the current view
        // transform.
        _adornerLayer.Update();
      }
    }

    /// <summary>
    /// On visibility change
    /// </summary>
    /// <param name="sender">Sender</param>
    /// <param name="e">Event args</param>
    private void OnIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
    {
      UpdateAdorner();
    }

    /// <summary>
    /// Listeners are registered for the Model property only, so other property changes of the sub
    /// view models do not arrive through these registrations. Removing from the old value first
    /// keeps one subscription per sub view model.
    /// </summary>
    private static void OnFrontViewViewModelChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
      FrontViewRenderWindowContainer container = d as FrontViewRenderWindowContainer;

      if (e.OldValue is FrontViewViewModel oldViewModel)
      {
        System.ComponentModel.PropertyChangedEventManager.RemoveListener(oldViewModel.CurveMaterialViewModel, container, "Model");
        System.ComponentModel.PropertyChangedEventManager.RemoveListener(oldViewModel.TextNodeViewModel, container, "Model");
        System.ComponentModel.PropertyChangedEventManager.RemoveListener(oldViewModel.DimensionMaterialViewModel, container, "Model");
      }

      if (e.NewValue is FrontViewViewModel newViewModel)
      {
        System.ComponentModel.PropertyChangedEventManager.AddListener(newViewModel.CurveMaterialViewModel, container, "Model");
        System.ComponentModel.PropertyChangedEventManager.AddListener(newViewModel.TextNodeViewModel, container, "Model");
        System.ComponentModel.PropertyChangedEventManager.AddListener(newViewModel.DimensionMaterialViewModel, container, "Model");
      }
    }

    /// <summary>
    /// Adorner with help ruler
    /// </summary>
    public class RullerAddorner : Adorner
    {
      private int _lineLength;
      private int _textMargin;
      private Pen _pen;
      private Brush _brush;
      private ISceneViewer<Vector2> _sceneViewer;
      private Typeface _typeface = new Typeface("Calibri");
      /// <summary>
      /// Labels are cached by their integer value and reused across renders, since the same numbers
      /// recur while panning.
      /// </summary>
      private Dictionary<int, FormattedText> _textValues = new Dictionary<int, FormattedText>();

      /// <summary>
      /// Initializes a new instance of the <see cref="RullerAddorner"/> class.
      /// </summary>
      /// <param name="adornedElement">Source for adorner</param>
      /// <param name="sceneViewer">Scene viewer</param>
      public RullerAddorner(FrontViewRenderWindowContainer adornedElement, ISceneViewer<Vector2> sceneViewer) : base(adornedElement)
      {
        ValidationHelper.ValidateNonNullArgument(sceneViewer, nameof(sceneViewer));

        // setup draw resources
        _pen = new Pen(Brushes.White, 1);
        _pen.MiterLimit = 1;
        // A frozen pen or brush cannot change afterwards, so WPF does not track it for changes.
        _pen.Freeze();

        // Black at 25% opacity, drawn under the ruler bands to set them off from the scene.
        _brush = new SolidColorBrush(Colors.Black) { Opacity = 0.25 };
        _brush.Freeze();

        _sceneViewer = sceneViewer;
        _textMargin = 2;
        _lineLength = 7;
      }

      /// <summary>
      /// Override rendering
      /// </summary>
      /// <param name="drawingContext">Drawing context</param>
      protected override void OnRender(DrawingContext drawingContext)
      {
        // base rendering
        base.OnRender(drawingContext);

        // no rendering if adorned element is not visible
        if (!AdornedElement.IsVisible)
        {
          return;
        }

        // check attached nodes
        FrontViewViewModel frontViewViewModel = (AdornedElement as FrontViewRenderWindowContainer).FrontViewViewModel;
        // If the view model is null, each null-conditional yields null and the ruler is drawn; it
        // is skipped only when a sub view model holds a Model.
        if (frontViewViewModel?.TextNodeViewModel.Model != null ||
            frontViewViewModel?.DimensionMaterialViewModel.Model != null ||
            frontViewViewModel?.CurveMaterialViewModel.Model != null)
        {
          return;
        }

        ISceneNode<Vector2> scene = _sceneViewer.SceneManager?.Scene;
        if (scene == null || scene.Children.Count == 0)
        {
          return;
        }

        // find cabinet node size
        Vector2 minCorner = Vector2.MaxValue;
        foreach (ISceneNode<Vector2> node in scene.Children)
        {
          if (Helper.IsCabinetNode(node))
          {
            IBoundingBox<Vector2> boundingBox = node.GlobalBoundingBox;
            if (boundingBox != null)
            {
              Vector2.Min(ref minCorner, boundingBox.MinCorner);
            }
          }
        }

        // no data
        if (minCorner.X1 == double.MaxValue)
        {
          // check scene
          IBoundingBox<Vector2> sceneBoundingBox = _sceneViewer.SceneBoundingBox;
          // Falls back to the scene viewer's overall bounding box; with neither there is no
          // reference point and nothing is drawn.
          if (sceneBoundingBox != null)
          {
            minCorner = sceneBoundingBox.MinCorner;
          }
          else
          {
            return;
          }
        }

        // real size
        double topMargitn = 0;
        Size actualSize = AdornedElement.RenderSize;
        Point worldClosestPoint = new Point(0, 0);

        // convert to scene viewer space
        Vector2 onViewportMinCorner = _sceneViewer.WorldToViewport.TransformPoint(minCorner);
        worldClosestPoint.X = onViewportMinCorner.X1;
        worldClosestPoint.Y = onViewportMinCorner.X2;

        // compute x width and determine lines width
        double viewportWidth = _sceneViewer.ViewportToWorld.TransformVector(Vector2.E1).X1 * actualSize.Width;
        // For a visible width of 3, GetDistanceInWorld returns 0.1, so ticks are 0.1 world units
        // apart.
        double distanceBetweenLinesInWorld = GetDistanceInWorld(viewportWidth);
        // Pixels per tick: the width divided by the number of ticks that fit, e.g. 600 / (3 / 0.1)
        // = 20 pixels. The vertical ruler reuses this spacing.
        double distanceBetweenLinesOnViewport = actualSize.Width / (viewportWidth / distanceBetweenLinesInWorld);

        // light rectangle as background
        drawingContext.DrawRectangle(_brush, null, new Rect(_lineLength * 5, topMargitn, actualSize.Width, _lineLength * 3));
        // With the top band, which starts 35 pixels (five tick lengths) in and is 21 pixels high,
        // this 35-pixel-wide left band covers both ruler edges without overlapping.
        drawingContext.DrawRectangle(_brush, null, new Rect(0, topMargitn, _lineLength * 5, actualSize.Height - topMargitn));

        // Add ruler horizontal lines
        int inWorldOffsetMultiplier;
        // Example: the corner at x = 65 with 20-pixel spacing gives a first tick at 5 pixels and a
        // multiplier of 3, so the first label is -3 × 0.1 × 1000 = -300 and the tick at 65 pixels
        // reads 0.
        worldClosestPoint.X = ComputeOffset(onViewportMinCorner.X1, distanceBetweenLinesOnViewport, out inWorldOffsetMultiplier);
        worldClosestPoint.Y = topMargitn;
        // One tick more than fit in the width covers the partial spacing at the right edge. Labels
        // are world values scaled by 1000 and grow to the right.
        GenerateLines(drawingContext, worldClosestPoint, (int)(actualSize.Width / distanceBetweenLinesOnViewport) + 1, distanceBetweenLinesOnViewport,
        true, distanceBetweenLinesInWorld * 1000, -inWorldOffsetMultiplier * distanceBetweenLinesInWorld * 1000);

        // Add ruler vertical lines
        worldClosestPoint.X = 0;
        // Same offset computation on the vertical axis, measured from the top edge.
        worldClosestPoint.Y = ComputeOffset(onViewportMinCorner.X2, distanceBetweenLinesOnViewport, out inWorldOffsetMultiplier);
        // The label step is negative, so labels fall as ticks move down the screen; the start
        // value has the opposite sign from the horizontal case, so with the corner at 65 pixels
        // the first tick reads 300 and the tick at the corner still reads 0.
        GenerateLines(drawingContext, worldClosestPoint, (int)(actualSize.Height / distanceBetweenLinesOnViewport) + 1, distanceBetweenLinesOnViewport,
        false, -distanceBetweenLinesInWorld * 1000, inWorldOffsetMultiplier * distanceBetweenLinesInWorld * 1000);
      }

      /// <summary>
      /// Generate lines for ruler
      /// </summary>
      /// <param name="drawingContext">Drawing context</param>
      /// <param name="onViewportStart">Start pos in adorner coordinates</param>
      /// <param name="numberOfLines">Number of lines</param>
      /// <param name="distanceBetweenLines">Distance between lines</param>
      /// <param name="horizontal">Is horizontal? • is vertical</param>
      /// <param name="inWorldStep">In world step in world units for each line</param>
      /// <param name="inWorldOrigin">In world origin</param>
      private void GenerateLines(DrawingContext drawingContext, Point onViewportStart, int numberOfLines, double distanceBetweenLines, bool horizontal, double inWorldStep, double inWorldOrigin)
      {
        // safety
        if (numberOfLines > 100)
        {
          // A fine spacing on a large element would give more than 100 ticks; this ruler edge is
          // then left empty.
          return;
        }

        Point pos = onViewportStart;

        // End of the tick: pos lies on the element edge and point is _lineLength pixels inward,
        // down for the top ruler and right for the left ruler.
        Point point = horizontal ? new Point(pos.X, pos.Y + _lineLength) : new Point(pos.X + _lineLength, pos.Y);
        double value = inWorldOrigin;
        // Half the tick spacing, used below as the smallest X at which a horizontal tick is drawn.
        double xHeightDiv = distanceBetweenLines / 2;
        for (int i = 0; i < numberOfLines; i++)
        {
          // adjust visibility
          bool visible = false;
          if (horizontal)
          {
            visible = pos.X > xHeightDiv;
          }
          else
          {
            // Vertical ticks within two spacings of the top are skipped; with 20-pixel spacing
            // that is the first 40 pixels.
            visible = pos.Y > distanceBetweenLines * 2;
          }

          // draw line and text only if it's over the edge - prevent flickering of text
          if (visible)
          {
            drawingContext.DrawLine(_pen, pos, point);

            // Labels are whole numbers; Convert.ToInt32 rounds to the nearest integer, so
            // floating-point error accumulated by the repeated additions does not show.
            int iValue = Convert.ToInt32(value);
            if (!_textValues.TryGetValue(iValue, out FormattedText text))
            {
              // security
              if (_textValues.Count > 200)
              {
                // Once more than 200 distinct labels have been built, the whole cache is discarded
                // and refilled as needed.
                _textValues.Clear();
              }

              text = new FormattedText(iValue.ToString(), CultureInfo.CurrentCulture, FlowDirection.LeftToRight,
                                              _typeface, 10, Brushes.White, 1);
              _textValues[iValue] = text;
            }
            if (horizontal)
            {
              // Centres the label horizontally under the tick end, _textMargin pixels below it.
              drawingContext.DrawText(text, new Point(point.X - (text.Width / 2), point.Y + _textMargin));
            }
            else
            {
              // Places the label to the right of the tick end, centred vertically on the tick.
              drawingContext.DrawText(text, new Point(point.X + _textMargin, point.Y - (text.Height / 2)));
            }
          }

          if (horizontal)
          {
            pos.X += distanceBetweenLines;
            point.X += distanceBetweenLines;
          }
          else
          {
            pos.Y += distanceBetweenLines;
            point.Y += distanceBetweenLines;
          }
          // Position and value advance together, so each label matches its tick's distance from
          // the reference corner.
          value += inWorldStep;
        }
      }

      /// <summary>
      /// Compute viewport offset
      /// </summary>
      /// <param name="onViewportOrigin">On viewport origin</param>
      /// <param name="step">Step</param>
      /// <param name="inWorldOffsetMultiplier">In world offset multiplicator</param>
      private static double ComputeOffset(double onViewportOrigin, double step, out int inWorldOffsetMultiplier)
      {
        // Splits the origin into whole spacings and a remainder; the cast truncates toward zero,
        // so for -30 with step 20 the multiplier is -1 and the offset is -10, a tick left of the
        // edge that GenerateLines does not draw.
        double notRounded = onViewportOrigin / step;
        inWorldOffsetMultiplier = (int)notRounded;
        return (notRounded - inWorldOffsetMultiplier) * step;
      }

      /// <summary>
      /// Compute differenc between line
      /// </summary>
      /// <param name="viewportWidth">Viewport width</param>
      /// <returns>Distance between lines</returns>
      private static double GetDistanceInWorld(double viewportWidth)
      {
        // Wider visible widths get coarser ticks, from 0.5 above 10 down to 0.005 at 0.1 or less;
        // a width of 7 gives 0.25, about 28 ticks.
        if (viewportWidth > 10)
        {
          return 0.5;
        }
        if (viewportWidth > 5)
        {
          return 0.25;
        }
        if (viewportWidth > 2)
        {
          return 0.1;
        }
        if (viewportWidth > 1)
        {
          return 0.05;
        }
        if (viewportWidth > 0.2)
        {
          return 0.02;
        }
        if (viewportWidth > 0.1)
        {
          return 0.01;
        }
        return 0.005;
      }
    }
  }
}
