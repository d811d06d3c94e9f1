using System;
using System.IdentityModel.Tokens.Jwt;
using System.Linq;
using Newtonsoft.Json;

namespace LANLADOR.AppKit.aeRosLink.Models
{
    public class AerosLinkAccount
    {
        #region Public Account Properties

        /// <summary>
        /// Gets the authentication token for the logged in user.
        /// </summary>
        /// <value>The authentication token.</value>
        public string Token { get; protected set; }

        /// <summary>
        /// Gets the logged in user name.
        /// </summary>
        /// <value>The name of the logged in user.</value>
        public string UserName { get; protected set; }

        /// <summary>
        /// Gets the logged in user's UUID.
        /// </summary>
        /// <value>The logged in user's UUID.</value>
        public string UserUuid { get; protected set; }

        /// <summary>
        /// Gets the AerosLink Drive authentication token for the logged in user.
        /// </summary>
        /// <value>The authentication token for  AerosLink Drive.</value>
        public string AerosToken { get; protected set; }


        /// <summary>
        /// Gets the authentication token expiration time.
        /// </summary>
        /// <value>The expiration time.</value>
        public DateTime ExpirationTime { get; protected set; }

        /// <summary>
        /// Gets raw dto for account info within the JWT.
        /// </summary>
        /// <value>The aeros link user.</value>
        public AerosLinkUserDto AerosLinkUser { get; protected set; }

        #endregion


        public AerosLinkAccount(string jwtAuthToken)
        {
            // Token must be set before parsing, because ParseJwtToken reads it.
            Token = jwtAuthToken;

            ParseJwtToken();
        }

        private void ParseJwtToken()
        {
            // Only decodes the token. It throws if Token is null or not a well-formed JWT, so the
            // constructor throws too.
            JwtSecurityToken jwtToken = new JwtSecurityTokenHandler().ReadJwtToken(Token);

            // ValidTo is UTC and comes from the "exp" claim. It is DateTime.MinValue when the
            // token has no "exp".
            ExpirationTime = jwtToken.ValidTo;

            // The token must carry an "aeros" claim holding AerosLinkUserDto JSON. If it does not,
            // authClaim is null and the next line throws.
            var authClaim = jwtToken.Claims.FirstOrDefault(c => c.Type == "aeros");
            
            AerosLinkUser = JsonConvert.DeserializeObject<AerosLinkUserDto>(authClaim.Value);
            
            UserName = AerosLinkUser.Email;
            UserUuid = AerosLinkUser.Uuid;
            AerosToken = AerosLinkUser.aeRosToken;
        }

        public override string ToString()
        {
            // Only the user name, UUID and expiry are shown. Token and AerosToken are left out.
            return $"AerosLinkAccount: {{ UserName={UserName}, UserUuid={UserUuid}, ExpirationTime={ExpirationTime} }}";
        }
    }
}
