/*
 * Reports that a store for file segments could not be created, as a ServerErrorException with
 * FaultType.FileSegmentStoreCreationError and the caller's code.
 */
using System;
using System.Runtime.Serialization;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Resources.Strings;

namespace SelroLia.DOCs.Model.Diagnostics
{
	/// <summary>
	/// Указывает, что хранилище сегментов файла не может быть создано.
	/// </summary>
	[Serializable]
	public class FileSegmentStoreCreationException : ServerErrorException
	{
		/// <summary>
		/// Internal, so only code in this assembly raises it; null goes to the base as the last
		/// argument.
		/// </summary>
		internal FileSegmentStoreCreationException(string code)
			: base(Messages.FileSegmentStoreCreationExceptionMessage, FaultType.FileSegmentStoreCreationError, code, null)
		{
		}

		protected FileSegmentStoreCreationException(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
		}
	}
}
