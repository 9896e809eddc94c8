/*
 * Single-parameter invertible function whose Invert returns an IFunction1 inverse, hiding the
 * inherited Invert.
 */
namespace LorsaRa.Math.Functions
{
	public interface IInvertibleFunction1<TParameter, TResult> : IFunction1<TParameter, TResult>, IFunction<TParameter, TResult>, IInvertibleFunction<TParameter, TResult>
	{
		IFunction1<TResult, TParameter> Invert();
	}
}
