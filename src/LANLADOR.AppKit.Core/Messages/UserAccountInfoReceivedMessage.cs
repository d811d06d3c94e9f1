/*
 * Messenger payload carrying a user name, an organization name and a login flag; the constructors
 * set none, both names, or all three.
 */
using GalaSoft.MvvmLight.Messaging;

namespace LANLADOR.AppKit.Core.Messages
{
	public class UserAccountInfoReceivedMessage : MessageBase
	{
		public UserAccountInfoReceivedMessage () { }

		/// <summary>
		/// IsLoggedIn stays false here unless assigned afterwards.
		/// </summary>
		public UserAccountInfoReceivedMessage (string userName, string orgName)
		{
			UserName = userName;
			OrgName = orgName;
		}

		public UserAccountInfoReceivedMessage (string userName, string orgName, bool isLoggedIn)
		{
			UserName = userName;
			OrgName = orgName;
			IsLoggedIn = isLoggedIn;
		}

		public string UserName { get; set; }

		public string OrgName { get; set; }

		public bool IsLoggedIn { get; set; }
	}
}
