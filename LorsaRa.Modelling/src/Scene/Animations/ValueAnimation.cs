using LorsaRa.Common;

namespace LorsaRa.Modelling.Scene.Animations
{
    /// <summary>
    /// Represents animation of a value.
    /// </summary>
    /// <typeparam name="T">Animated value type.</typeparam>
    public abstract class ValueAnimation<T> : IAnimation
    {
        private T _originalValue;
        private T _targetValue;
        private T _currentValue;
        private T _stepValue;
        private double _duration;
        private double _ellapsedTime;

        /// <summary>
        /// Performs the animation step.
        /// </summary>
        protected abstract void ComputeCurrentValue();

        /// <summary>
        /// Computes the value of the change per one animation step.
        /// </summary>
        /// <returns>Value of the change.</returns>
        protected abstract T ComputeStep();

        /// <summary>
        /// Initializes a new instance of the <see cref="ValueAnimation{T}"/> class.
        /// </summary>
        /// <param name="originalValue">Value which will be changed by this animation.</param>
        /// <param name="targetValue">Value which will be set to property value <paramref name="originalValue"/> after animation will be done.</param>
        /// <param name="duration">Animation duration in miliseconds.</param>
        public ValueAnimation(T originalValue, T targetValue, double duration)
        {
            ValidationHelper.ValidateArgument(duration, 0, ComparisonOperators.GreaterThan, "duration");

            _originalValue = originalValue;
            _targetValue = targetValue;
            _duration = duration;
        }

        /// <summary>
        /// Gets the original value.
        /// </summary>
        public T OriginalValue
        {
            get { return _originalValue; }
        }

        /// <summary>
        /// Gets the target value.
        /// </summary>
        public T TargetValue
        {
            get { return _targetValue; }
        }

        /// <summary>
        /// Gets or sets current value.
        /// </summary>
        public T CurrentValue
        {
            get { return _currentValue; }
            set { _currentValue = value; }
        }

        /// <summary>
        /// Gets the value of single animation step.
        /// </summary>
        public T StepValue
        {
            get { return _stepValue; }
        }

        /// <summary>
        /// Gets how long has been the animation running so far (in miliseconds).
        /// </summary>
        public double EllapsedTime
        {
            get { return _ellapsedTime; }
        }

        /// <summary>
        /// Gets the duration of the animation (in miliseconds).
        /// </summary>
        public double Duration
        {
            get { return _duration; }
        }

        /// <summary>
        /// Gets a value indicating whether is animation done.
        /// </summary>
        public bool IsDone
        {
            get { return _ellapsedTime >= _duration; }
        }

        /// <summary>
        /// Step the animation.
        /// </summary>
        /// <param name="timeDelta">Num of miliseconds which it has passed since last animation step.</param>
        public virtual void Step(double timeDelta)
        {
            // The per-millisecond step is computed on the first Step after construction or Reset,
            // so Reset takes the new values into account.
            if (_ellapsedTime == 0)
                _stepValue = ComputeStep();

            _ellapsedTime += timeDelta;
            // Once the elapsed time reaches the duration, the value snaps exactly to the target,
            // so overshoot and rounding never leave it short.
            if (_ellapsedTime < _duration)
                // Currently, the animation is being animated
                ComputeCurrentValue();
            else
                // Currently, the animation is over
                CurrentValue = TargetValue;
        }

        /// <summary>
        /// Resets animation to default state and set new original and target values.
        /// </summary>
        /// <param name="originalValue">New original value.</param>
        /// <param name="targetValue">New target value.</param>
        public void Reset(T originalValue, T targetValue)
        {
            _originalValue = originalValue;
            _targetValue = targetValue;
            // Setting the elapsed time to zero makes the next Step recompute the step value from
            // the new endpoints. Duration stays the same.
            _ellapsedTime = 0;
        }
    }
}
