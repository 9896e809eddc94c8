using System;

namespace CalreLor.Core.ServerServices
{
    /// <summary>
    /// Contains the registration result data.
    /// </summary>
    public struct RegistrationResult
    {
        /// <summary>
        /// Immutable once built. A default instance has Successfull false and null InstallationId
        /// and ErrorMessage.
        /// </summary>
        public RegistrationResult(bool successfull, String installationId, String errorMessage)
        {
            this.Successfull    = successfull;
            this.InstallationId = installationId;
            this.ErrorMessage   = errorMessage;
        }

        /// <summary>
        /// Gets whether the registration was successfull.
        /// </summary>
        public bool Successfull { get; }

        /// <summary>
        /// Gets the installation Id.
        /// </summary>
        public String InstallationId { get; }

        /// <summary>
        /// Gets the error message.
        /// </summary>
        public String ErrorMessage { get; }
    }
}
