/*
 * Messenger payload describing an error by source type, title, text and optional exception, with
 * IsGenericError true unless set otherwise.
 */
using System;
using GalaSoft.MvvmLight.Messaging;

namespace LANLADOR.AppKit.Core.Messages
{
	public class ErrorMessage : MessageBase
	{
		public ErrorMessage ()
		{
		}

		public Type ErrorFrom { get; set; }

		public bool IsGenericError { get; set; } = true;

		public string Title { get; set; }

		public string Message { get; set; }

		public Exception Exception { get; set; }

		public override string ToString ()
		{
			// Null properties appear as empty text in the formatted string.
			return string.Format ("[ErrorMessage: ErrorFrom={0}, IsGenericError={1}, Title={2}, Message={3}, Exception={4}]", ErrorFrom, IsGenericError, Title, Message, Exception);
		}
	}
}
