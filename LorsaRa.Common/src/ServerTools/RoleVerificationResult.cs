namespace LorsaRa.Common.ServerTools
{
	/// <summary>
	/// Result of verification CDFlex database.
	/// </summary>
	public enum RoleVerificationResult
	{
		/// <summary>
		/// Verification of the role could not be done.
		/// </summary>
		VerificationFailed,
		/// <summary>
		/// The client already holds this role.
		/// </summary>
		AlreadyRegistered,
		/// <summary>
		/// No free licence remains for the role.
		/// </summary>
		AllLicencesUsed,
		/// <summary>
		/// The role is not available for client
		/// </summary>
		RoleNotSetForUser,
		/// <summary>
		/// Verification passed.
		/// </summary>
		VerificationSucceeded
	}
}
