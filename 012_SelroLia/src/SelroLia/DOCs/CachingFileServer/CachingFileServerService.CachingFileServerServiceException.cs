/*
 * Service start failure whose ToString yields just the message, without the type name or stack
 * trace.
 */
using System;

namespace SelroLia.DOCs.CachingFileServer
{
	public class CachingFileServerServiceException : Exception
	{
		public CachingFileServerServiceException(string message) :
			base(message)
		{
		}

		public override string ToString()
		{
			return Message;
		}
	}
}
