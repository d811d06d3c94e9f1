/*
 * JSON shape of a user record. The attributes map the wire names email, userUuid, aerosToken,
 * adminRoles and organizations onto these properties, so renaming a property leaves the format
 * unchanged.
 */
using Newtonsoft.Json;

namespace LANLADOR.AppKit.aeRosLink.Models
{
    public class AerosLinkUserDto
    {
        [JsonProperty("email")]
        public string Email { get; set; }

        [JsonProperty("userUuid")]
        public string Uuid { get; set; }

        [JsonProperty("aerosToken")]
        public string aeRosToken { get; set; }

        [JsonProperty("adminRoles")]
        public System.Collections.Generic.List<string> aeRosAdminRoles { get; set; }

        [JsonProperty("organizations")]
        public System.Collections.Generic.List<AerosLinkOrganizationDto> Organizations { get; set; }
    }
}
