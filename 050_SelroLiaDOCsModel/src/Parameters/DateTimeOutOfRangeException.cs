/*
 * Argument exception thrown when a date-time falls outside the range DateTimeParameter accepts.
 */
namespace SelroLia.DOCs.Model.Parameters
{
	using System;

	[Serializable]
	public class DateTimeOutOfRangeException : ArgumentException
	{
		public DateTimeOutOfRangeException(string message)
			: base(message)
		{
		}

		public DateTimeOutOfRangeException(string message, string paramName)
			: base(message, paramName)
		{
		}
	}
}
