using System;
using System.ComponentModel;
using System.Windows;

namespace LorsaRa.Common.WPF
{
    /// <summary>
    /// WPF implementation of <see cref="SealingHelper.ISealingHelperImplementation"/>.
    /// </summary>
    public class SealingHelperImplementation : SealingHelper.ISealingHelperImplementation, IWeakEventListener
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of <see cref="SealingHelperImplementation"/>.
        /// </summary>
        private SealingHelperImplementation()
        {
        }

        #endregion
        #region Static

        /// <summary>
        /// Initializes the <see cref="SealingHelper"/> with WPF-specific implementation.
        /// </summary>
        public static void Init()
        {
            // Replaces any implementation set before, so call it once at startup, before items are
            // sealed.
            SealingHelper.Implementation = new SealingHelperImplementation();
        }

        #endregion
        #region ISealingHelperImplementation Members

        public void Seal(INotifyPropertyChanged item)
        {
            // Register
            PropertyChangedEventManager.AddListener(item, this, string.Empty);
        }

        #endregion
        #region IWeakEventListener Members

        public bool ReceiveWeakEvent(Type managerType, object sender, EventArgs e)
        {
            // Any change to a sealed item throws, so a sealed item must never raise
            // PropertyChanged again.
            throw new InvalidOperationException(string.Format("Sealed item was changed: {0}.", sender.ToString()));
        }

        #endregion
    }
}
