/*
 * Function that can produce an inverse mapping TResult back to TParameter.
 */
namespace LorsaRa.Math.Functions
{
	public interface IInvertibleFunction<TParameter, TResult> : IFunction<TParameter, TResult>
	{
		IFunction<TResult, TParameter> Invert();
	}
}
