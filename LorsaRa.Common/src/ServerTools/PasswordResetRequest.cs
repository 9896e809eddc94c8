namespace LorsaRa.Common.ServerTools
{
    /// <summary>
    /// Defines password reset web service call result.
    /// </summary>
    public class PasswordResetRequest : PendingRequest
    {
        /// <summary>
        /// Email associated with user account.
        /// </summary>
        public string Email { get; set; }

        /// <summary>
        /// User name. Provided only if attempt was successful and account associated with email
        /// was found.
        /// </summary>
        public string UserName { get; set; }
    }
}
