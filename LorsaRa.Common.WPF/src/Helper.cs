using System;
using System.Collections.Generic;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using LorsaRa.Common;
using LorsaRa.Common.PropertyDefinitions;

namespace LorsaRa.Common.WPF
{
	/// <summary>
	/// Utility methods.
	/// </summary>

	public static class Helper
	{
		/// <summary>
		/// Converts a <see cref="bool"/> to a <see cref="System.Windows.Visibility"/>. <see langword="true"/> converts to
		/// <see cref="System.Windows.Visibility.Visible"/>, while <see langword="false"/> converts to the specified
		/// <paramref name="invisible"/> value.
		/// </summary>
		/// <param name="visible">Value to convert.</param>
		/// <param name="invisible">
		/// <see cref="System.Windows.Visibility"/> to use for <see langword="false"/>. Must not be
		/// <see cref="System.Windows.Visibility.Visible"/>.
		/// </param>
		/// <returns>Converted value.</returns>

		public static Visibility ToVisibility(this bool visible, Visibility invisible = Visibility.Collapsed)
		{
			// Visible is not a valid "hidden" state, so it is replaced by Collapsed. This keeps
			// false from ever producing Visible.
			if (invisible == Visibility.Visible) invisible = Visibility.Collapsed;
			return visible ? Visibility.Visible : invisible;
		}

		/// <summary>
		/// Property value converter.
		/// </summary>

		public class PropertyValueConverter : IValueConverter
		{
			/// <summary>
			/// Property accessison istance.
			/// </summary>

			public static readonly PropertyValueConverter Instance = new PropertyValueConverter();

			/// <see cref="IValueConverter.Convert"/>

			public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
			{
				object result;

				// The boolean result of TryGetValue is ignored, so the binding shows whatever
				// result TryGetValue left in the out value when no value could be read.
				PropertyDefinitions.Helper.TryGetValue(parameter as IProperty, value, out result);
				return result;
			}

			/// <see cref="IValueConverter.ConvertBack"/>

			public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
			{
				// Only ever used with one-way bindings; see ToValueBinding.
				throw new NotSupportedException();
			}
		}

		/// <summary>
		/// Creates a <see cref="System.Windows.Data.Binding"/> that binds a property on a source object to a wpf dependency property of another object.
		/// </summary>
		/// <param name="property">Property to bind; must not be <see langword="null"/>.</param>
		/// <param name="owner">
		/// Owner of property to bind; must not be <see langword="null"/>.
		/// A <see cref="LorsaRa.Common.PropertyDefinitions.IProperty.ValueContext"/> for the <paramref name="property"/> is searched.
		/// </param>
		/// <param name="context">Custom context; may be <see langword="null"/>.</param>
		/// <param name="readOnlyValueAccess">
		/// <see langword="true"/> if the returned property value of the <paramref name="property"/> can be accessed only
		/// and must not be modified, <see langword="false"/> otherwise.
		/// </param>
		/// <returns>A wpf <see cref="System.Windows.Data.Binding"/> of the <paramref name="property"/> to the <paramref name="owner"/>.</returns>

		public static Binding ToValueBinding(this IProperty property, object owner, string context, out bool readOnlyValueAccess)
		{
			string path;
			Binding result;
            IValueConverter converter;

			ValidationHelper.ValidateNonNullArgument(property, nameof(property));

			path = property.Path;
			// Computed first, then overridden below when there is no path. A converter-based
			// binding can only run one way because ConvertBack throws.
			readOnlyValueAccess = property.IsReadOnlyValueAccessSafe(owner, context, true, true);
			result = new Binding { Source = owner };

			// With a path, the binding reads the member directly and uses the metadata converter.
			// Without one, the property itself is passed as the converter parameter so the value
			// can be fetched through the property definition.
			if (path != null)
			{
				result.Path = new PropertyPath(path);
				converter = Metadata.ValueConverter.GetValue(property.Metadata, owner, context);
            }
			else
			{
				// Forced to one way, since PropertyValueConverter.ConvertBack throws
				// NotSupportedException and a two-way binding would fail on every write.
				readOnlyValueAccess = true;
				converter = PropertyValueConverter.Instance;
                result.ConverterParameter = property;
            }

			if (readOnlyValueAccess) result.Mode = BindingMode.OneWay;
			else result.Mode = BindingMode.TwoWay;

			result.Converter = converter;
			// The delay comes from the property metadata, which lets typed input settle before it
			// is pushed back to the source in two-way bindings.
			result.Delay = Metadata.BindingDelay[property.Metadata];
			return result;
		}

		/// <summary>
		/// Converts a <see cref="System.Windows.Controls.ValidationError"/> to its corresponding text.
		/// </summary>
		/// <param name="error">
		/// <see cref="System.Windows.Controls.ValidationError"/> to convert; may be <see langword="null"/>.
		/// </param>
		/// <returns>
		/// Converted text if the <paramref name="error"/> is not <see langword="null"/>, otherwise
		/// <see langword="null"/>.
		/// </returns>

		public static string ToText(this ValidationError error)
		{
			Exception exception;

			if (error == null) return null;
			else if (error.Exception == null) return string.Format("{0}", error.ErrorContent);

			exception = error.Exception;
			// Errors raised inside a reflected property setter arrive wrapped in
			// TargetInvocationException, so the inner exception carries the meaningful message.
			if (exception is TargetInvocationException) exception = exception.InnerException;
			return exception.ToText();
		}

		/// <summary>
		/// Initializes a new <see cref="CommandSource"/> with the specified <see cref="System.Windows.Input.ICommand"/>.
		/// </summary>
		/// <param name="command">Gets the command to invoke when this button is pressed.</param>
		/// <param name="commandParameter">User defined data to pass to the command.</param>
		/// <param name="commandTarget">The element on which to raise the specified command.</param>
		/// <returns>A new instance of <see cref="CommandSource"/>.</returns>

		public static CommandSource ToSource(this ICommand command, object commandParameter = null, IInputElement commandTarget = null)
		{
			return new CommandSource(command, commandParameter, commandTarget);
		}

		/// <summary>
		/// Determines whether the specified <see cref="System.Windows.Input.ICommand"/> can execute in its current state.
		/// </summary>
		/// <param name="source">Command to tested; must not be <see langword="null"/>.</param>
		/// <returns>
		/// <see langword="true"/> if the specified <see cref="System.Windows.Input.ICommand"/> can execute,
		/// <see langword="false"/> otherwise.
		/// </returns>

		public static bool CanExecute(this ICommandSource source)
		{
			ICommand command;

			command = source.Command;
			// A routed command needs the target element to route from, which is why it goes
			// through the overload that also takes CommandTarget. A plain ICommand only receives
			// the parameter.
			if (command is RoutedCommand) return (command as RoutedCommand).CanExecute(source.CommandParameter, source.CommandTarget);
			else return command.CanExecute(source.CommandParameter);
		}

		/// <summary>
		/// Executes the <see cref="System.Windows.Input.ICommand"/> of the specified command source.
		/// </summary>
		/// <param name="source">Command to execute; must not be <see langword="null"/>.</param>

		public static void Execute(this ICommandSource source)
		{
			ICommand command;

			command = source.Command;
			// Uses the same routing split as CanExecute, so a routed command runs on the element
			// the source names rather than the focused one.
			if (command is RoutedCommand) (command as RoutedCommand).Execute(source.CommandParameter, source.CommandTarget);
			else command.Execute(source.CommandParameter);
		}

		/// <summary>
		/// Determines whether the specified <see cref="ICommandSource"/> objects are the same instance.
		/// </summary>
		/// <param name="source1">First command source to compare; may be <see langword="null"/>.</param>
		/// <param name="source2">Second command source to compare; may be <see langword="null"/>.</param>
		/// <returns><see langword="true"/> if command sources are the same, <see langword="false"/> otherwise.</returns>

		public static bool Equals(this ICommandSource source1, ICommandSource source2)
		{
			if (source1 == null && source2 == null) return true;
			else if (source1 == null && source2 != null || source1 != null && source2 == null) return false;

			return
				source1.Command == source2.Command
				&& object.Equals(source1.CommandParameter, source2.CommandParameter)
				&& source1.CommandTarget == source2.CommandTarget;
		}

		#region Size

		/// <summary>
		/// Determines whether the specified <see cref="Size"/> has an area (i.e. the <see cref="Size.Width"/> and
		/// <see cref="Size.Height"/> are greater than <c>0</c>). If the area is empty then the specified size
		/// <see cref="Size.IsEmpty"/>.
		/// </summary>
		/// <param name="size">Size to test.</param>
		/// <returns><see langword="true"/> if the specified size has an area, <see langword="false"/> otherwise.</returns>

		public static bool HasArea(this Size size)
		{
			// The IsEmpty check comes first because Size.Empty reports negative infinity for its
			// width and height.
			return !size.IsEmpty && size.Width > 0 && size.Height > 0;
		}

