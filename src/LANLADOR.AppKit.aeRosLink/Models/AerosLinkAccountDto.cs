/*
 * Maps the JWT payload claims exp, iss and aeros onto typed properties for Json.NET
 * deserialization.
 */
using Newtonsoft.Json;

namespace LANLADOR.AppKit.aeRosLink.Models
{
    public class AerosLinkAccountDto
    {
        [JsonProperty("exp")]
        public long Expiry { get; set; }
        [JsonProperty("iss")]
        public string Issuer { get; set; }
        [JsonProperty("aeros")]
        public AerosLinkUserDto User { get; set; }
    }

}
