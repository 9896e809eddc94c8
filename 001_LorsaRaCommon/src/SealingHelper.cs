using System.ComponentModel;

namespace LorsaRa.Common
{
	/// <summary>
	/// Seals items through the implementation the UI layer sets at startup.
	/// </summary>
	public static class SealingHelper
	{
		public interface ISealingHelperImplementation
		{
			void Seal(INotifyPropertyChanged item);
		}

		public static ISealingHelperImplementation Implementation { get; set; }

		public static void Seal(INotifyPropertyChanged item) => Implementation?.Seal(item);
	}
}