		/// <summary>
		/// Determines whether the specified <see cref="Rect"/> has an area (i.e. the <see cref="Rect.Width"/> and
		/// <see cref="Rect.Height"/> are greater than <c>0</c>). If the area is empty then the specified
		/// <see cref="Size.IsEmpty"/>.
		/// </summary>
		/// <param name="rect">Rectangle to test.</param>
		/// <returns><see langword="true"/> if the specified rect has an area, <see langword="false"/> otherwise.</returns>

		public static bool HasArea(this Rect rect)
		{
			return !rect.IsEmpty && rect.Width > 0 && rect.Height > 0;
		}

		/// <summary>
		/// Gets the area (i.e. <see cref="Size.Width"/> * <see cref="Size.Height"/>) of specified <see cref="Size"/>.
		/// </summary>
		/// <param name="size">Size to get area for.</param>
		/// <returns>Area of specified size.</returns>
		/// <remarks>If the specified <paramref name="size"/> is empty, then <c>0</c> will be returned.</remarks>

		public static double Area(this Size size)
		{
			// Without this guard, Size.Empty would multiply negative infinity by negative infinity
			// and return positive infinity.
			if (size.IsEmpty) return 0;
			else return size.Width * size.Height;
		}

		/// <summary>
		/// Gets the area (i.e. <see cref="Rect.Width"/> * <see cref="Rect.Height"/>) of specified <see cref="Rect"/>.
		/// </summary>
		/// <param name="rect">Rectangle to get area for.</param>
		/// <returns>Area of specified rectangle.</returns>
		/// <remarks>If the specified <paramref name="rect"/> is empty, then <c>0</c> will be returned.</remarks>

		public static double Area(this Rect rect)
		{
			if (rect.IsEmpty) return 0;
			else return rect.Width * rect.Height;
		}

		/// <summary>
		/// Determines whether the specified <see cref="Rect"/> has a circumference (i.e. the <see cref="Rect.Width"/> or
		/// <see cref="Rect.Height"/> is greater than <c>0</c>) and is not empty.
		/// </summary>
		/// <param name="rect">Rectangle to test.</param>
		/// <returns><see langword="true"/> if the specified rect has a circumference, <see langword="false"/> otherwise.</returns>

		public static bool HasCircumference(this Rect rect)
		{
			return !rect.IsEmpty && (rect.Width > 0 || rect.Height > 0);
		}

		/// <summary>
		/// Gets the circumference (i.e. (<see cref="Rect.Width"/> + <see cref="Rect.Height"/>) * 2) of specified <see cref="Rect"/>.
		/// </summary>
		/// <param name="rect">Rectangle to get circumference for.</param>
		/// <returns>Circumference of specified rectangle.</returns>
		/// <remarks>If the specified <paramref name="rect"/> is empty, then <c>0</c> will be returned.</remarks>

		public static double Circumference(this Rect rect)
		{
			// Rect.Empty would otherwise give a nonsensical perimeter from its infinite sizes.
			if (rect.IsEmpty) return 0;
			else return 2 * (rect.Width + rect.Height);
		}

		/// <summary>
		/// Gets the point in the specified <see cref="Rect"/> based on the <see cref="RelativePositions"/>.
		/// </summary>
		/// <param name="rectangle">Rectangle to get point of; must not be empty.</param>
		/// <param name="relativePosition">Relative position the determine the point.</param>
		/// <returns>Point in the specified rectangle.</returns>

		public static Point Position(this Rect rectangle, RelativePositions relativePosition)
		{
			Point result;

			// Rect.Empty has infinite and negative values, so any position computed from it would
			// be meaningless. This throws instead.
			if (rectangle.IsEmpty) throw new ArgumentException("Rectangle cannot be empty.", nameof(rectangle));

			// A rectangle of zero size has every position at its location, so the switch is
			// skipped.
			if (rectangle.Width == 0 && rectangle.Height == 0) result = rectangle.Location;
			else
			{
				switch (relativePosition)
				{
					case RelativePositions.TopLeft:
						result = rectangle.TopLeft;
						break;
					case RelativePositions.Top:
						result = rectangle.TopLeft;
						result.X += rectangle.Width / 2;
						break;
					case RelativePositions.TopRight:
						result = rectangle.TopRight;
						break;
					case RelativePositions.Left:
						result = rectangle.TopLeft;
						result.Y += rectangle.Height / 2;
						break;
					case RelativePositions.Center:
						result = rectangle.TopLeft;
						result.X += rectangle.Width / 2;
						result.Y += rectangle.Height / 2;
						break;
					case RelativePositions.Right:
						result = rectangle.TopRight;
						result.Y += rectangle.Height / 2;
						break;
					case RelativePositions.BottomLeft:
						result = rectangle.BottomLeft;
						break;
					case RelativePositions.Bottom:
						result = rectangle.BottomLeft;
                        result.X += rectangle.Width / 2;
						break;
					case RelativePositions.BottomRight:
						result = rectangle.BottomRight;
						break;
					default:
						// An unknown enum value yields (0,0) rather than a point inside the
						// rectangle.
						result = new Point();
						break;
				}
			}

			return result;
		}

		/// <summary>
		/// Adds a <see cref="Thickness"/> to a <see cref="System.Windows.Size"/>.
		/// </summary>
		/// <param name="size">Size to add border to.</param>
		/// <param name="border">Border to add.</param>
		/// <returns>A new <see cref="Size"/> containing both sizes.</returns>

		public static Size Add(this Size size, Thickness border)
		{
			// Adding a negative border can also drive a dimension below zero, and the Size
			// constructor then throws.
			return new Size(size.Width + border.Left + border.Right, size.Height + border.Top + border.Bottom);
		}

		/// <summary>
		/// Subtracts a <see cref="Thickness"/> from a <see cref="System.Windows.Size"/>.
		/// </summary>
		/// <param name="size">Size to subtract border from.</param>
		/// <param name="border">Border to subtract.</param>
		/// <returns>A new <see cref="Size"/> containing both sizes.</returns>

		public static Size Subtract(this Size size, Thickness border)
		{
			// The result is not clamped, and the Size constructor throws ArgumentException when a
			// border wider than the size would make a dimension negative. For example, width 10
			// with Left 6 and Right 6 throws.
			return new Size(size.Width - border.Left - border.Right, size.Height - border.Top - border.Bottom);
		}

		#endregion

		#region Transform

		/// <summary>
		/// Applies the specified <see cref="Func{Double, Double}"/> to transform all properties of the
		/// specified <see cref="Vector"/>.
		/// </summary>
		/// <param name="value">Vector to transform.</param>
		/// <param name="transformation">Transformation to apply.</param>
		/// <returns>
		/// Reference to the <paramref name="value"/> with all its properties <c>P</c> replaced by the
		/// <paramref name="transformation"/> output of the properties of <c>P</c>.
		/// </returns>

		public static Vector Transform(this Vector value, Func<double, double> transformation)
		{
			// Point, Vector, Size and Rect are structs, so these setters change a copy and the
			// caller's value is left as it was. The returned copy is the result.
			value.X = transformation.Invoke(value.X);
			value.Y = transformation.Invoke(value.Y);
			return value;
		}

		/// <summary>
		/// Applies the specified <see cref="Func{Double, Double}"/> to transform all properties of the
		/// specified <see cref="Point"/>.
		/// </summary>
		/// <param name="value">Point to transform.</param>
		/// <param name="transformation">Transformation to apply.</param>
		/// <returns>
		/// Reference to the <paramref name="value"/> with all its properties <c>P</c> replaced by the
		/// <paramref name="transformation"/> output of the properties of <c>P</c>.
		/// </returns>

		public static Point Transform(this Point value, Func<double, double> transformation)
		{
			value.X = transformation.Invoke(value.X);
			value.Y = transformation.Invoke(value.Y);
			return value;
		}

		/// <summary>
		/// Applies the specified <see cref="Func{Double, Double}"/> to transform all properties of the
		/// specified <see cref="Size"/>.
		/// </summary>
		/// <param name="value">Size to transform.</param>
		/// <param name="transformation">Transformation to apply.</param>
		/// <returns>
		/// Reference to the <paramref name="value"/> with all its properties <c>P</c> replaced by the
		/// <paramref name="transformation"/> output of the properties of <c>P</c>.
		/// </returns>

		public static Size Transform(this Size value, Func<double, double> transformation)
		{
			// Setting a negative Width or Height throws, so the transformation must not map sizes
			// below zero.
			value.Width = transformation.Invoke(value.Width);
			value.Height = transformation.Invoke(value.Height);
			return value;
		}

		/// <summary>
		/// Applies the specified <see cref="Func{Double, Double}"/> to transform all properties of the
		/// specified <see cref="Rect"/>.
		/// </summary>
		/// <param name="value">Rect to transform.</param>
		/// <param name="transformation">Transformation to apply.</param>
		/// <returns>
		/// Reference to the <paramref name="value"/> with all its properties <c>P</c> replaced by the
		/// <paramref name="transformation"/> output of the properties of <c>P</c>.
		/// </returns>

