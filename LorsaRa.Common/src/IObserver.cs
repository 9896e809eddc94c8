/*
 * Declares Subscribe and UnSubscribe on an observable, each returning a Boolean.
 */
using System;

namespace LorsaRa.Common
{
	public interface IObserver<T>
	{
		Boolean Subscribe(T observable);
		Boolean UnSubscribe(T observable);
	}
}
