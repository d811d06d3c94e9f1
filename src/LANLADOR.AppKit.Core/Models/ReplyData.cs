/*
 * Simple reply holding a success flag and an accompanying message.
 */
namespace LANLADOR.AppKit.Core.Models
{
	public class ReplyData
	{
		public bool Result { get; set; }

		public string Message { get; set; }

		public ReplyData ()
		{
		}
	}
}