		public static Rect Transform(this Rect value, Func<double, double> transformation)
		{
			// Rect.Empty cannot be modified and throws here, so callers must pass a non-empty
			// rectangle.
			value.X = transformation.Invoke(value.X);
			value.Y = transformation.Invoke(value.Y);
			value.Width = transformation.Invoke(value.Width);
			value.Height = transformation.Invoke(value.Height);
			return value;
		}

		#endregion

		#region Miscellaneous

		/// <summary>
		/// Gets the rectangle which is the union of the specified <see cref="Rect"/> enumerable.
		/// </summary>
		/// <param name="rects">Enumerable of rectangles to get union of.</param>
		/// <returns>Union of rectangles.</returns>

		public static Rect Union(this IEnumerable<Rect> rects)
		{
			Rect result;

			// Starting from Empty means an empty enumerable returns Rect.Empty, and the first
			// rectangle sets the union exactly. Union with an empty rectangle leaves the result
			// unchanged.
			result = Rect.Empty;
			// Rect is a struct, and Union changes the local in place, so it must stay a variable
			// rather than a readonly value.
			foreach (Rect rect in rects) result.Union(rect);
			return result;
		}

		/// <summary>
		/// Gets the union of the parts the partitioner splits the region into; Rect.Empty when there are none.
		/// </summary>
		public static Rect PartitionsBounds(this IRectPartitioner partitioner, Rect region)
		{
			return partitioner.Partition(region)?.Union() ?? Rect.Empty;
		}

		/// <summary>
		/// Gets the rectangle which is the union of the specified <see cref="Rect3D"/> enumerable.
		/// </summary>
		/// <param name="boxes">Enumerable of boxes to get union of.</param>
		/// <returns>Union of boxes.</returns>

		public static Rect3D Union(this IEnumerable<Rect3D> boxes)
		{
			Rect3D result;

			// Same as the 2D union: no boxes gives Rect3D.Empty.
			result = Rect3D.Empty;
			foreach (Rect3D box in boxes) result.Union(box);
			return result;
		}

		/// <summary>
		/// Computes <c>Width / Height</c> of specified <see cref="Size"/>.
		/// </summary>
		/// <param name="size">Size to compute aspect ratio for.</param>
		/// <returns><c>Width / Height</c>.</returns>

		public static double AspectRatio(this Size size)
		{
			// A zero height gives infinity or NaN rather than throwing, because this is double
			// division.
			return size.Width / size.Height;
		}

		/// <summary>
		/// Transforms the specified <see cref="Point"/> by using the specified <see cref="Matrix"/>.
		/// </summary>
		/// <param name="point">Point to transform; may be <see langword="null"/>.</param>
		/// <param name="transformation">
		/// A matrix that specifies the transformation that is used; may be <see langword="null"/>.
		/// </param>
		/// <returns>
		/// Transformed point if both <paramref name="point"/> and <paramref name="transformation"/> have a value,
		/// otherwise <see langword="null"/>.
		/// </returns>

		public static Point? Transform(this Point? point, Matrix? transformation)
		{
			if (!point.HasValue || !transformation.HasValue) return null;
			else return transformation.Value.Transform(point.Value);
		}

		/// <summary>
		/// Appends the specified <see cref="Matrix"/> to the specified <see cref="System.Windows.Media.Transform"/>
		/// and returns the result as new <see cref="System.Windows.Media.Transform"/>.
		/// </summary>
		/// <param name="transform">Resulting transformation; may be <see langword="null"/>.</param>
		/// <param name="appendedTransform">Transformation that is appended to <paramref name="transform"/>.</param>
		/// <returns>
		/// <see cref="System.Windows.Media.Transform"/> containg the <paramref name="transform"/>
		/// followed by the <paramref name="appendedTransform"/>.
		/// </returns>

		public static Transform Append(this Transform transform, Matrix appendedTransform)
		{
			Matrix result;

			// A null transform counts as the identity, so the result is just the appended matrix.
			if (transform == null) result = appendedTransform;
			else
			{
				result = transform.Value;
				// Matrix.Append applies the argument after the current matrix, so points go
				// through transform first and appendedTransform second. transform.Value is a copy,
				// so the original transform is left as it was.
				result.Append(appendedTransform);
			}

			// A new MatrixTransform is always returned. The result is a snapshot and does not
			// follow later changes to the input transform.
			return new MatrixTransform(result);
		}

		/// <summary>
		/// Prepends the specified <see cref="Matrix"/> to the specified <see cref="System.Windows.Media.Transform"/>
		/// and returns the result as new <see cref="System.Windows.Media.Transform"/>.
		/// </summary>
		/// <param name="transform">Resulting transformation; may be <see langword="null"/>.</param>
		/// <param name="prependedTransform">Transformation that is prepended to <paramref name="transform"/>.</param>
		/// <returns>
		/// <see cref="System.Windows.Media.Transform"/> containg the <paramref name="prependedTransform"/>
		/// followed by the <paramref name="transform"/>.
		/// </returns>

		public static Transform Prepend(this Transform transform, Matrix prependedTransform)
		{
			Matrix result;

			if (transform == null) result = prependedTransform;
			else
			{
				result = transform.Value;
				// Prepend applies the argument first, so points go through prependedTransform and
				// then transform.
				result.Prepend(prependedTransform);
			}

			return new MatrixTransform(result);
		}

		/// <summary>
		/// Appends the specified <see cref="System.Windows.Media.Transform"/>.
		/// </summary>
		/// <param name="transform">Resulting transformation; may be <see langword="null"/>.</param>
		/// <param name="appendedTransform">Transformation that is appended to <paramref name="transform"/>.</param>
		/// <returns>
		/// <see cref="System.Windows.Media.Transform"/> containg the <paramref name="transform"/>
		/// followed by the <paramref name="appendedTransform"/>.
		/// </returns>

		public static Transform Append(this Transform transform, Transform appendedTransform)
		{
			// A null transform returns the appended instance itself, not a copy, so the caller
			// shares that object. A null appendedTransform with a non-null transform throws on
			// .Value.
			if (transform == null) return appendedTransform;
			else return Append(transform, appendedTransform.Value);
		}

		/// <summary>
		/// Prepends the specified <see cref="System.Windows.Media.Transform"/>.
		/// </summary>
		/// <param name="transform">Resulting transformation; may be <see langword="null"/>.</param>
		/// <param name="prependedTransform">Transformation that is prepended to <paramref name="transform"/>.</param>
		/// <returns>
		/// <see cref="System.Windows.Media.Transform"/> containg the <paramref name="prependedTransform"/>
		/// followed by the <paramref name="transform"/>.
		/// </returns>

		public static Transform Prepend(this Transform transform, Transform prependedTransform)
		{
			// Same sharing as Append: a null transform hands back prependedTransform itself.
			if (transform == null) return prependedTransform;
			else return Prepend(transform, prependedTransform.Value);
		}

		/// <summary>
		/// Prepends translate <see cref="System.Windows.Media.Transform"/>s to the specified <paramref name="transform"/>
		/// whith moves the <paramref name="point"/> back to the origin and to its orginal position after
		/// the <paramref name="transform"/>.
		/// </summary>
		/// <param name="transform">Resulting transformation; may be <see langword="null"/>.</param>
		/// <param name="point">Point used for translate <see cref="System.Windows.Media.Transform"/>s.</param>
		/// <returns>
		/// <see langword="null"/> if the <paramref name="transform"/> is <see langword="null"/>, otherwise
		/// <see cref="System.Windows.Media.Transform"/> containg a translate <see cref="System.Windows.Media.Transform"/> to
		/// <c>-</c><paramref name="point"/>, the <paramref name="transform"/> and a translate <see cref="System.Windows.Media.Transform"/>
		/// to <paramref name="point"/>.
		/// </returns>

		public static Transform At(this Transform transform, Point point)
		{
			TransformGroup group;
			Vector vector;

			if (transform == null) return null;
			vector = (Vector)point;
			// A point at the origin needs no translation, so the transform is returned as it is.
			// This avoids wrapping it in a group.
			if (vector.LengthSquared == 0) return transform;
			group = new TransformGroup();
			// The order matters in a TransformGroup, where children apply first to last. The point
			// is moved to the origin, transformed, then moved back, so the operation pivots on the
			// point. For example, rotating 180° at (1,1) maps (2,1) to (0,1).
			group.Children.Add(new TranslateTransform(-vector.X, -vector.Y));
			// Adding transform as a child means later changes to it are reflected in the group,
			// unlike Append and Prepend, which take a snapshot.
			group.Children.Add(transform);
			group.Children.Add(new TranslateTransform(vector.X, vector.Y));
			return group;
		}

