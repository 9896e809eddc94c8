namespace LorsaRa.Common.ServerTools
{
	/// <summary>
	/// Result of a licence reset. Failed is 255, away from the other values, so new results can be
	/// added before it.
	/// </summary>
	public enum LicenseResetResult : byte
	{
		/// <summary>
		/// License successfully reset
		/// </summary>
		Success,
		/// <summary>
		/// Unassgined role
		/// </summary>
		UnassginedRole,
		/// <summary>
		/// Role not exists.
		/// </summary>
		RoleNotExists,
		/// <summary>
		/// Limit of license reset exceeded.
		/// </summary>
		LimitExceeded,
		/// <summary>
		/// Failed license reset.
		/// </summary>
		Failed = byte.MaxValue,
	}
}
