namespace LorsaRa.Common.ServerTools
{
    /// <summary>
    /// Defines role reset web service call result.
    /// </summary>
    public struct LicenseResetData
    {
        /// <summary>
        /// License reset result.
        /// </summary>
        public LicenseResetResult Result { get; }

        /// <summary>
        /// Affected license role name.
        /// </summary>
        public string RoleName { get; }

        /// <summary>
        /// Affected license user name.
        /// </summary>
        public string UserName { get; }
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="result">Reset result.</param>
        /// <param name="roleName">Role name.</param>
        /// <param name="userName">User name.</param>
        public LicenseResetData(LicenseResetResult result, string roleName, string userName)
        {
            // The struct is immutable once built. default(LicenseResetData), such as an unfilled
            // array element, has null role and user names and the default LicenseResetResult.
            Result = result;
            RoleName = roleName;
            UserName = userName;
        }
    }
}
