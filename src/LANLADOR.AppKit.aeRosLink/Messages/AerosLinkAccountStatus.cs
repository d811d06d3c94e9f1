/*
 * Snapshot of sign-in and organization state. IsLoggedIn needs user name, user id and token all
 * non-empty, and IsOrganizationSelected needs both organization fields. ToString leaves out the
 * token.
 */
namespace LANLADOR.AppKit.aeRosLink.Messages
{
    public class AerosLinkAccountStatus
    {
        public bool IsLoggedIn =>
            !string.IsNullOrEmpty(UserName) && !string.IsNullOrEmpty(UserUuid) && !string.IsNullOrEmpty(Token);

        public string UserName { get; set; }

        public string UserUuid { get; set; }

        public string Token { get; set; }

        public bool IsOrganizationSelected => !string.IsNullOrEmpty(OrganizationName) && !string.IsNullOrEmpty(OrganizationId);

        public string OrganizationName { get; set; }

        public string OrganizationId { get; set; }

        public override string ToString()
        {
            return $"{{ AerosLinkAccountStatus:: IsLoggedIn: {IsLoggedIn}, UserName={UserName}, UserUuid={UserUuid}, IsOrganizationSelected: {IsOrganizationSelected}, OrganizationName={OrganizationName}, OrganizationId={OrganizationId} }}";
        }
    }
}
