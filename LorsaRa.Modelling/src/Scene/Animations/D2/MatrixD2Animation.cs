/*
 * Interpolates a 2D matrix linearly from its original value to its target value over the duration.
 */
using LorsaRa.Math.LinearAlgebra;

namespace LorsaRa.Modelling.Scene.Animations.D2
{
  /// <summary>
  /// <see cref="ValueAnimation{TValue}"/> of a <see cref="MatrixD2"/> value.
  /// </summary>
  public class MatrixD2Animation : ValueAnimation<MatrixD2>
  {
    /// <inheritdoc />
    public MatrixD2Animation(MatrixD2 orignalValue, MatrixD2 targetValue, double duration) 
      : base(orignalValue, targetValue, duration)
    { }

    /// <inheritdoc />
    protected override void ComputeCurrentValue()
    {
      // For example, if an entry goes from 0 to 10 over a duration of 2, the step is 5, so after
      // 0.5 of elapsed time that entry reads 2.5.
      CurrentValue = OriginalValue + StepValue * EllapsedTime;
    }

    /// <inheritdoc />
    protected override MatrixD2 ComputeStep()
    {
      return (TargetValue - OriginalValue) / Duration;
    }
  }
}
