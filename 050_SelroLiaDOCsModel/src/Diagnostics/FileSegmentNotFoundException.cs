/*
 * Reports a missing file segment as a ServerErrorException with FaultType.FileSegmentNotFound, a
 * resource message and the code the caller passes in.
 */
using System;
using System.Runtime.Serialization;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Resources.Strings;

namespace SelroLia.DOCs.Model.Diagnostics
{
	/// <summary>
	/// Указывает, что сегмент файла не найден.
	/// </summary>
	[Serializable]
	public class FileSegmentNotFoundException : ServerErrorException
	{
		internal FileSegmentNotFoundException(string code)
			: base(Messages.FileSegmentNotFoundExceptionMessage, FaultType.FileSegmentNotFound, code, null)
		{
		}

		/// <summary>
		/// Runs when the serialized exception is read back; the base restores its state from info.
		/// </summary>
		protected FileSegmentNotFoundException(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
		}
	}
}
