using System;

using SelroLia.DOCs.Model.Macros;
using SelroLia.DOCs.Model.Processes.Resources.Strings;
using SelroLia.DOCs.Model.References;

namespace SelroLia.DOCs.Model.Processes.Objects.Exceptions
{
	/// <summary>
	/// Raised when a process event handler runs in a context without process data.
	/// </summary>
	[Serializable]
	public class InvalidContextDataException : Exception
	{
		public InvalidContextDataException(MacroContext context)
			: base(Texts.InvalidContextDataExceptionMessage)
		{
			Context = context;
		}

		public MacroContext Context { get; }
	}
}
