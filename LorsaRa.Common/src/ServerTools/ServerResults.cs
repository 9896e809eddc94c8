/*
 * Property bags for data exchanged with the server: registration input, role queries, and results
 * carrying an error message or a verification outcome. Apart from RoleVerificationResultData,
 * which is fixed by its constructor, every class here has only settable properties or none.
 */
using System.Collections.Generic;

namespace LorsaRa.Common.ServerTools
{
	/// <summary>
	/// Answers of the licensing service, read from its JSON.
	/// </summary>
	public class PendingRequest
	{
		public string ErrorMessage { get; set; }
	}

	public class UserLoginResult
	{
	}

	public class ResetStatusResult
	{
		public string ErrorMessage { get; set; }
	}

	public class UserRegistrationData
	{
		public string UserName { get; set; }
		public string DecryptedPassword { get; set; }
		public string Email { get; set; }
		public long AgreementDateTicks { get; set; }
		/// <summary>
		/// Nullable, unlike AgreementDateTicks, so a missing value can be told apart from zero.
		/// </summary>
		public long? NewsletterAgreementDateTicks { get; set; }
	}

	public class UserRegistrationResult
	{
		public string UserName { get; set; }
		public string ErrorMessage { get; set; }
	}

	public class UserRoleData
	{
		public string UserName { get; set; }
		public string[] RoleNames { get; set; }
		public string ApplicationName { get; set; }
		public string ApplicationLanguage { get; set; }
		public IEnumerable<string> SerialIds { get; set; }
	}

	public class RoleVerificationResultData
	{
		/// <summary>
		/// Every value is set once here; the properties have only getters.
		/// </summary>
		public RoleVerificationResultData(string roleName, RoleVerificationResult result, int availableLicences)
		{
			RoleName = roleName;
			Result = result;
			AvailableLicences = availableLicences;
		}

		public string RoleName { get; }
		public RoleVerificationResult Result { get; }
		public int AvailableLicences { get; }
	}

	public class RolePrice
	{
	}
}
