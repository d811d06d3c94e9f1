using System.Text.RegularExpressions;

namespace LANLADOR.ConduitApp.Behaviors.EntryValidators
{
    public static class EmailHelper
    {
        private static readonly Regex EmailPattern = new Regex(@"^[^@\s]+@[^@\s]+\.[^@\s.]+\z");

        /// <summary>
        /// True for the form local@domain.tld: one '@', no whitespace, a dot in the domain part
        /// with something on both sides of its last dot. Null or empty is false.
        /// </summary>
        public static bool IsEmailValid(string email)
        {
            return !string.IsNullOrEmpty(email) && EmailPattern.IsMatch(email);
        }
    }
}