		/// <summary>
		/// Determines the position of the specified <see cref="Visual"/> relative to the specified <paramref name="ancestor"/>
		/// <see cref="Visual"/>.
		/// </summary>
		/// <param name="descendant">
		/// <see cref="Visual"/> being a descendant of the specified <paramref name="ancestor"/>;
		/// must not be <see langword="null"/>.
		/// </param>
		/// <param name="ancestor">
		/// <see cref="Visual"/> being the parent of the specified <paramref name="descendant"/>
		/// <see cref="Visual"/>; must not be <see langword="null"/>.
		/// </param>
		/// <returns>
		/// Relative position of the <paramref name="descendant"/> <see cref="Visual"/> to the specified
		/// <paramref name="ancestor"/> <see cref="Visual"/> or <see langword="null"/> if the
		/// <paramref name="descendant"/> has no valid relative position.
		/// </returns>

		public static Point? RelativePositionToAncestor(this Visual descendant, Visual ancestor)
		{
			// TransformToAncestor throws when ancestor is not actually an ancestor, and the catch
			// turns that into null. The catch also swallows every other exception, including one
			// caused by null arguments.
			try { return descendant.TransformToAncestor(ancestor).Transform(new Point()); }
			catch { return null; }
		}

		/// <summary>
		/// Determines the position of the specified <see cref="Visual"/> relative to the specified <paramref name="descendant"/>
		/// <see cref="Visual"/>.
		/// </summary>
		/// <param name="ancestor">
		/// <see cref="Visual"/> being the parent of the specified <paramref name="descendant"/>
		/// <see cref="Visual"/>; must not be <see langword="null"/>.
		/// </param>
		/// <param name="descendant">
		/// <see cref="Visual"/> being a descendant of the specified <paramref name="ancestor"/>;
		/// must not be <see langword="null"/>.
		/// </param>
		/// <returns>
		/// Relative position of the <paramref name="ancestor"/> <see cref="Visual"/> to the specified
		/// <paramref name="descendant"/> <see cref="Visual"/> or <see langword="null"/> if the
		/// <paramref name="ancestor"/> has no valid relative position.
		/// </returns>

		public static Point? RelativePositionToDescendant(this Visual ancestor, Visual descendant)
		{
			// A Visual that is not a descendant makes TransformToDescendant throw or return null,
			// and either way the result is null.
			try { return ancestor.TransformToDescendant(descendant).Transform(new Point()); }
			catch { return null; }
		}

		#endregion

		/// <summary>
		/// <see cref="System.Windows.Media.Media3D.ScaleTransform3D"/> which scales from
		/// <see cref="LorsaRa.Common.Helper.MeterToWPFPoint"/> to exactly one pixel in the x, y and z direction.
		/// </summary>

		public static readonly ScaleTransform3D MeterToWPFPixelTransform3D = new ScaleTransform3D(LorsaRa.Common.Helper.MeterToWPFPoint, LorsaRa.Common.Helper.MeterToWPFPoint, LorsaRa.Common.Helper.MeterToWPFPoint);

		/// <summary>
		/// <see cref="System.Windows.Media.Media3D.ScaleTransform3D"/> which scales from exactly one pixel in the x, y
		/// and z direction to <see cref="LorsaRa.Common.Helper.WPFPointToMeter"/>.
		/// </summary>

		public static readonly ScaleTransform3D WPFPixelToMeterTransform3D = new ScaleTransform3D(LorsaRa.Common.Helper.WPFPointToMeter, LorsaRa.Common.Helper.WPFPointToMeter, LorsaRa.Common.Helper.WPFPointToMeter);

		#region Size3D

		/// <summary>
		/// Multiples a specified <see cref="Size3D"/> by a scalar.
		/// </summary>
		/// <param name="size">Size to multiple.</param>
		/// <param name="value">Scalar to multiple size by.</param>
		/// <returns>New size that represents the size multiplied by the scalar.</returns>

		public static Size3D Product(this Size3D size, double value)
		{
			return new Size3D(size.X * value, size.Y * value, size.Z * value);
		}

		/// <summary>
		/// Gets the center of the specified <see cref="Rect3D"/>.
		/// </summary>
		/// <param name="box">Box to get center of; must not be empty.</param>
		/// <returns>Center of the box.</returns>

		public static Point3D Center(this Rect3D box)
		{
			// Rect3D.Empty has infinite and negative sizes, so a center computed from it would be
			// meaningless.
			if (box.IsEmpty) throw new ArgumentException("Box cannot be empty.", nameof(box));

			// Uses half of each size added to the location. For example, location (0,0,0) with
			// size (4,2,6) gives the center (2,1,3).
			return box.Location + (Vector3D)box.Size.Product(0.5);
		}

		/// <summary>
		/// Determines whether the specified <see cref="Size3D"/> has an volume (i.e. the <see cref="Size3D.X"/>,
		/// <see cref="Size3D.Y"/> and <see cref="Size3D.Z"/> are greater than <c>0</c>). If the volume is empty
		/// then the specified size <see cref="Size3D.IsEmpty"/>.
		/// </summary>
		/// <param name="size">Size to test.</param>
		/// <returns><see langword="true"/> if the specified size has an volume, <see langword="false"/> otherwise.</returns>

		public static bool HasVolume(this Size3D size)
		{
			return !size.IsEmpty && size.X > 0 && size.Y > 0 && size.Z > 0;
		}

		/// <summary>
		/// Determines whether the specified <see cref="Rect3D"/> has an volume (i.e. the <see cref="Rect3D.SizeX"/>,
		/// <see cref="Rect3D.SizeY"/> and <see cref="Rect3D.SizeZ"/> are greater than <c>0</c>). If the volume is empty
		/// then the specified size <see cref="Rect3D.IsEmpty"/>.
		/// </summary>
		/// <param name="box">Rectangle to test.</param>
		/// <returns><see langword="true"/> if the specified box has an volume, <see langword="false"/> otherwise.</returns>

		public static bool HasVolume(this Rect3D box)
		{
			return !box.IsEmpty && box.Size.HasVolume();
		}

		/// <summary>
		/// Gets the volume (i.e. <see cref="Size3D.X"/> * <see cref="Size3D.Y"/> * <see cref="Size3D.Z"/>) of
		/// specified <see cref="Size3D"/>.
		/// </summary>
		/// <param name="size">Size to get volume for.</param>
		/// <returns>Volume of specified size.</returns>
		/// <remarks>If the specified <paramref name="size"/> is empty, then <c>0</c> will be returned.</remarks>

		public static double Volume(this Size3D size)
		{
			if (size.IsEmpty) return 0;
			else return size.X * size.Y * size.Z;
		}

		/// <summary>
		/// Gets the volume (i.e. <see cref="Rect3D.SizeX"/> * <see cref="Rect3D.SizeY"/> * <see cref="Rect3D.SizeZ"/>) of the
		/// specified <see cref="Rect3D"/>.
		/// </summary>
		/// <param name="box">Rectangle to get volume for.</param>
		/// <returns>Volume of specified rectangle.</returns>
		/// <remarks>If the specified <paramref name="box"/> is empty, then <c>0</c> will be returned.</remarks>

		public static double Volume(this Rect3D box)
		{
			if (box.IsEmpty) return 0;
			else return box.Size.Volume();
		}

		/// <summary>
		/// Gets the XY part out of the specified <see cref="Size3D"/>.
		/// </summary>
		/// <param name="size">Size3D to get XY part of.</param>
		/// <returns>XY part of the specified size or <see cref="Size.Empty"/> if the <paramref name="size"/> is empty.</returns>

		public static Size SizeXY(this Size3D size)
		{
			if (size.IsEmpty) return Size.Empty;
			else return new Size(size.X, size.Y);
		}

		/// <summary>
		/// Gets the XZ part out of the specified <see cref="Size3D"/>.
		/// </summary>
		/// <param name="size">Size3D to get XZ part of.</param>
		/// <returns>XZ part of the specified size or <see cref="Size.Empty"/> if the <paramref name="size"/> is empty.</returns>

		public static Size SizeXZ(this Size3D size)
		{
			if (size.IsEmpty) return Size.Empty;
			else return new Size(size.X, size.Z);
		}

		/// <summary>
		/// Gets the YZ part out of the specified <see cref="Size3D"/>.
		/// </summary>
		/// <param name="size">Size3D to get YZ part of.</param>
		/// <returns>YZ part of the specified size or <see cref="Size.Empty"/> if the <paramref name="size"/> is empty.</returns>

		public static Size SizeYZ(this Size3D size)
		{
			if (size.IsEmpty) return Size.Empty;
			else return new Size(size.Y, size.Z);
		}

		/// <summary>
		/// Gets the XY part out of the specified <see cref="Rect3D"/>.
		/// </summary>
		/// <param name="box">Rect3D to get XY part of.</param>
		/// <returns>XY part of the specified 3D rectangle or <see cref="Size.Empty"/> if the <paramref name="box"/> is empty.</returns>

		public static Size SizeXY(this Rect3D box)
		{
			if (box.IsEmpty) return Size.Empty;
			else return new Size(box.SizeX, box.SizeY);
		}

		/// <summary>
		/// Gets the XZ part out of the specified <see cref="Rect3D"/>.
		/// </summary>
		/// <param name="box">Rect3D to get XZ part of.</param>
		/// <returns>XZ part of the specified 3D rectangle or <see cref="Size.Empty"/> if the <paramref name="box"/> is empty.</returns>

