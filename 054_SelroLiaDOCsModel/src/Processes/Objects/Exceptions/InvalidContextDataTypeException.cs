using System;

using SelroLia.DOCs.Model.Macros;
using SelroLia.DOCs.Model.Processes.Resources.Strings;
using SelroLia.DOCs.Model.References;

namespace SelroLia.DOCs.Model.Processes.Objects.Exceptions
{
	/// <summary>
	/// Raised when a process event handler runs with process data of another type.
	/// </summary>
	[Serializable]
	public class InvalidContextDataTypeException : Exception
	{
		public InvalidContextDataTypeException(MacroContext context, Type dataType)
			: base(string.Format(Texts.InvalidContextDataTypeExceptionFormat, dataType))
		{
			Context = context;
		}

		public MacroContext Context { get; }
	}
}
