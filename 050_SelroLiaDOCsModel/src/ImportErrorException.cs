namespace SelroLia.DOCs.Model
{
	using System;
	using System.Runtime.Serialization;
	using SelroLia.DOCs.Common;
	using SelroLia.DOCs.Model.Diagnostics;
	using SelroLia.DOCs.Resources.Strings;

	/// <summary>
	/// Исключение, сообщающее об ошибке при импорте или обработке файла импорта данных.
	/// </summary>
	[Serializable]
	public class ImportErrorException : ServerErrorException
	{
		/// <summary>
		/// A null version makes ErrorDetails return an empty string rather than a formatted
		/// message.
		/// </summary>
		internal ImportErrorException()
			: this(null)
		{
		}

		internal ImportErrorException(Version importFileVersion)
			: base(Messages.ImportErrorExceptionMessage, FaultType.UnsupportedImportFileFormatError)
		{
			ImportFileVersion = importFileVersion;
		}

		/// <summary>
		/// Конструктор необходим при сериализации исключений.
		/// </summary>
		/// <param name="serializationInfo"><see cref="SerializationInfo"/>.</param>
		/// <param name="streamingContext"><see cref="StreamingContext"/>.</param>
		protected ImportErrorException(SerializationInfo serializationInfo, StreamingContext streamingContext)
			: base(serializationInfo, streamingContext)
		{
			// The value may be null because AddValue accepts a null Version.
			ImportFileVersion = (Version)serializationInfo.GetValue(nameof(ImportFileVersion), typeof(Version));
		}

		/// <inheritdoc/>
		public override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);

			info.AddValue(nameof(ImportFileVersion), ImportFileVersion);
		}

		/// <summary>
		/// Версия файла импорта, вызвавшего ошибку.
		/// </summary>
		public Version ImportFileVersion { get; }

		/// <inheritdoc/>
		public override string ErrorDetails
		{
			get
			{
				// This does not fall back to the base details, so without a version the details
				// are always empty.
				if (ImportFileVersion != null)
					return string.Format(Messages.ImportErrorExceptionDetails, ImportFileVersion);

				return string.Empty;
			}
		}
	}
}