		public static Size SizeXZ(this Rect3D box)
		{
			if (box.IsEmpty) return Size.Empty;
			else return new Size(box.SizeX, box.SizeZ);
		}

		/// <summary>
		/// Gets the YZ part out of the specified <see cref="Rect3D"/>.
		/// </summary>
		/// <param name="box">Rect3D to get YZ part of.</param>
		/// <returns>YZ part of the specified 3D rectangle or <see cref="Size.Empty"/> if the <paramref name="box"/> is empty.</returns>

		public static Size SizeYZ(this Rect3D box)
		{
			if (box.IsEmpty) return Size.Empty;
			else return new Size(box.SizeY, box.SizeZ);
		}

		/// <summary>
		/// Determines whether the specified <see cref="Rect3D"/> has an area (i.e. one of the planes XY, XZ, YZ has an
		/// area). If the box is empty then the specified <see cref="Rect3D"/> is empty.
		/// </summary>
		/// <param name="box">Box to test.</param>
		/// <returns><see langword="true"/> if the specified box has an area, <see langword="false"/> otherwise.</returns>

		public static bool HasArea(this Rect3D box)
		{
			// A flat box that has a zero size in one axis still has area in one of its planes, so
			// only a degenerate line or point returns false.
			return !box.IsEmpty && (box.SizeXY().HasArea() || box.SizeXZ().HasArea() || box.SizeYZ().HasArea());
		}

		/// <summary>
		/// Gets the area of the specified <see cref="Rect3D"/> (i.e. the surface of the hall). The surface is the
		/// sum of twice of the XY, XZ, YZ area: <c>2 * (xy + xz + yz)</c>.
		/// </summary>
		/// <param name="box">Box to get the area for.</param>
		/// <returns>The area of the specified box, or <c>0</c> if the box is empty.</returns>

		public static double Area(this Rect3D box)
		{
			if (box.IsEmpty) return 0;
			else return 2 * (box.SizeXY().Area() + box.SizeXZ().Area() + box.SizeYZ().Area());
		}

		#endregion

		#region Transform3D

		/// <summary>
		/// Applies the specified <see cref="Func{Double, Double}"/> to transform all properties of the
		/// specified <see cref="Vector3D"/>.
		/// </summary>
		/// <param name="value">Vector to transform.</param>
		/// <param name="transformation">Transformation to apply.</param>
		/// <returns>
		/// Reference to the <paramref name="value"/> with all its properties <c>P</c> replaced by the
		/// <paramref name="transformation"/> output of the properties of <c>P</c>.
		/// </returns>

		public static Vector3D Transform(this Vector3D value, Func<double, double> transformation)
		{
			value.X = transformation.Invoke(value.X);
			value.Y = transformation.Invoke(value.Y);
			value.Z = transformation.Invoke(value.Z);
			return value;
		}

		/// <summary>
		/// Applies the specified <see cref="Func{Double, Double}"/> to transform all properties of the
		/// specified <see cref="Point3D"/>.
		/// </summary>
		/// <param name="value">Point to transform.</param>
		/// <param name="transformation">Transformation to apply.</param>
		/// <returns>
		/// Reference to the <paramref name="value"/> with all its properties <c>P</c> replaced by the
		/// <paramref name="transformation"/> output of the properties of <c>P</c>.
		/// </returns>

		public static Point3D Transform(this Point3D value, Func<double, double> transformation)
		{
			value.X = transformation.Invoke(value.X);
			value.Y = transformation.Invoke(value.Y);
			value.Z = transformation.Invoke(value.Z);
			return value;
		}

		/// <summary>
		/// Applies the specified <see cref="Func{Double, Double}"/> to transform all properties of the
		/// specified <see cref="Size3D"/>.
		/// </summary>
		/// <param name="value">Size to transform.</param>
		/// <param name="transformation">Transformation to apply.</param>
		/// <returns>
		/// Reference to the <paramref name="value"/> with all its properties <c>P</c> replaced by the
		/// <paramref name="transformation"/> output of the properties of <c>P</c>.
		/// </returns>

		public static Size3D Transform(this Size3D value, Func<double, double> transformation)
		{
			value.X = transformation.Invoke(value.X);
			value.Y = transformation.Invoke(value.Y);
			value.Z = transformation.Invoke(value.Z);
			return value;
		}

		/// <summary>
		/// Applies the specified <see cref="Func{Double, Double}"/> to transform all properties of the
		/// specified <see cref="Rect3D"/>.
		/// </summary>
		/// <param name="value">Rect3D to transform.</param>
		/// <param name="transformation">Transformation to apply.</param>
		/// <returns>
		/// Reference to the <paramref name="value"/> with all its properties <c>P</c> replaced by the
		/// <paramref name="transformation"/> output of the properties of <c>P</c>.
		/// </returns>

		public static Rect3D Transform(this Rect3D value, Func<double, double> transformation)
		{
			// Uses the Point3D and Size3D overloads. A Size3D setter throws on a negative result,
			// and an empty Rect3D throws when it is modified.
			value.Location = value.Location.Transform(transformation);
			value.Size = value.Size.Transform(transformation);
			return value;
		}

		#endregion

		#region Interval

		/// <summary>
		/// Gets the X properties of a <see cref="Containments.DoubleInterval"/> of the specified <see cref="Rect3D"/>.
		/// </summary>
		/// <param name="value">Instance of <see cref="Rect3D"/> to get X interval from.</param>
		/// <returns><see cref="Containments.DoubleInterval"/> from <see cref="Rect3D.X"/> to <see cref="Rect3D.X"/> + <see cref="Rect3D.SizeX"/>.</returns>

		public static Containments.DoubleInterval XInterval(this Rect3D value)
		{
			// Both ends are inclusive, so a zero-size box still gives a single-point interval. An
			// empty Rect3D would give infinite bounds here because there is no IsEmpty guard.
			return new Containments.DoubleInterval(value.X, true, value.X + value.SizeX, true);
		}

		/// <summary>
		/// Gets the Y properties of a <see cref="Containments.DoubleInterval"/> of the specified <see cref="Rect3D"/>.
		/// </summary>
		/// <param name="value">Instance of <see cref="Rect3D"/> to get Y interval from.</param>
		/// <returns><see cref="Containments.DoubleInterval"/> from <see cref="Rect3D.Y"/> to <see cref="Rect3D.Y"/> + <see cref="Rect3D.SizeY"/>.</returns>

		public static Containments.DoubleInterval YInterval(this Rect3D value)
		{
			return new Containments.DoubleInterval(value.Y, true, value.Y + value.SizeY, true);
		}

		/// <summary>
		/// Gets the Z properties of a <see cref="Containments.DoubleInterval"/> of the specified <see cref="Rect3D"/>.
		/// </summary>
		/// <param name="value">Instance of <see cref="Rect3D"/> to get Z interval from.</param>
		/// <returns><see cref="Containments.DoubleInterval"/> from <see cref="Rect3D.Z"/> to <see cref="Rect3D.Z"/> + <see cref="Rect3D.SizeZ"/>.</returns>

		public static Containments.DoubleInterval ZInterval(this Rect3D value)
		{
			return new Containments.DoubleInterval(value.Z, true, value.Z + value.SizeZ, true);
		}

		#endregion

		#region Miscellaneous

		/// <summary>
		/// Computes <c>X / Y</c> of specified <see cref="Size3D"/>.
		/// </summary>
		/// <param name="size">Size to compute aspect ratio for.</param>
		/// <returns><c>X / Y</c>.</returns>

		public static double AspectRatioXY(this Size3D size)
		{
			// A zero Y gives infinity or NaN and does not throw.
			return size.X / size.Y;
		}

		/// <summary>
		/// Computes <c>Z / Y</c> of specified <see cref="Size3D"/>.
		/// </summary>
		/// <param name="size">Size to compute aspect ratio for.</param>
		/// <returns><c>Z / Y</c>.</returns>

		public static double AspectRatioZY(this Size3D size)
		{
			return size.Z / size.Y;
		}

		/// <summary>
		/// Replaces the line with the interval's endpoints only when the interval is strictly
		/// shorter than the line, and keeps the line's direction. For example, with start 10, end 0
		/// and interval [2, 5], the result is start 5, end 2 and the method returns true. When the
		/// lengths are equal or the interval is longer, the line is unchanged and the method
		/// returns false.
		/// </summary>
		private static bool CropLine(this Containments.DoubleInterval lineIntersection, ref double lineStart, ref double lineEnd)
		{
			double length;
			bool reverse;

			length = lineEnd - lineStart;
			// A negative length means the line runs from high to low, so the interval endpoints
			// are written in swapped order to keep that direction.
			reverse = length < 0;
			if (reverse) length *= -1;
			if (lineIntersection.Length < length)
			{
				if (reverse)
				{
					lineStart = lineIntersection.ToValue;
					lineEnd = lineIntersection.FromValue;
				}
				else
				{
					lineStart = lineIntersection.FromValue;
					lineEnd = lineIntersection.ToValue;
				}

				return true;
			}

			return false;
		}

