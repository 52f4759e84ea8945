/*
 * An ArgumentException whose two-argument constructor always uses the localized no-process subject
 * text as its message.
 */
using System;

using SelroLia.DOCs.Model.Processes.Resources.Strings;

namespace SelroLia.DOCs.Model.Processes.Objects.Exceptions
{
	[Serializable]
	public sealed class ProcessHandledException : ArgumentException
	{
		public ProcessHandledException() { }

		public ProcessHandledException(string paramName, Exception innerException) : base(Texts.NativeExceptionTaskNoProcessSubject, paramName, innerException) { }
	}
}
