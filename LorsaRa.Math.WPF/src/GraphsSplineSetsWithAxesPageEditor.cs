/*
 * Hosts a single page canvas and binds its Page and Background to this control's Page and
 * PageBackground. The page's background URI, converted to a bitmap, flows into
 * PageBackgroundImageSource, which turns it into an ImageBrush background and sets the control's
 * minimum size to the image's. Setting PageBackground directly instead clears the image source.
 * Two guard flags stop the two change handlers from undoing each other, and the brush being
 * assigned gets its opacity bound to the page's BackgroundOpacity.
 */
using LorsaRa.Common.WPF.Converters;
using LorsaRa.Math.Functions.Interpolations;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;

namespace LorsaRa.Math.WPF
{
	/// <summary>
	/// Page editor of the spline set with axes. Suitable for long term printed/miror
	/// editor.
	/// </summary>
	public class GraphsSplineSetsWithAxesPageEditor : Graphs
	{
		// ----- fields -----

		public static readonly DependencyProperty PageProperty =
			DependencyProperty.Register("Page", typeof(SplineSetsWithAxesPage), typeof(GraphsSplineSetsWithAxesPageEditor));

		public static readonly DependencyProperty PageBackgroundProperty =
			DependencyProperty.Register("PageBackground", typeof(Brush), typeof(GraphsSplineSetsWithAxesPageEditor), 
				new UIPropertyMetadata(Brushes.Transparent, OnPageBackgroundChanged));

		public static readonly DependencyProperty PageBackgroundImageSourceProperty =
			DependencyProperty.Register("PageBackgroundImageSource", typeof(ImageSource), typeof(GraphsSplineSetsWithAxesPageEditor), 
				new UIPropertyMetadata(OnPageBackgroundImageSourceChanged));

		/// <summary>
		/// Set while one background handler writes the other property, so the second handler
		/// returns early instead of writing back.
		/// </summary>
		private bool _skipPageBackgroundChange;
		private bool _skipPageBackgroundImageSourceChange;
		private GraphCanvasSplineSetsWithAxesPageEditor _pageCanvas;

		// ----- constructors -----

		public GraphsSplineSetsWithAxesPageEditor()
		{
			// The image source follows the page's background URI through
			// UriToBitmapImageConverter.
			this.SetBinding(GraphsSplineSetsWithAxesPageEditor.PageBackgroundImageSourceProperty, new Binding()
			{
				Path = new PropertyPath("Page.BackgroundUri.Value"),
				Source = this,
				Converter = UriToBitmapImageConverter.Instance
			});
		}

		// ----- properties -----

		public SplineSetsWithAxesPage Page
		{
			get { return (SplineSetsWithAxesPage)GetValue(PageProperty); }
			set { SetValue(PageProperty, value); }
		}

		public GraphCanvasSplineSetsWithAxesPageEditor PageCanvas
		{
			get { return _pageCanvas; }
			set
			{
				// Expects a non-null canvas.
				_pageCanvas = value;

				Binding itemsBinding = new Binding("Page");
				itemsBinding.Source = this;
				_pageCanvas.SetBinding(GraphCanvasSplineSetsWithAxesPageEditor.PageProperty, itemsBinding);

				itemsBinding = new Binding("PageBackground");
				itemsBinding.Source = this;
				_pageCanvas.SetBinding(Panel.BackgroundProperty, itemsBinding);
			}
		}

		public Brush PageBackground
		{
			get { return (Brush)GetValue(PageBackgroundProperty); }
			set { SetValue(PageBackgroundProperty, value); }
		}

		public ImageSource PageBackgroundImageSource
		{
			get { return (ImageSource)GetValue(PageBackgroundImageSourceProperty); }
			set { SetValue(PageBackgroundImageSourceProperty, value); }
		}

		// ----- methods -----

		protected override void CreateCanvases()
		{
			this.PageCanvas = new GraphCanvasSplineSetsWithAxesPageEditor();
			Canvases.Add(PageCanvas);
		}

		// ----- event handlers -----

		private static void OnPageBackgroundChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			if (e.OldValue == e.NewValue)
				return;

			var item = d as GraphsSplineSetsWithAxesPageEditor;

			// section opacity
			if (e.OldValue != null)
				BindingOperations.ClearBinding(e.OldValue as Brush, Brush.OpacityProperty);
			// The opacity binding moves from the old brush to the new one, so the page's
			// BackgroundOpacity applies to the brush now in use.
			if (e.NewValue != null)
			{
				Binding binding = new Binding("Page.BackgroundOpacity");
				binding.Source = item;
				
				BindingOperations.SetBinding(e.NewValue as Brush, Brush.OpacityProperty, binding);
			}

			// A brush that came from the image source handler must leave the image source as it
			// is.
			if (item._skipPageBackgroundImageSourceChange)
				return;

			try
			{
				item._skipPageBackgroundChange = true;
				// SetCurrentValue clears the image without replacing the constructor's binding, so
				// a later URI change still loads a new image; the flag stops the image handler
				// from clearing PageBackground in turn.
				item.SetCurrentValue(GraphsSplineSetsWithAxesPageEditor.PageBackgroundImageSourceProperty, null);
			}
			finally
			{
				item._skipPageBackgroundChange = false;
			}
		}

		private static void OnPageBackgroundImageSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			var item = d as GraphsSplineSetsWithAxesPageEditor;

			if (item._skipPageBackgroundChange)
				return;

			Brush background = null;
			if (e.NewValue != null)
				background = new ImageBrush(e.NewValue as ImageSource);

			try
			{
				item._skipPageBackgroundImageSourceChange = true;
				item.PageBackground = background;

				if (background is ImageBrush)
				{
					// The minimum size becomes the image's size, e.g. an 800 by 600 image gives
					// MinWidth 800 and MinHeight 600.
					item.MinWidth = (background as ImageBrush).ImageSource.Width;
					item.MinHeight = (background as ImageBrush).ImageSource.Height;
				}
			}
			finally
			{
				item._skipPageBackgroundImageSourceChange = false;
			}
		}
	}
}
