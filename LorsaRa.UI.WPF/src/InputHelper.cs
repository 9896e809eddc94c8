using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using LorsaRa.UI.WPF.Properties;

namespace LorsaRa.UI.WPF
{
    /// <summary>
    /// Provides static functions for handling input tasks.
    /// </summary>
    public static class InputHelper
    {
        #region Static fields

        static int _mouseDoubleClickTime = System.Windows.Forms.SystemInformation.DoubleClickTime;

        static Size _mouseDoubleClickRegionSize = new Size(2, 2);

        /// <summary>
        /// The timer is bound to the dispatcher of the thread that first touches this class,
        /// because static initialisation runs there. It starts disabled, so no click is pending
        /// until MouseClickWaitsForDoubleClickStart runs.
        /// </summary>
        static DispatcherTimer _mouseDoubleClickTimer = new DispatcherTimer(
            TimeSpan.FromMilliseconds(MouseDoubleClickTime),
            DispatcherPriority.Input, OnMouseDoubleClickTimer, Dispatcher.CurrentDispatcher) {IsEnabled = false};

        static Point _mouseClickPosition;

        #endregion


        #region Static properties

        /// <summary>
        /// Gets or sets the greatest amount of time, in milliseconds, that can elapse between 
        /// consecutive clicks for the operating system to consider the mouse action a double-click.
        /// </summary>
        /// <value>A value greater or equal 0 which represents the maximum interval between double-clicks.</value>
        public static int MouseDoubleClickTime
        {
            get { return _mouseDoubleClickTime; }

            set
            {
                // Negative values are rejected, so the interval is never below zero.
                LorsaRa.Common.ValidationHelper.ValidateArgument(value, 0,
                    LorsaRa.Common.ComparisonOperators.GreaterThanOrEqual, nameof(MouseDoubleClickTime));

                _mouseDoubleClickTime = value;
                // A zero interval turns the delay off. A click that is already waiting is run at
                // once instead of waiting on a timer that would no longer mean anything.
                if (value == 0)
                {
                    MouseClickWaitsForDoubleClickEnd(true);
                }
                else
                {
                    // A non-zero value only changes the interval. A click that is already pending
                    // keeps waiting on the same timer with the new interval.
                    _mouseDoubleClickTimer.Interval = TimeSpan.FromMilliseconds(MouseDoubleClickTime);
                }
            }
        }

        /// <summary>
        /// Gets or sets the area where mouse clicks of a double-click action must occur.
        /// </summary>
        /// <remarks>
        /// The value contains the size of the region half of the maximum size of both sides.
        /// In other words the mouse click position takes the center of the region where the 
        /// entire double-click area is width by ``value.Width * 2`` and height by ``value.Height * 2``.
        /// </remarks>
        public static Size MouseDoubleClickRegionSize
        {
            get { return _mouseDoubleClickRegionSize; }

            set { _mouseDoubleClickRegionSize = value; }
        }

        /// <summary>
        /// Gets a value indicating if a mouse-click is waiting whether or
        /// not a double-click has been finished.
        /// </summary>
        public static bool MouseClickWaitsForDoubleClick => _mouseDoubleClickTimer.IsEnabled;

        /// <summary>
        /// Gets position where the last mouse-click occurred on the main window.
        /// </summary>
        public static Point MouseClickPosition => _mouseClickPosition;

        #endregion


        #region Extension methods

        #region MouseEventArgs

        /// <summary>
        /// Gets a value indicating whether or not the click position is within the actual
        /// double-click region.
        /// </summary>
        /// <param name="e">The <see cref="MouseEventArgs"/> instance which contains the event data.</param>
        /// <returns><b>true</b> if the vale is within the double-click region; otherwise <b>false</b>.</returns>
        public static bool IsPositionInDoubleClickRegion(this MouseEventArgs e)
        {
            // The offset is measured against the first click's position, both relative to the main
            // window, so the two positions are comparable.
            var difference = MouseClickPosition - e.GetPosition(Application.Current.MainWindow);
            // The offset is doubled because the region is centred on the first click. With the
            // default 2 x 2 region, the second click may be at most 1 pixel away on each axis; 1.5
            // pixels gives 3, which is outside.
            var sizeOfDoubleClickArea = new Size(Math.Abs(difference.X) * 2, Math.Abs(difference.Y) * 2);

            return sizeOfDoubleClickArea.Width <= MouseDoubleClickRegionSize.Width &&
                   sizeOfDoubleClickArea.Height <= MouseDoubleClickRegionSize.Height;
        }