		/// <summary>
		/// Transforms the specified <see cref="Point3D"/> by using the specified <see cref="Matrix3D"/>.
		/// </summary>
		/// <param name="point">Point to transform; may be <see langword="null"/>.</param>
		/// <param name="transformation">
		/// A 3-D matrix that specifies the transformation that is used. May be <see langword="null"/>.
		/// </param>
		/// <returns>
		/// Transformed point if both <paramref name="point"/> and <paramref name="transformation"/> have a value,
		/// otherwise <see langword="null"/>.
		/// </returns>

		public static Point3D? Transform(this Point3D? point, Matrix3D? transformation)
		{
			if (!point.HasValue || !transformation.HasValue) return null;
			else return transformation.Value.Transform(point.Value);
		}

		/// <summary>
		/// Appends the specified <see cref="Matrix3D"/> to the specified
		/// <see cref="System.Windows.Media.Media3D.Transform3D"/> and returns the result as new
		/// <see cref="System.Windows.Media.Media3D.Transform3D"/>.
		/// </summary>
		/// <param name="transform">Resulting transformation; may be <see langword="null"/>.</param>
		/// <param name="appendedTransform">Transformation that is appended to <paramref name="transform"/>.</param>
		/// <returns>
		/// <see cref="System.Windows.Media.Media3D.Transform3D"/> containg the <paramref name="transform"/>
		/// followed by the <paramref name="appendedTransform"/>.
		/// </returns>

		public static Transform3D Append(this Transform3D transform, Matrix3D appendedTransform)
		{
			Matrix3D result;

			if (transform == null) result = appendedTransform;
			else
			{
				result = transform.Value;
				result.Append(appendedTransform);
			}

			return new MatrixTransform3D(result);
		}

		/// <summary>
		/// Prepends the specified <see cref="Matrix3D"/> to the specified
		/// <see cref="System.Windows.Media.Media3D.Transform3D"/> and returns the result as new
		/// <see cref="System.Windows.Media.Media3D.Transform3D"/>.
		/// </summary>
		/// <param name="transform">Resulting transformation; may be <see langword="null"/>.</param>
		/// <param name="prependedTransform">Transformation that is prepended to <paramref name="transform"/>.</param>
		/// <returns>
		/// <see cref="System.Windows.Media.Media3D.Transform3D"/> containg the <paramref name="prependedTransform"/>
		/// followed by the <paramref name="transform"/>.
		/// </returns>

		public static Transform3D Prepend(this Transform3D transform, Matrix3D prependedTransform)
		{
			Matrix3D result;

			if (transform == null) result = prependedTransform;
			else
			{
				result = transform.Value;
				result.Prepend(prependedTransform);
			}

			return new MatrixTransform3D(result);
		}

		/// <summary>
		/// Appends the specified <see cref="System.Windows.Media.Media3D.Transform3D"/>.
		/// </summary>
		/// <param name="transform">Resulting transformation; may be <see langword="null"/>.</param>
		/// <param name="appendedTransform">Transformation that is appended to <paramref name="transform"/>.</param>
		/// <returns>
		/// <see cref="System.Windows.Media.Media3D.Transform3D"/> containg the <paramref name="transform"/>
		/// followed by the <paramref name="appendedTransform"/>.
		/// </returns>

		public static Transform3D Append(this Transform3D transform, Transform3D appendedTransform)
		{
			if (transform == null) return appendedTransform;
			else return transform.Append(appendedTransform.Value);
		}

		/// <summary>
		/// Prepends the specified <see cref="System.Windows.Media.Media3D.Transform3D"/>.
		/// </summary>
		/// <param name="transform">Resulting transformation; may be <see langword="null"/>.</param>
		/// <param name="prependedTransform">Transformation that is prepended to <paramref name="transform"/>.</param>
		/// <returns>
		/// <see cref="System.Windows.Media.Media3D.Transform3D"/> containg the <paramref name="prependedTransform"/>
		/// followed by the <paramref name="transform"/>.
		/// </returns>

		public static Transform3D Prepend(this Transform3D transform, Transform3D prependedTransform)
		{
			if (transform == null) return prependedTransform;
			else return transform.Prepend(prependedTransform.Value);
		}

		/// <summary>
		/// Prepends translate <see cref="System.Windows.Media.Media3D.Transform3D"/>s to the specified <paramref name="transform"/>
		/// whith moves the <paramref name="point"/> back to the origin and to its orginal position after
		/// the <paramref name="transform"/>.
		/// </summary>
		/// <param name="transform">Resulting transformation; may be <see langword="null"/>.</param>
		/// <param name="point">Point used for translate <see cref="System.Windows.Media.Media3D.Transform3D"/>s.</param>
		/// <returns>
		/// <see langword="null"/> if the <paramref name="transform"/> is <see langword="null"/>, otherwise
		/// <see cref="System.Windows.Media.Media3D.Transform3D"/> containg a translate <see cref="System.Windows.Media.Media3D.Transform3D"/> to
		/// <c>-</c><paramref name="point"/>, the <paramref name="transform"/> and a translate <see cref="System.Windows.Media.Media3D.Transform3D"/>
		/// to <paramref name="point"/>.
		/// </returns>

		public static Transform3D At(this Transform3D transform, Point3D point)
		{
			Transform3DGroup group;
			Vector3D vector;

			if (transform == null) return null;
			vector = (Vector3D)point;
			// A point at the origin returns the transform itself, with no group.
			if (vector.LengthSquared == 0) return transform;
			group = new Transform3DGroup();
			// Children apply in order: translate by -point, apply transform, translate back. This
			// pivots the 3D transform around the point.
			group.Children.Add(new TranslateTransform3D(-vector));
			group.Children.Add(transform);
			group.Children.Add(new TranslateTransform3D(vector));
			return group;
		}

		/// <summary>
		/// Gets the bounds of the specified 3D rectangle after the specified <paramref name="transform"/> has been applied.
		/// </summary>
		/// <param name="transform"><see cref="Matrix3D"/> to apply on the specified 3D rectangle.</param>
		/// <param name="box">Rectangle to transform.</param>
		/// <returns>
		/// 3D rectangle which contains the transformed 3D rectangle.
		/// </returns>

		public static Rect3D TransformBounds(this Matrix3D transform, Rect3D box)
		{
			double xMin, yMin, zMin, xMax, yMax, zMax;
			Point3D[] points;
			Point3D point;

			// Identity returns the box unchanged without building corners, which also keeps
			// Rect3D.Empty as it is. For an empty box under any other matrix, the corner
			// arithmetic below would run on the infinite sizes of the empty box.
			if (transform.IsIdentity) return box;

			xMin = box.X;
			yMin = box.Y;
			zMin = box.Z;
			xMax = box.X + box.SizeX;
			yMax = box.Y + box.SizeY;
			zMax = box.Z + box.SizeZ;
			// All eight corners are transformed because rotation or shear can move any corner to
			// an extreme. Transforming only the min and max corners would give too small a box.
			points = new Point3D[] { new Point3D(xMin, yMin, zMin), new Point3D(xMin, yMin, zMax), new Point3D(xMin, yMax, zMin), new Point3D(xMin, yMax, zMax),
				new Point3D(xMax, yMin, zMin), new Point3D(xMax, yMin, zMax), new Point3D(xMax, yMax, zMin), new Point3D(xMax, yMax, zMax) };
			// Transform(Point3D[]) writes the results back into the same array, so points holds
			// the transformed corners after this call.
			transform.Transform(points);
			point = points[0];
			// The extremes are seeded from the first transformed corner rather than from the
			// original box, because the transform can move every coordinate past the old bounds.
			xMin = xMax = point.X;
			yMin = yMax = point.Y;
			zMin = zMax = point.Z;
			// The loop starts at index 1 because corner 0 already seeded the minimum and maximum
			// values.
			for (int pointIndex = 1; pointIndex < points.Length; pointIndex++)
			{
				point = points[pointIndex];
				xMin = Math.Min(xMin, point.X);
				yMin = Math.Min(yMin, point.Y);
				zMin = Math.Min(zMin, point.Z);
				xMax = Math.Max(xMax, point.X);
				yMax = Math.Max(yMax, point.Y);
				zMax = Math.Max(zMax, point.Z);
			}

			// The width is max minus min, so it is never negative. For example, x values of -3 and
			// 4 give X -3 and SizeX 7.
			return new Rect3D(xMin, yMin, zMin, xMax - xMin, yMax - yMin, zMax - zMin);
		}

		/// <summary>
		/// Determines if the specified <see cref="System.Windows.Media.Media3D.Transform3D"/> transforms one object to another object.
		/// </summary>
		/// <param name="transform">Transformation to test</param>
		/// <returns>
		/// <see langword="true"/> if <paramref name="transform"/> is not <see langword="null"/> an its value is not identity, otherwise <see langword="false"/>.
		/// </returns>
		/// <remarks>
		/// Assumes that the owner of the specified transform handles the <see cref="System.Windows.Media.Media3D.Transform3D"/> as an identity the same way.
		/// </remarks>

