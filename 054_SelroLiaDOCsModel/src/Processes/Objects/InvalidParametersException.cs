using System;

using SelroLia.DOCs.Model.Macros;
using SelroLia.DOCs.Model.Processes.Resources.Strings;
using SelroLia.DOCs.Model.References;

namespace SelroLia.DOCs.Model.Processes.Objects
{
	/// <summary>
	/// Raised when a state that changes parameters or stages has none set to change.
	/// </summary>
	[Serializable]
	public class InvalidParametersException : Exception
	{
		public InvalidParametersException()
			: base(Texts.InvalidParametersExceptionMessage)
		{
		}
	}
}
