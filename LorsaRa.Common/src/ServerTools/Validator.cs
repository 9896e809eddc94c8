using System.Globalization;
using System.Text.RegularExpressions;

namespace LorsaRa.Common.ServerTools
{
    /// <summary>
    /// Checks of the values the sign-in server accepts.
    /// </summary>
    public static class Validator
    {
        private static readonly Regex _email = new Regex(@"^[^@\s]+@[^@\s]+\.[^@\s.]+$", RegexOptions.CultureInvariant);

        /// <summary>
        /// Null when the text is an e-mail address (name@domain.tld), else the validation message in the given culture.
        /// </summary>
        public static string ValidateEmail(string email, CultureInfo culture)
        {
            if (string.IsNullOrEmpty(email))
                return Properties.Resources.ResourceManager.GetString("ValidationError_NullValue", culture);
            return _email.IsMatch(email) ? null : Properties.Resources.ResourceManager.GetString("ValidationError_InvalidValue", culture);
        }
    }
}
