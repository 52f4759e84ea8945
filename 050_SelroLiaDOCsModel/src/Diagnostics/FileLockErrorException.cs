/*
 * Reports a locked file as a ServerErrorException with FaultType.FileLockError and a resource
 * message; the protected constructor rebuilds it when it is deserialized.
 */
using System;
using System.Runtime.Serialization;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Resources.Strings;

namespace SelroLia.DOCs.Model.Diagnostics
{
	/// <summary>
	/// Указывает, что файл заблокирован.
	/// </summary>
	[Serializable]
	public class FileLockErrorException : ServerErrorException
	{
		internal FileLockErrorException()
			: base(Messages.FileLockErrorExceptionMessage, FaultType.FileLockError)
		{
		}

		protected FileLockErrorException(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
		}
	}
}
