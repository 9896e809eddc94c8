/*
 * Drives a list of object animations from one shared stopwatch. AddAnimation first removes any
 * entry that IsAnimatingTheSameObject reports as clashing with the new one, then starts the clock
 * if the list was empty. Update, called repeatedly by the owner, advances every animation by the
 * milliseconds since the previous call. It drops finished animations after raising AnimationDone
 * for each. Whenever the list empties, the stopwatch and _lastTime go back to zero, so the next
 * animation starts at time zero.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using LorsaRa.Common;

namespace LorsaRa.Modelling.Scene.Animations
{
    public class AnimationManager
    {
        private List<IObjectAnimation> _animations;
        private long _animationTick;
        private long _lastTime;
        private Stopwatch _stopWatch;

        public AnimationManager(long animationTick)
        {
            ValidationHelper.ValidateArgument(animationTick, 0, ComparisonOperators.GreaterThan, "animationTick");

            _animationTick = animationTick;
            _animations = new List<IObjectAnimation>();
            _stopWatch = new Stopwatch();
        }

        public event EventHandler<AnimationDoneArgs> AnimationDone;
        public event EventHandler<EventArgs> AnimationAdded;

        public void AddAnimation(IObjectAnimation animation)
        {
            // Walks backwards so that RemoveAt does not shift entries not yet visited.
            for (int i = _animations.Count - 1; i >= 0; i--)
            {
                IObjectAnimation current = _animations[i];
                if (current.IsAnimatingTheSameObject(animation))
                    _animations.RemoveAt(i);
            }

            _animations.Add(animation);

            // The clock restarts whenever the list holds only the new animation, so idle time
            // is never counted.
            if (_animations.Count == 1)
            {
                _stopWatch.Restart();
                _lastTime = 0;
            }

            AnimationAdded?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Returns the most recently added animation of type T whose AnimatedObject is this same
        /// reference, or null when none matches; the backward scan makes the newest match win.
        /// </summary>
        public T GetObjectAnimation<T>(object animatedObject) where T : class, IObjectAnimation
        {
            for (int i = _animations.Count - 1; i >= 0; i--)
            {
                IObjectAnimation current = _animations[i];
                if (current.AnimatedObject == animatedObject && current is T)
                    return current as T;
            }

            return null;
        }

        public void StopAndClear()
        {
            _stopWatch.Reset();
            _animations.Clear();
            _lastTime = 0;
        }

        /// <summary>
        /// Removes every animation of this exact object reference and stops the clock when nothing
        /// remains.
        /// </summary>
        public void RemoveAnimations(object animatedObject)
        {
            for (int i = _animations.Count - 1; i >= 0; i--)
            {
                IObjectAnimation current = _animations[i];
                if (current.AnimatedObject == animatedObject)
                    _animations.RemoveAt(i);
            }

            if (_animations.Count == 0)
            {
                _stopWatch.Reset();
                _lastTime = 0;
            }
        }

        public void Update()
        {
            if (_animations.Count == 0)
                return;

            // Example: 40 ms elapsed with _lastTime at 16 gives dt 24, so each animation steps by
            // 24 ms; a second call within the same millisecond gets dt 0 and returns early.
            long currentTime = _stopWatch.ElapsedMilliseconds;
            long dt = currentTime - _lastTime;
            if (dt <= 0)
                return;
            _lastTime = currentTime;

            for (int i = _animations.Count - 1; i >= 0; i--)
            {
                IObjectAnimation animation = _animations[i];

                animation.Step(dt);

                if (animation.IsDone)
                {
                    // Raised before removal, so handlers still see the animation in the list. A
                    // handler may remove further entries, and the clamp below then keeps i from
                    // pointing past the end.
                    if (AnimationDone != null)
                        AnimationDone(this, new AnimationDoneArgs(animation));
                    _animations.Remove(animation);
                    if (i > _animations.Count)
                        i = _animations.Count;
                }
            }

            if (_animations.Count == 0)
            {
                _stopWatch.Reset();
                _lastTime = 0;
            }
        }

        public bool HasAnimations()
        {
            return _animations.Count > 0;
        }
    }
}
