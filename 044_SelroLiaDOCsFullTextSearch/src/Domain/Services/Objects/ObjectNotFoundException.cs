/*
 * Exception type for an object that was not found, with the three standard Exception constructors
 * and marked serializable.
 */
using System;

namespace SelroLia.DOCs.FullTextSearch.Domain.Services.Objects
{
	[Serializable]
	internal class ObjectNotFoundException : Exception
	{
		public ObjectNotFoundException()
		{
		}

		public ObjectNotFoundException(string message) : base(message)
		{
		}

		public ObjectNotFoundException(string message, Exception innerException) : base(message, innerException)
		{
		}
	}
}
