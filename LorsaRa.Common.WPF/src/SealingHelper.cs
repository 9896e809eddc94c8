using System.ComponentModel;

namespace LorsaRa.Common.WPF
{
    /// <summary>
    /// Seals items through the implementation set at startup.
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
