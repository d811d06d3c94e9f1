/*
 * Carries an auth token together with its user name and expiration time.
 */
using System;

namespace LANLADOR.AppKit.aeRosLink.Messages
{
    public class AerosLinkAuthTokenUpdate
    {
        public string Token { get; set; }
        public string UserName { get; set; }
        public DateTime ExpirationTime { get; set; }
    }
}