		public static bool Transforms(this Transform3D transform)
		{
			if (transform == null) return false;
			else if (transform == Transform3D.Identity) return false;
			else return !transform.Value.IsIdentity;
		}

		/// <summary>
		/// Determines if the specified <see cref="System.Windows.Media.Transform"/> transforms one object to another object.
		/// </summary>
		/// <param name="transform">Transformation to test</param>
		/// <returns>
		/// <see langword="true"/> if <paramref name="transform"/> is not <see langword="null"/> an its value is not identity, otherwise <see langword="false"/>.
		/// </returns>
		/// <remarks>
		/// Assumes that the owner of the specified transform handles the <see cref="System.Windows.Media.Transform"/> as an identity the same way.
		/// </remarks>

		public static bool Transforms(this Transform transform)
		{
			if (transform == null) return false;
			else if (transform == System.Windows.Media.Transform.Identity) return false;
			else return !transform.Value.IsIdentity;
		}

		/// <summary>
		/// Tests whether the specified <see cref="System.Windows.Media.Media3D.Transform3D"/> is a valid transformation and gets the inverse transformation if available.
		/// </summary>
		/// <param name="transform">Transformation to test and get inverse for.</param>
		/// <param name="inverseTransform">Inversely transformation of <paramref name="transform"/> or <see langword="null"/> if the transformation is not invertible or <paramref name="transform"/> is <see langword="null"/>.</param>
		/// <returns>
		/// <see langword="true"/> if <paramref name="transform"/> is not <see langword="null"/> and its value is not identity and decomposition of the transformation is valid,
		/// otherwise <see langword="false"/>.
		/// </returns>

		public static bool Transforms(this Transform3D transform, out Transform3D inverseTransform)
		{
			bool result;

			result = transform.Transforms();
			// Inverse yields null for a transform that cannot be inverted, and
			// ValidateInvertibleArgument turns that null into an exception.
			if (result) inverseTransform = transform.Inverse as Transform3D;
			else inverseTransform = transform;
			return result;
		}

		/// <summary>
		/// Determines whether the specified <see cref="System.Windows.Media.Media3D.Transform3D"/> transforms one object to another object and tests whether the specified transformation is invertible.
		/// </summary>
		/// <param name="transform">Transformation to determine if it transforms objects and also to check if it is invertible.</param>
		/// <param name="name">
		/// String that contains the name of the parameter that <paramref name="transform"/>  represents
		/// and is used for information if the transformation is not invertible.
		/// </param>
		/// <param name="inverseTransform">Inverse transformation or <see langword="null"/>.</param>
		/// <returns>
		/// <see langword="true"/> if the specified <paramref name="transform"/> transforms one object to another object, otherwise <see langword="false"/>.
		/// </returns>
		/// <exception cref="System.ArgumentException">
		/// The specified <paramref name="transform"/> transforms one object to another object and the <paramref name="transform"/> cannoes be inverted.
		/// </exception>

		public static bool ValidateInvertibleArgument(this Transform3D transform, string name, out Transform3D inverseTransform)
		{
			bool result;

			result = transform.Transforms(out inverseTransform);
			if (result && inverseTransform == null) throw new ArgumentException("Transformation is not invertible.", name);
			return result;
		}

		/// <summary>
		/// Determines if the specified <see cref="System.Windows.Media.Media3D.Matrix3D"/> transforms one object to another object.
		/// </summary>
		/// <param name="transform">Transformation to test</param>
		/// <returns>
		/// <see langword="true"/> if <paramref name="transform"/> is not <see langword="null"/> an its value is not identity, otherwise <see langword="false"/>.
		/// </returns>
		/// <remarks>
		/// Assumes that the owner of the specified transform handles the <see cref="System.Windows.Media.Media3D.Transform3D"/> as an identity the same way.
		/// </remarks>

		public static bool Transforms(this Matrix3D? transform)
		{
			// A null matrix counts as not transforming, the same as the identity.
			if (transform.HasValue) return !transform.Value.IsIdentity;
			else return false;
		}

		/// <summary>
		/// Tests whether the specified <see cref="System.Windows.Media.Media3D.Matrix3D"/> is a valid transformation and gets the inverse transformation if available.
		/// </summary>
		/// <param name="transform">Transformation to test and get inverse for.</param>
		/// <param name="inverseTransform">Inversely transformation of <paramref name="transform"/> or <see langword="null"/> if the transformation is not invertible or <paramref name="transform"/> is <see langword="null"/>.</param>
		/// <returns>
		/// <see langword="true"/> if <paramref name="transform"/> is not <see langword="null"/> and its value is not identity and decomposition of the transformation is valid,
		/// otherwise <see langword="false"/>.
		/// </returns>

		public static bool Transforms(this Matrix3D transform, out Matrix3D? inverseTransform)
		{
			if (transform.IsIdentity)
			{
				// The identity returns false but still hands back the identity as its inverse, so
				// callers get a usable matrix even when there is nothing to undo.
				inverseTransform = Matrix3D.Identity;
				return false;
			}
			else if (transform.HasInverse && !double.IsNaN(transform.Determinant))
			{
				// Invert runs on the local copy because Matrix3D is a struct, so the caller's
				// matrix is left as it was. The HasInverse and NaN checks before it keep Invert
				// from throwing on a singular matrix or one containing NaN.
				transform.Invert();
				inverseTransform = transform;
				return true;
			}
			else
			{
				// A matrix that is not the identity but cannot be inverted still counts as
				// transforming and returns true with a null inverse. ValidateInvertibleArgument
				// relies on exactly this pairing to throw.
				inverseTransform = null;
				return true;
			}
		}

		/// <summary>
		/// Tests whether the specified <see cref="System.Windows.Media.Media3D.Matrix3D"/> is not <see langword="null"/> and also a valid transformation and gets the inverse transformation if available.
		/// </summary>
		/// <param name="transform">Transformation to test and get inverse for.</param>
		/// <param name="inverseTransform">Inversely transformation of <paramref name="transform"/> or <see langword="null"/> if the transformation is not invertible or <paramref name="transform"/> is <see langword="null"/>.</param>
		/// <returns>
		/// <see langword="true"/> if <paramref name="transform"/> is not <see langword="null"/> and its value is not identity and decomposition of the transformation is valid,
		/// otherwise <see langword="false"/>.
		/// </returns>

		public static bool Transforms(this Matrix3D? transform, out Matrix3D? inverseTransform)
		{
			bool result;

			result = transform.Transforms();
			// The inner call assigns inverseTransform on every path, which satisfies the out
			// parameter in the true branch.
			if (result) transform.Value.Transforms(out inverseTransform);
			else inverseTransform = transform;
			return result;
		}

		/// <summary>
		/// Determines whether the specified <see cref="System.Windows.Media.Media3D.Matrix3D"/> transforms one object to another object and tests whether the specified transformation is invertible.
		/// </summary>
		/// <param name="transform">Transformation to determine if it transforms objects and also to check if it is invertible.</param>
		/// <param name="name">
		/// String that contains the name of the parameter that <paramref name="transform"/>  represents
		/// and is used for information if the transformation is not invertible.
		/// </param>
		/// <param name="inverseTransform">Inverse transformation or <see langword="null"/>.</param>
		/// <returns>
		/// <see langword="true"/> if the specified <paramref name="transform"/> transforms one object to another object, otherwise <see langword="false"/>.
		/// </returns>
		/// <exception cref="System.ArgumentException">
		/// The specified <paramref name="transform"/> transforms one object to another object and the <paramref name="transform"/> cannoes be inverted.
		/// </exception>

		public static bool ValidateInvertibleArgument(this Matrix3D transform, string name, out Matrix3D inverseTransform)
		{
			Matrix3D? nullableInverse;
			bool result;

			result = transform.Transforms(out nullableInverse);
			if (result && nullableInverse == null) throw new ArgumentException("Transformation is not invertible.", name);
			// This is reached only when result is false with the identity inverse, or true with a
			// non-null inverse, because the throw above handles true with null. So .Value always
			// has a value here.
			inverseTransform = nullableInverse.Value;
			return result;
		}

		/// <summary>
		/// Determines whether the specified <see cref="System.Windows.Media.Media3D.Matrix3D"/> transforms one object to another object and tests whether the specified transformation is invertible.
		/// </summary>
		/// <param name="transform">Transformation to determine if it transforms objects and also to check if it is invertible.</param>
		/// <param name="name">
		/// String that contains the name of the parameter that <paramref name="transform"/>  represents
		/// and is used for information if the transformation is not invertible.
		/// </param>
		/// <param name="inverseTransform">Inverse transformation or <see cref="Matrix3D.Identity"/> if the transformation is not invertible.</param>
		/// <returns>
		/// <see langword="true"/> if the specified <paramref name="transform"/> transforms one object to another object, otherwise <see langword="false"/>.
		/// </returns>
		/// <exception cref="System.ArgumentException">
		/// The specified <paramref name="transform"/> transforms one object to another object and the <paramref name="transform"/> cannoes be inverted.
		/// </exception>

