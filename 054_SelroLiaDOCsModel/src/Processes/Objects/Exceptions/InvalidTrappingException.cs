using System;

using SelroLia.DOCs.Model.Macros;
using SelroLia.DOCs.Model.Processes.Resources.Strings;
using SelroLia.DOCs.Model.References;

namespace SelroLia.DOCs.Model.Processes.Objects.Exceptions
{
	/// <summary>
	/// Raised when handling an error of a process fails in turn; it is never handled by the process again.
	/// </summary>
	[Serializable]
	public class InvalidTrappingException : Exception
	{
		public InvalidTrappingException(Exception innerException)
			: base(Texts.InvalidTrappingExceptionMessage, innerException)
		{
		}
	}
}
