/*
 * Base for interactive tools that step through a fixed sequence of named states while observing a
 * scene viewer host. Enabling jumps the machine to its first state, and disabling jumps it to its
 * last. A left-button press and release confirms the current point into EditorData and, when
 * allowed, advances one state; every state change refreshes the message, resets EditorData and
 * announces AvailableProperties. Derived tools supply the states, the per-state messages and
 * PointMoved, which runs whenever the host's cursor world position changes. Enter, cancel, finish
 * and back are driven from outside through the On* methods.
 */
using LorsaRa.Common;
using LorsaRa.Common.Collections;
using LorsaRa.Common.Events;
using LorsaRa.Common.PropertyDefinitions;
using LorsaRa.Common.StateMachine;
using LorsaRa.Math;
using LorsaRa.Math.LinearAlgebra;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace LorsaRa.Modelling.Scene
{
    public abstract partial class ObservableWithStateMachine<V> : ObserverBase<V>, IHaveAvailableProperties
        where V : struct, IVector<V, double>
    {
        #region fields

        public static readonly IProperty EditorDataProperty = LorsaRa.Common.PropertyDefinitions.Helper.PropertyOf<ObservableWithStateMachine<V>>("EditorData", true, false, new InvariantValue<string>(nameof(EditorData)));

        private bool _autoReset;
        /// <summary>
        /// Set only while OnCancel runs, so its jump to the last state does not trigger the
        /// AutoReset restart in OnEndState.
        /// </summary>
        private bool _skipReset;
        private SequentialStateMachine<string> _stateMachine;
        private EditorData<V> _editorData;

        public static readonly string BeginState = "Begin";
        public static readonly string EndState = "End";

        #endregion // fields

        /// <summary>
        /// With initStateMachine false, the derived type must call InitStateMachine itself, and
        /// StateMachine stays null until then. The default path calls the virtual CreateStates from
        /// this constructor, so an override runs before the derived constructor body.
        /// </summary>
        protected ObservableWithStateMachine(bool autoReset = false, bool initStateMachine = true)
        {
            if (initStateMachine)
            {
                InitStateMachine();
            }

            _autoReset = autoReset;

            // The field already defaults to false and the setter returns on an unchanged value, so
            // this raises nothing and the machine stays in the last state set by InitStateMachine.
            IsEnabled = false;

            _editorData = new EditorData<V>();
            _editorData.PointConfirmed += OnEditorDataPointConfirmed;
            _editorData.PropertyChanged += OnEditorDataPropertyChanged;
        }

        public event EventHandler ModellingFinished;
        public event EventHandler ModellingCanceled;

        public SequentialStateMachine<string> StateMachine
        {
            get { return _stateMachine; }
        }

        public bool AutoReset
        {
            get { return _autoReset; }
            set
            {
                SetValue<bool>(nameof(AutoReset), _autoReset != value, value, ref _autoReset);
            }
        }

        public EditorData<V> EditorData
        {
            get { return _editorData; }
            protected set
            {
                ValidationHelper.ValidateNonNullArgument(value, nameof(value));

                // Handlers move from the old instance to the new one, so only the current
                // EditorData drives PointConfirmed and property-change handling.
                _editorData.PointConfirmed -= OnEditorDataPointConfirmed;
                _editorData.PropertyChanged -= OnEditorDataPropertyChanged;

                _editorData = value;

                _editorData.PointConfirmed += OnEditorDataPointConfirmed;
                _editorData.PropertyChanged += OnEditorDataPropertyChanged;
            }
        }

        public virtual IEnumerable<IProperty> AvailableProperties
        {
            get { yield break; }
        }

        /// <summary>
        /// Confirms the typed position and advances one state, unless the tool is disabled or the
        /// derived rule refuses.
        /// </summary>
        public virtual void OnEnter()
        {
            PointConfirmed(EditorData.Position);

            if (IsEnabled && MoveStateForwardAfterPointConfirmed())
            {
                StateMachine.MoveStateForward();
            }
        }

        public virtual bool OnCanFinish()
        {
            return true;
        }

        public virtual void OnFinish()
        {
            PointConfirmed(EditorData.Position);

            IsEnabled = false;
        }

        public virtual void OnCancel()
        {
            // The flag stays up while cancel listeners run and the state jumps to the last one;
            // the finally block lowers it even if a listener throws.
            _skipReset = true;
            try
            {
                ModellingCanceled?.Invoke(this, EventArgs.Empty);

                StateMachine.State = StateMachine.States.Last();
            }
            finally
            {
                _skipReset = false;
            }
        }

        public virtual bool OnCanBack()
        {
            // Back is refused only at the first state.
            if (StateMachine.State == StateMachine.States[0])
            {
                return false;
            }

            return true;
        }

        public virtual void OnBack()
        {
            StateMachine.MoveStateBackward();
        }

        protected virtual string[] CreateStates()
        {
            return new string[] { BeginState, EndState };
        }

        protected bool IsLeftMouseButtonDown { get; private set; }
        protected bool SkipReset
        {
            get { return _skipReset; }
        }

        protected virtual void PointConfirmed(V point)
        {
            EditorData.SetLastConfirmedPoint(point);
        }

        protected virtual void OnStateChanged(string oldState, string newState)
        {
            // The hooks run first, and OnEndState can advance the machine, which re-enters this
            // method for the new state before this call finishes. Message therefore reads
            // StateMachine.State rather than newState, so after an automatic restart it shows the
            // begin state's text.
            if (newState == BeginState)
            {
                OnBeginState();
            }
            else if (newState == EndState)
            {
                OnEndState();
            }

            Message = GetMessage(StateMachine.State);

            EditorData.Reset();

            OnPropertyChanged("AvailableProperties");
        }

        protected virtual void OnBeginState() { }

        /// <summary>
        /// With AutoReset the machine moves on from the end state to begin again.
        /// </summary>
        protected virtual void OnEndState()
        {
            if (AutoReset && IsEnabled && !SkipReset)
                StateMachine.MoveStateForward();
        }

        protected void OnModellingFinished()
        {
            ModellingFinished?.Invoke(this, EventArgs.Empty);
        }

        protected override void DoOnPropertyChanged(string propertyName, object newValue = null, object oldValue = null)
        {
            base.DoOnPropertyChanged(propertyName, newValue, oldValue);

            // Runs after the base has already wired or unwired host events for the new IsEnabled
            // value.
            if (propertyName == nameof(IsEnabled))
            {
                if (IsEnabled)
                {
                    StateMachine.State = StateMachine.States[0];
                }
                else
                {
                    StateMachine.State = StateMachine.States.Last();
                }

                // A new tool starts without a mouse-up point, so the snapper's axis lock is off.
                Snapper<V> snapper = Observable == null ? null : GetSnapper();
                if (snapper != null)
                {
                    // Every component set to NaN marks the mouse-up position as unset.
                    V nan = default(V);
                    nan.Set(double.NaN);
                    snapper.MouseUpCursorPositionInWorld = nan;
                }
            }
        }

        protected override void DoSubscribe(ISceneViewerHost<V> observable)
        {
            observable.SceneViewerMouseLeftButtonDown += OnSceneEditorLeftMouseDown;
            observable.SceneViewerMouseLeftButtonUp += OnSceneEditorLeftMouseUp;
            observable.PropertyChanged += OnSceneViewerPropertyChanged;
        }

        protected override void DoUnsubscribe(ISceneViewerHost<V> observable)
        {
            observable.SceneViewerMouseLeftButtonDown -= OnSceneEditorLeftMouseDown;
            observable.SceneViewerMouseLeftButtonUp -= OnSceneEditorLeftMouseUp;
            observable.PropertyChanged -= OnSceneViewerPropertyChanged;
        }

        protected abstract void PointMoved();

        protected virtual void OnEditorDataPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
        }

        protected virtual bool MoveStateForwardAfterPointConfirmed()
        {
            return true;
        }

        protected abstract string GetMessage(string state);

        private void OnEditorDataPointConfirmed(object sender, EventArgs e)
        {
            PointConfirmed(EditorData.Point);
        }

        private void OnSceneViewerPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(Observable.CursorPositionInWorld))
            {
                PointMoved();
            }
        }

        private void OnStateMachinePropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            LorsaRa.Common.Events.PropertyChangedEventArgs args = e as LorsaRa.Common.Events.PropertyChangedEventArgs;
            // Only the library's own argument type carries old and new values; a plain
            // PropertyChangedEventArgs for State is ignored.
            if (e.PropertyName == nameof(SequentialStateMachine<string>.State) && (args != null))
            {
                OnStateChanged(args.OldValue as string, args.NewValue as string);
            }
        }

        protected virtual void OnSceneEditorLeftMouseUp()
        {
            // Saving the state first means that a PointConfirmed override which changes the state
            // itself stops a second advance here.
            string stateBeforePointConfirmed = StateMachine.State;

            PointConfirmed(EditorData.Position);

            if (IsEnabled && (stateBeforePointConfirmed == StateMachine.State) && MoveStateForwardAfterPointConfirmed())
            {
                StateMachine.MoveStateForward();
            }
        }

        protected virtual void OnSceneEditorLeftMouseDown()
        {
        }

        private void OnSceneEditorLeftMouseDown(object sender, EventArgs e)
        {
            IsLeftMouseButtonDown = true;

            OnSceneEditorLeftMouseDown();
        }

        private void OnSceneEditorLeftMouseUp(object sender, EventArgs e)
        {
            // A release is handled only after a press seen by this observer, so a button pressed
            // before the events were wired does not confirm a point.
            if (IsLeftMouseButtonDown)
            {
                OnSceneEditorLeftMouseUp();
                IsLeftMouseButtonDown = false;
            }
        }

        protected void InitStateMachine()
        {
            if (_stateMachine != null)
            {
                // CreateStates is called at most once per instance; a second call would replace
                // the machine that handlers are attached to.
                throw new InvalidOperationException("State machine is already initialized");
            }

            string[] states = CreateStates();
            // The machine starts in the last state, which matches a disabled tool; enabling moves
            // it to States[0].
            _stateMachine = new SequentialStateMachine<string>(states, states.Last());
            _stateMachine.PropertyChanged += OnStateMachinePropertyChanged;
        }

        protected Snapper<V> GetSnapper()
        {
            // Returns the first Snapper among the host's observers, or null if none is attached.
            return Observable.Observers.OfType<Snapper<V>>().FirstOrDefault();
        }
    }
}
