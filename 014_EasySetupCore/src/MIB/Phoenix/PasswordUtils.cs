using System.Linq;

namespace EasySetup.Core.MIB.Phoenix
{
    /// <summary>
    /// Rules for the administrator password the wizard sets on the device (8 to 32 characters are
    /// checked by the page).
    /// </summary>
    public static class PasswordUtils
    {
        private static readonly string[] ProhibitedPasswords = { "password" };

        /// <summary>
        /// Only printable ASCII without the space can be typed.
        /// </summary>
        public static bool IsAvailableInputText(string text)
        {
            return text != null && text.All(c => c >= '!' && c <= '~');
        }

        /// <summary>
        /// Weak: one character repeated, or a run of consecutive characters ("12345678", "hgfedcba").
        /// </summary>
        public static bool IsMatchWithWeakPassword(string password)
        {
            if (string.IsNullOrEmpty(password))
            {
                return false;
            }
            var steps = password.Zip(password.Skip(1), (a, b) => b - a).Distinct().ToList();
            return steps.Count <= 1 && (steps.Count == 0 || steps[0] >= -1 && steps[0] <= 1);
        }

        /// <summary>
        /// The word "password" (any case) cannot be the administrator password.
        /// </summary>
        public static bool IsProhibitedPassword(string password)
        {
            return ProhibitedPasswords.Any(p => string.Equals(p, password, System.StringComparison.OrdinalIgnoreCase));
        }
    }
}