		public static bool ValidateInvertibleArgument(this Matrix3D? transform, string name, out Matrix3D inverseTransform)
		{
			// A null matrix gives false with the identity as its inverse, so the out value is
			// always usable.
			if (transform.HasValue) return transform.Value.ValidateInvertibleArgument(name, out inverseTransform);
			else
			{
				inverseTransform = Matrix3D.Identity;
				return false;
			}
		}

		#endregion

		#region Misc

		/// <summary>
		/// Computes the Product of a <see cref="Thickness"/> and a scalar.
		/// </summary>
		/// <param name="thickness">Thickness to the multiply.</param>
		/// <param name="value">Scalar to multiply thickness by.</param>
		/// <returns>Product of the Thickness and the scalar.</returns>

		public static Thickness Multiple(this Thickness thickness, double value)
		{
			// Each side is scaled independently. For example, (1, 2, 3, 4) × 2 gives (2, 4, 6, 8).
			// A negative scalar produces a negative thickness.
			return new Thickness(thickness.Left * value, thickness.Top * value, thickness.Right * value, thickness.Bottom * value);
		}

		/// <summary>
		/// Adds a value changed handler for the specified dependency property.
		/// </summary>
		/// <param name="d"><see cref="System.Windows.DependencyObject"/> to add <paramref name="handler"/> to; must not be <see langword="null"/>.</param>
		/// <param name="property"><see cref="System.Windows.DependencyProperty"/> to add a value changed <paramref name="handler"/> for.</param>
		/// <param name="handler">Value changed <see cref="EventHandler"/> to add.</param>

		public static void AddValueChangedHandler(this DependencyObject d, DependencyProperty property, EventHandler handler)
		{
			// The descriptor is looked up for the runtime type, so properties registered on a
			// subclass are found. When no descriptor exists, the handler is silently not attached.
			var descriptor = System.ComponentModel.DependencyPropertyDescriptor.FromProperty(property, d.GetType());
			// AddValueChanged holds a strong reference to the handler, so every add needs a
			// matching RemoveValueChangedHandler, or d stays reachable through it.
			if (descriptor != null) descriptor.AddValueChanged(d, handler);
		}

		/// <summary>
		/// Removes a value changed handler for the specified dependency property.
		/// </summary>
		/// <param name="d"><see cref="System.Windows.DependencyObject"/> to remove <paramref name="handler"/> from; must not be <see langword="null"/>.</param>
		/// <param name="property"><see cref="System.Windows.DependencyProperty"/> to remove a value changed <paramref name="handler"/> for.</param>
		/// <param name="handler">Value changed <see cref="EventHandler"/> to remove.</param>

		public static void RemoveValueChangedHandler(this DependencyObject d, DependencyProperty property, EventHandler handler)
		{
			// The lookup must use the same property and runtime type as the add, or the descriptor
			// does not match and the handler stays attached.
			var descriptor = System.ComponentModel.DependencyPropertyDescriptor.FromProperty(property, d.GetType());
			if (descriptor != null) descriptor.RemoveValueChanged(d, handler);
		}

		#endregion

		#region ImageData

		/// <summary>
		/// Converts the specified <see cref="ImageData"/> to <see cref="System.Windows.Media.Imaging.BitmapImage"/>.
		/// </summary>
		/// <param name="imageData"><see cref="ImageData"/> to convert; must not be <see langword="null"/>.</param>
		/// <returns>
		/// Converted <see cref="System.Windows.Media.Imaging.BitmapImage"/> if the conversion succeeds, otherwise <see langword="null"/>.
		/// </returns>

		public static System.Windows.Media.Imaging.BitmapImage ToImageSource(this ImageData imageData)
		{
			ValidationHelper.ValidateNonNullArgument(imageData, nameof(imageData));
			try
			{
				var result = new System.Windows.Media.Imaging.BitmapImage();
				// DecodePixelWidth, DecodePixelHeight and StreamSource are accepted only between
				// BeginInit and EndInit.
				result.BeginInit();
				// Setting both decode dimensions forces the stored pixel size, which can distort
				// the image when Width and Height do not match the encoded aspect ratio.
				result.DecodePixelWidth = imageData.Width;
				result.DecodePixelHeight = imageData.Height;
				result.StreamSource = new System.IO.MemoryStream(imageData.Data);
				// Without a CacheOption, the image may read the stream lazily. The MemoryStream is
				// therefore never disposed here and stays owned by the BitmapImage.
				result.EndInit();
				return result;
			}
			catch (Exception exception) { ApplicationLog.Instance.AddException(exception); return null; }
		}

		/// <summary>
		/// Converts a bitmap image file to <see cref="ImageData"/> holding its content encoded as PNG.
		/// </summary>
		/// <param name="fileName">Path and name of the image file; must not be <see langword="null"/>.</param>
		/// <returns><see cref="ImageData"/> of the specified image file.</returns>

		public static ImageData CreateImageData(string fileName)
		{
			byte[] data;
			var encoder = new System.Windows.Media.Imaging.PngBitmapEncoder();

			// BitmapFrame.Create with a Uri requires fileName to be absolute, or the Uri
			// constructor throws UriFormatException. Decoding errors are not caught here.
			encoder.Frames.Add(System.Windows.Media.Imaging.BitmapFrame.Create(new Uri(fileName)));
			using (var stream = new System.IO.MemoryStream())
			{
				encoder.Save(stream);
				data = stream.ToArray();
			}

			// The size is read from the first frame, which is the only frame added to the encoder.
			return new ImageData(encoder.Frames[0].PixelWidth, encoder.Frames[0].PixelHeight, data);
		}

		#endregion

		#region Serialization

		/// <summary>
		/// Adds the XML activators and parsers to the specified <see cref="IDictionary{String, IObjectActivator}"/> and
		/// <see cref="IDictionary{String, IXmlParser}"/>.
		/// </summary>
		/// <param name="version">Version of XML file format.</param>
		/// <param name="activators">
		/// <see cref="IDictionary{String, IObjectActivator}"/> to add activators to; must not be <see langword="null"/>.
		/// </param>
		/// <param name="parsers">
		/// <see cref="IDictionary{String, IXmlParser}"/> to add parsers to; must not be <see langword="null"/>.
		/// </param>

		public static void AddXMLActivators(int version, IDictionary<string, XML.IObjectActivator> activators, IDictionary<string, XML.IXmlParser> parsers)
		{
			// Types are keyed by their full name, and this key must match the one the reader looks
			// up. Assigning by index replaces any activator already registered.
			activators[typeof(Size).ToString()] = new XML.DelegateActivator<Size>((data) =>
			{
				// The casts assume the stored values read back as double. Any other stored type,
				// or a missing value, makes the unboxing fail.
				return new Size((double)data.GetPropertyValue(nameof(Size.Width)), (double)data.GetPropertyValue(nameof(Size.Height)));
			}, null);

			activators[typeof(Thickness).ToString()] = new XML.DelegateActivator<Thickness>((data) =>
			{
				// The argument order Left, Top, Right, Bottom matches the Thickness constructor,
				// and the names match those written by AddXMLSerializators.
				return new Thickness((double)data.GetPropertyValue(nameof(Thickness.Left)), (double)data.GetPropertyValue(nameof(Thickness.Top)),
					(double)data.GetPropertyValue(nameof(Thickness.Right)), (double)data.GetPropertyValue(nameof(Thickness.Bottom)));
			}, null);

			// The version parameter is not consulted, so the same activators are registered for
			// every file format version.
			XML.Helper.AddEnumParser<System.Printing.PageOrientation>(parsers);
		}

		/// <summary>
		/// Adds the XML serializators and writers to the specified <see cref="XML.IWriter"/>.
		/// </summary>
		/// <param name="writer">
		/// <see cref="XML.IWriter"/> to add serializators and writers to; must not be <see langword="null"/>.
		/// </param>

		public static void AddXMLSerializators(XML.IWriter writer)
		{
			writer.Serializators[typeof(Size)] = new XML.DelegateSerializator<Size>((size, data) =>
			{
				// The property names here are the keys the activators read back, so renaming one
				// side breaks loading of existing files.
				data.AddValueType(size.Width, nameof(Size.Width));
				data.AddValueType(size.Height, nameof(Size.Height));
			});

			writer.Serializators[typeof(Thickness)] = new XML.DelegateSerializator<Thickness>((thickness, data) =>
			{
				data.AddValueType(thickness.Left, nameof(Thickness.Left));
				data.AddValueType(thickness.Top, nameof(Thickness.Top));
				data.AddValueType(thickness.Right, nameof(Thickness.Right));
				data.AddValueType(thickness.Bottom, nameof(Thickness.Bottom));
			});

			// PageOrientation is written as its name, which matches the enum parser registered in
			// AddXMLActivators.
			writer.XmlWriters[typeof(System.Printing.PageOrientation)] = XML.Helper.ToStringWriter;
		}

		#endregion
	}
}
