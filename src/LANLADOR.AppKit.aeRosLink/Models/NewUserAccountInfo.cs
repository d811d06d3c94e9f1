namespace LANLADOR.AppKit.aeRosLink.Models
{
    /// <summary>
    /// Sign-up input. Its Password is sent in the request body.
    /// </summary>
    public class NewUserAccountInfo
    {
        public string Email { get; set; }

        // Do not log the password, or at least, NEVER log it "in the clear".
        public string Password { get; set; }

        public string FirstName { get; set; }

        public string LastName { get; set; }

        /// <summary>
        /// The password is masked unless showPassword is true.
        /// </summary>
        public string AsString(bool showPassword = false)
        {
            // Do not attempt to do anything sneaky like pull the Password via reflection from
            // the object and modify it to show in the clear, therefore violating the above rule.
            return $"{GetType()}: {{ Email={Email}, Password={(showPassword ? Password : "********")}, FirstName={FirstName}, LastName={LastName} }}";
        }

        /// <summary>
        /// Always masked, so string interpolation and logging never show the password.
        /// </summary>
        public override string ToString()
        {
            return AsString(false);
        }
    }
}
