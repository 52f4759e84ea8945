using System;

namespace SelroLia.DOCs.FullTextSearch.Domain.Services.Objects
{
	/// <summary>
	/// Thrown when a parameter group asked for by id is not in the database.
	/// </summary>
	[Serializable]
	internal class ParameterGroupNotFoundException : Exception
	{
		public ParameterGroupNotFoundException()
		{
		}

		public ParameterGroupNotFoundException(string message) : base(message)
		{
		}

		public ParameterGroupNotFoundException(string message, Exception innerException) : base(message, innerException)
		{
		}
	}
}