        /// <summary>
        /// Gets a value indicating whether or not a pressed mouse button will be recognized as a mouse-drag action
        /// instead of an simple click within the double-click region.
        /// </summary>
        /// <param name="buttonDownPosition">The position where the mouse button was pressed.</param>
        /// <param name="buttonUpPosition">The position where the mouse button was released.</param>
        /// <returns><c>true</c> if the convenient mouse-button is pressed; otherwise <c>false</c>.</returns>
        public static bool IsMouseDrag(Point buttonDownPosition, Point buttonUpPosition)
        {
            // This uses the same doubling as the double-click region. With a 2 x 2 region, moving
            // 2 pixels on X gives a width of 4, which is greater than 2 and counts as a drag.
            // Moving 1 pixel gives exactly 2, which is still a click.
            var pixelOfDrag = new Size(
                Math.Abs(buttonDownPosition.X - buttonUpPosition.X) * 2,
                Math.Abs(buttonDownPosition.Y - buttonUpPosition.Y) * 2);

            return pixelOfDrag.Width > MouseDoubleClickRegionSize.Width ||
                   pixelOfDrag.Height > MouseDoubleClickRegionSize.Height;
        }

        #endregion


        #region MouseGesture

        /// <summary>
        /// Gets a value indicating if the specified gesture represents a mouse click.
        /// </summary>
        /// <returns><b>true</b> if the gesture represents a mouse click; otherwise <b>false</b>.</returns>
        public static bool IsClick(this MouseGesture gesture, bool includeWheel)
        {
            // Wheel clicks count only when the caller asks for them.
            return gesture.MouseAction == MouseAction.LeftClick ||
                   gesture.MouseAction == MouseAction.MiddleClick ||
                   gesture.MouseAction == MouseAction.RightClick ||
                   includeWheel && gesture.MouseAction == MouseAction.WheelClick;
        }


        /// <summary>
        /// Gets a value indicating if the specified gesture represents a mouse double-click.
        /// </summary>
        /// <returns><b>true</b> if the gesture represents a mouse double-click; otherwise <b>false</b>.</returns>
        public static bool IsDoubleClick(this MouseGesture gesture)
        {
            return gesture.MouseAction == MouseAction.LeftDoubleClick ||
                   gesture.MouseAction == MouseAction.MiddleDoubleClick ||
                   gesture.MouseAction == MouseAction.RightDoubleClick;
        }


        /// <summary>
        /// Gets a value indicating the button of the specified gesture.
        /// </summary>
        /// <returns>If the <paramref name="gesture"/> knows the mouse button, the value contains the
        /// matching <see cref="MouseButton"/> enumeration value; otherwise <b>null</b>.
        /// </returns>
        public static MouseButton? GetButton(this MouseGesture gesture)
        {
            // Wheel clicks and other actions have no button and give null.
            switch (gesture.MouseAction)
            {
                case MouseAction.LeftClick:
                case MouseAction.LeftDoubleClick:
                    return MouseButton.Left;

                case MouseAction.MiddleClick:
                case MouseAction.MiddleDoubleClick:
                    return MouseButton.Middle;

                case MouseAction.RightClick:
                case MouseAction.RightDoubleClick:
                    return MouseButton.Right;

                default:
                    return null;
            }
        }

        #endregion


        #region MouseButtonEventArgs

        /// <summary>
        /// Saves the click position on a mouse event arguments in the local value ``_mouseClickPosition``.
        /// </summary>
        /// <param name="e">The <see cref="MouseButtonEventArgs"/> instance containing the event data.</param>
        public static void SetMouseClickPosition(this MouseButtonEventArgs e)
        {
            // Only the first click of a sequence records the position. Later clicks of a
            // double-click are then measured against where it started, not against each other.
            if (e.ClickCount == 1)
            {
                _mouseClickPosition = e.GetPosition(Application.Current.MainWindow);
            }
        }


        /// <summary>
        /// Executes the start of an wait-for-double-click action.
        /// </summary>
        /// <param name="e">The <see cref="MouseButtonEventArgs"/> instance containing the event data.</param>
        /// <param name="action">An action that will take place as soon as double-click time elapsed, or a mouse
        /// button is pressed.</param>
        public static void MouseClickWaitsForDoubleClickStart(MouseButtonEventArgs e, Action<InputEventArgs> action)
        {
            // The position is stored before the zero-interval shortcut, so the region checks still
            // have a reference point when there is no delay.
            SetMouseClickPosition(e);

            // With no double-click time, the click runs immediately and no timer state is touched.
            if (MouseDoubleClickTime == 0)
            {
                action(e);
                return;
            }

            // Only one click can be pending. A new start overwrites the stored action and
            // arguments of any earlier pending click.
            _mouseDoubleClickTimer.Tag =
                new KeyValuePair<Action<InputEventArgs>, InputEventArgs>(action, e);

            _mouseDoubleClickTimer.Start();
        }


