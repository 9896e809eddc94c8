/*
 * Holds the input, output, difference and tolerance of a single flow and keeps them consistent as
 * Output = Input + Difference. The constructor takes either a difference or an output, chosen by
 * that flow's own difference flag, and computes the other. After that, the property-changed
 * handler recomputes Output when Input or Difference changes, and recomputes Input when Output
 * changes, so Difference stays fixed under an Output edit. The _skipChange flag stops these
 * recomputations, and the constructor's own assignments, from starting further rounds of
 * recomputation.
 */
using LorsaRa.Common;
using LorsaRa.Common.Events;
using LorsaRa.Math;
using LorsaRa.Physics.Flows.Intervals;
using System;
using System.ComponentModel;

namespace LorsaRa.Physics.Flows.Conditions
{
    public class OneFlowConditionData : NotifyPropertyChange, IOneFlowData
    {
        #region Ctors
        public OneFlowConditionData(Flow input, Flow differenceOrOutput, IFlowInterval tolerance)
        {
            ValidationHelper.ValidateNonNullArgument(differenceOrOutput, "differenceOrOutput");

            // The flag stays set until Tolerance is assigned, so none of the constructor's
            // assignments triggers the change handler's recomputation.
            _skipChange = true;

            Input = input;

            if (Flows.Helper.IsDifference(differenceOrOutput))
            {
                Difference = differenceOrOutput;

                RecomputeOutput();
            }
            else
            {
                Output = differenceOrOutput;

                RecomputeDifference();
            }

            Tolerance = tolerance;
            _skipChange = false;
        }
        #endregion

        #region IOneFlowData

        public Flow Input
        {
            get { return _input; }

            set
            {
                ValidateInput(value);

                if (value == _input)
                    return;

                SetValue("Input", value,
                            ref _input, true);
            }
        }

        public Flow Difference
        {
            get
            {
                // A null difference is derived from Output − Input on first read. Changes are
                // suppressed so that setting it does not in turn recompute Output. It stays null
                // if either side is missing.
                if (_difference == null)
                {
                    try
                    {
                        _skipChange = true;

                        RecomputeDifference();
                    }
                    finally
                    {
                        _skipChange = false;
                    }
                }

                return _difference;
            }
            set
            {
                if (value == _difference)
                    return;

                SetValue("Difference", value,
                            ref _difference, true);
            }
        }

        public Flow Output
        {
            get { return _output; }

            set
            {
                ValidateOutput(value);

                if (value == _output)
                    return;

                SetValue("Output", value,
                            ref _output, true);
            }
        }

        public IFlowInterval Tolerance
        {
            get { return _tolerance; }
            // Outside a subclass, Tolerance can only be set by the constructor.
            protected set
            {
                ValidateTolerance(value);
                
                if (value == _tolerance)
                    return;

                SetValue("Tolerance", value, 
                            ref _tolerance, true);
            }
        }
        #endregion

        #region Value validating
        protected virtual void ValidateInput(Flow input)
        {
            LorsaRa.Math.Helper.ValidateDifference(input, false, "Input");
        }

        protected virtual void ValidateOutput(Flow output)
        {
            LorsaRa.Math.Helper.ValidateDifference(output, false, "Output");
        }

        protected virtual void ValidateTolerance(IFlowInterval tolerance)
        {
            ValidationHelper.ValidateNonNullArgument(tolerance, "Tolerance");
        }
        #endregion

        #region Event handlers
        protected override void DoOnPropertyChanged(System.ComponentModel.PropertyChangedEventArgs e)
        {
            base.DoOnPropertyChanged(e);

            // The flag is set while this handler, the constructor or the Difference getter assigns
            // values, so recomputed properties do not start another round.
            if (_skipChange)
                return;

            try
            {
                _skipChange = true;

                var propertyName = Common.Events.Helper.PropertyName(e);
                if (propertyName != null)
                {
                    // StartsWith matches any property name that begins with these words, not only
                    // the exact names.
                    if      (propertyName.StartsWith("Difference"))
                         RecomputeOutput();
                    else if (propertyName.StartsWith("Input"))
                         RecomputeOutput();
                    else if (propertyName.StartsWith("Output"))
                         RecomputeInput();
                }
            }
            finally
            {
                _skipChange = false;
            }            
        }
        #endregion

        #region Operations
        /// <summary>
        /// An Output edit keeps Difference and moves Input instead, so Output − Input stays equal
        /// to Difference; nothing happens while Output or Difference is null.
        /// </summary>
        private void RecomputeInput()
        {
            if (Output != null && Difference != null)
            {
                var newInput = Flows.Helper.Minus(Output, Difference);
                // The flag is cleared so the new Input is not treated as a difference flow by
                // IsDifference checks.
                Flows.Helper.SetIsDifference(newInput, false);

                Input = newInput;
            }
        }

        private void RecomputeDifference(Boolean notify = true)
        {
            if (Input != null && Output != null)
            {
                Difference = Flows.Helper.Minus(Output, Input);
            }
        }

        private void RecomputeOutput()
        {
            // Does nothing while Input or Difference is null, leaving Output as it was.
            if (Input != null && Difference != null)
                Output = Flows.Helper.Plus(Input, Difference);
        }
        #endregion        

        #region ICloneable
        protected override object DoClone(object context)
        {
            OneFlowConditionData clone = base.DoClone(context) as OneFlowConditionData;

            clone._input = null;
            clone._output = null;
            clone._tolerance = null;

            // CloneOrDefault keeps nulls as null. Difference is read through its getter, so a
            // missing difference is first computed on the original.
            clone._input = Common.Helper.CloneOrDefault(Input, (Flow)null);
            clone._output = Common.Helper.CloneOrDefault(Output, (Flow)null);
            clone._difference = Common.Helper.CloneOrDefault(Difference, (Flow)null);
            clone._tolerance = Common.Helper.CloneOrDefault(Tolerance, (IFlowInterval)null);

            // The copies are subscribed under their property names, so changes inside them are
            // reported by the clone.
            clone.RegisterSubChange(true, clone._input, "Input");
            clone.RegisterSubChange(true, clone._output, "Output");
            clone.RegisterSubChange(true, clone._difference, "Difference");
            clone.RegisterSubChange(true, clone._tolerance, "Tolerance");

            return clone;
        }
        #endregion

        #region Instance fields
        private Flow _input;
        private Flow _output;
        private Flow _difference;
        private IFlowInterval _tolerance;

        private Boolean _skipChange;
        #endregion
    }
}
