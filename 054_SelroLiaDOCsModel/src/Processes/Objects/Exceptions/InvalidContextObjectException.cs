using System;

using SelroLia.DOCs.Model.Macros;
using SelroLia.DOCs.Model.Processes.Resources.Strings;
using SelroLia.DOCs.Model.References;

namespace SelroLia.DOCs.Model.Processes.Objects.Exceptions
{
	/// <summary>
	/// Raised when a process event handler runs in a context without an object.
	/// </summary>
	[Serializable]
	public class InvalidContextObjectException : Exception
	{
		public InvalidContextObjectException(MacroContext context)
			: base(Texts.InvalidContextObjectExceptionMessage)
		{
			Context = context;
		}

		public MacroContext Context { get; }
	}
}
