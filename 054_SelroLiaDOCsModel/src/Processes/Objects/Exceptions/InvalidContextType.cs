using System;

using SelroLia.DOCs.Model.Macros;
using SelroLia.DOCs.Model.Processes.Resources.Strings;
using SelroLia.DOCs.Model.References;

namespace SelroLia.DOCs.Model.Processes.Objects.Exceptions
{
	/// <summary>
	/// Raised when a process event handler runs in a context of another type.
	/// </summary>
	[Serializable]
	public class InvalidContextType : Exception
	{
		public InvalidContextType(MacroContext context, Type type)
			: base(string.Format(Texts.InvalidContextTypeFormat, type))
		{
			Context = context;
		}

		public MacroContext Context { get; }
	}
}
