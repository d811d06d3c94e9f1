/*
 * Holds the fields of a sign-up reply. HasError is true exactly when Error is set, and the account
 * service checks it before reading Status.
 */
namespace LANLADOR.AppKit.aeRosLink.Models
{
    using System.Collections.Generic;

    public class AerosLinkSignUpResponse
    {
        public string FirstName { get; set; }

        public string LastName { get; set; }

        public string Status { get; set; }

        public string Username { get; set; }

        public string Email { get; set; }

        public List<object> Roles { get; set; }

        public long CreatedAt { get; set; }

        public object Props { get; set; }

        public bool HasError => (Error != null);

        public RestApiError Error { get; set; }

        public override string ToString()
        {
            // Lists only the scalar fields and leaves out Roles, Props and Error.
            return $"AerosLinkSignUpResponse: {{ FirstName={FirstName}, LastName={LastName}, Status={Status}, Username={Username}, Email={Email}, CreatedAt={CreatedAt} }}";
        }
    }
}
