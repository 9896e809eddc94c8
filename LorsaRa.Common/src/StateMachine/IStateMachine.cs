/*
 * Exposes a current State whose changes can be announced through PropertyChanged.
 */
using System.ComponentModel;

namespace LorsaRa.Common.StateMachine
{
	public interface IStateMachine<T> : INotifyPropertyChanged
	{
		T State { get; }
	}
}
