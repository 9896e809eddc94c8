/*
 * Animates a MatrixD3 linearly from OriginalValue to TargetValue over Duration milliseconds, using
 * the matrix type's arithmetic operators for the per-millisecond step and the interpolation.
 */
using LorsaRa.Math.LinearAlgebra;

namespace LorsaRa.Modelling.Scene.Animations.D3
{
    public class MatrixD3Animation : ValueAnimation<MatrixD3>
    {
        public MatrixD3Animation(MatrixD3 orignalValue, MatrixD3 targetValue, double duration) :
            base(orignalValue, targetValue, duration)
        { }

        protected override void ComputeCurrentValue()
        {
            CurrentValue = OriginalValue + (StepValue * EllapsedTime);
        }

        protected override MatrixD3 ComputeStep()
        {
            return (TargetValue - OriginalValue) / Duration;
        }
    }
}