        /// <summary>
        /// Executes the end of an wait-for-double-click action.
        /// </summary>
        /// <param name="doAction">A value indicating if the action of the last pending mouse click should be done.</param>
        public static void MouseClickWaitsForDoubleClickEnd(bool doAction)
        {
            // Returns early when nothing is pending, so calling this twice or without a prior
            // start does nothing.
            if (!MouseClickWaitsForDoubleClick)
            {
                return;
            }

            // The timer is stopped before the action runs. If the action starts a new wait, that
            // wait is not stopped or cleared by this call.
            _mouseDoubleClickTimer.Stop();
            if (doAction)
            {
                var data = (KeyValuePair<Action<InputEventArgs>, InputEventArgs>) _mouseDoubleClickTimer.Tag;
                data.Key(data.Value);
            }

            // Clearing the Tag drops the stored arguments whether or not the action ran, unless
            // the action started a new wait.
            if (!MouseClickWaitsForDoubleClick)
            {
                _mouseDoubleClickTimer.Tag = null;
            }
        }


        /// <summary>
        /// Gets a value indicating if a mouse-click is waiting whether or
        /// not a double-click has been finished.
        /// </summary>
        /// <value>Returns a value indicating if a click occurred within the double-click
        /// or if no action is waiting. The action of the storage time than is 
        /// executed only if <paramref name="doAction"/> is set to <b>true</b>.</value>
        public static bool ClickWaitsForDoubleClickInRegion(this MouseEventArgs e, bool doAction)
        {
            // The region is checked before the pending state because the pending state can change
            // inside MouseClickWaitsForDoubleClickEnd.
            var lastClickWasInDoubleClickRegion = IsPositionInDoubleClickRegion(e);
            if (MouseClickWaitsForDoubleClick)
            {
                // The result is true only while a click is pending and this input lies within its
                // region. The caller can then treat the input as part of a double-click.
                if (lastClickWasInDoubleClickRegion)
                {
                    return true;
                }

                // Input outside the region ends the pending click, running it only if doAction is
                // true.
                MouseClickWaitsForDoubleClickEnd(doAction);
            }

            return false;
        }

        #endregion


        #region MouseGesture display string

        /// <summary>
        /// Gets a string object that represents the mouse gesture of the current culture.
        /// </summary>
        /// <param name="gesture">The <see cref="MouseGesture"/> instance on which this function works.</param>
        /// <param name="culture">The <see cref="CultureInfo"/> instance of the culture.</param>
        /// <returns>If the specified object supports the standard string conversion as described
        /// in the .NET BCL the converted string is returned.
        /// If the gesture cannot be represented as a string an empty strings is returned.</returns>
        public static string GetDisplayStringForCulture(this MouseGesture gesture, CultureInfo culture)
        {
            var retVal = string.Empty;

            var modifierKeyConverter = TypeDescriptor.GetConverter(typeof(ModifierKeys));
            if (modifierKeyConverter != null)
            {
                retVal += modifierKeyConverter.ConvertToString(
                    null /* context */,
                    culture,
                    gesture.Modifiers);

                // The plus sign is added only when modifiers produced text, so a gesture with no
                // modifiers shows only the action name.
                if (retVal != string.Empty)
                {
                    retVal += "+";
                }
            }

            string resourceId = null;
            // Mouse actions not listed here add no text.
            switch (gesture.MouseAction)
            {
                case MouseAction.LeftClick:
                    resourceId = "MouseAction_LeftClick";
                    break;

                case MouseAction.LeftDoubleClick:
                    resourceId = "MouseAction_LeftDoubleClick";
                    break;

                case MouseAction.MiddleClick:
                    resourceId = "MouseAction_MiddleClick";
                    break;

                case MouseAction.MiddleDoubleClick:
                    resourceId = "MouseAction_MiddleDoubleClick";
                    break;

                case MouseAction.RightClick:
                    resourceId = "MouseAction_RightClick";
                    break;

                case MouseAction.RightDoubleClick:
                    resourceId = "MouseAction_RightDoubleClick";
                    break;

                case MouseAction.WheelClick:
                    resourceId = "MouseAction_WheelClick";
                    break;
            }

            if (resourceId != null)
            {
                // The text comes from the resources for the given culture, using the resource
                // manager's usual culture fallback.
                retVal += Resources.ResourceManager.GetString(resourceId, culture);
            }

            return retVal;
        }

