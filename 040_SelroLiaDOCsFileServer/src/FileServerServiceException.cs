/*
 * Service start failure whose ToString yields only the message, with no type name or stack trace.
 */
using System;

namespace SelroLia.DOCs.FileServer
{
	public class FileServerServiceException : Exception
	{
		public FileServerServiceException (string message)
			: base(message)
		{ }

		public override string ToString()
		{
			return Message;
		}
	}
}
