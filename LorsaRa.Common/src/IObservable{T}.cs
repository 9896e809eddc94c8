/*
 * Exposes the observers of type T through an IList property.
 */
using System;
using System.Collections.Generic;

namespace LorsaRa.Common
{
	public interface IObservable<T>
	{
		IList<T> Observers { get; }
	}
}