        #endregion

        #endregion


        #region Static functions

        /// <summary>
        /// Creates a <see cref="KeyGesture"/> instance from a specified Key.
        /// </summary>
        /// <param name="key">The Key that defines the <see cref="KeyGesture"/>.</param>
        /// <returns>If the specified key cannot be represented as a valid <see cref="KeyGesture"/>
        /// instance; the return value is null.</returns>
        public static KeyGesture CreateKeyGesture(Key key)
        {
            // The conversion is left to KeyBinding. If its gesture is not a KeyGesture, the result
            // is null.
            return new KeyBinding {Key = key}.Gesture as KeyGesture;
        }


        /// <summary>
        /// Executes an action of an (mouse-) input which matches with one of the specified gestures.
        /// </summary>
        /// <param name="action">The <see cref="Action{InputEventArgs}"/> interface which defines the function.</param>
        /// <param name="gestures">The collection of <see cref="InputGesture"/> instances to check for
        /// the (mouse-) input.</param>
        /// <param name="gestureTargetElement">The object on which the gesture is targeted.</param>
        /// <param name="e">The InputEventArgs which contains the input informations such as <see cref="Key"/>
        /// or <see cref="MouseButton"/>.</param>
        /// <remarks>
        /// The passed action gets executed only if the input matches the specified gesture. The InputEventArgs passed as
        /// an parameter to the action function, can be used to check input details as <see cref="Key"/> or
        /// <see cref="MouseButton"/>.
        /// </remarks>
        public static void DoIfMatches(Action<InputEventArgs> action, IEnumerable<InputGesture> gestures,
            object gestureTargetElement, InputEventArgs e)
        {
            LorsaRa.Common.ValidationHelper.ValidateNonNullArgument(gestures, nameof(gestures));

            // Every gesture in the collection is tried. If several match, the action can run or be
            // scheduled more than once.
            foreach (var gesture in gestures)
            {
                DoIfMatches(gesture, gestureTargetElement, e, action);
            }
        }

        /// <summary>
        /// Executes an action of an (mouse-) input which matches with one of the gesture.
        /// </summary>
        /// <param name="gesture">The gesture that must be checked if it matches the gesture.</param>
        /// <param name="gestureTargetElement">The object on which the gesture is targeted.</param>
        /// <param name="e">The InputEventArgs which contains the input informations such as <see cref="Key"/>
        /// or <see cref="MouseButton"/>.</param>
        /// <param name="action">The <see cref="Action{InputEventArgs}"/> interface which defines the function.</param>
        /// <remarks>
        /// The passed action gets executed only if the input matches the specified gesture. The InputEventArgs passed as
        /// an parameter to the action function, can be used to check input details as <see cref="Key"/> or
        /// <see cref="MouseButton"/>.
        /// </remarks>
        public static void DoIfMatches(this InputGesture gesture, object gestureTargetElement, InputEventArgs e,
            Action<InputEventArgs> action)
        {
            LorsaRa.Common.ValidationHelper.ValidateNonNullArgument(e, nameof(e));
            LorsaRa.Common.ValidationHelper.ValidateNonNullArgument(action, nameof(action));

            // Gestures that do not match return before any pending click is touched.
            if (!gesture.Matches(gestureTargetElement, e))
            {
                return;
            }

            if (gesture is MouseGesture)
            {
                // Single button clicks are delayed so a following double-click can cancel them.
                // Wheel clicks are passed false here, so they run at once.
                if ((gesture as MouseGesture).IsClick(false))
                {
                    MouseClickWaitsForDoubleClickStart(e as MouseButtonEventArgs, action);
                    return;
                }

                // Any other matching mouse gesture, such as a double-click, drops the pending
                // single click without running it, so both actions never run together.
                MouseClickWaitsForDoubleClickEnd(false);
            }

            action(e);
        }

        #endregion


        #region Static event handler

        /// <summary>
        /// Every tick ends the wait by running the pending single-click action. The End call stops
        /// the timer, so each pending click fires at most once.
        /// </summary>
        static void OnMouseDoubleClickTimer(object sender, EventArgs e)
        {
            MouseClickWaitsForDoubleClickEnd(true);
        }

        #endregion
    }
}
