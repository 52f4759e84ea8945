/*
 * Reports a failed data export as a ServerErrorException with the export-error fault type,
 * optionally carrying a numeric code and an info string that are round-tripped through
 * SerializationInfo. ErrorDetails picks its text by code: codes 1 and 3 format the info into
 * resource messages, code 4 returns the info as is, and any other code falls back to the base
 * details.
 */
namespace SelroLia.DOCs.Model
{
	using System;
	using System.Runtime.Serialization;
	using SelroLia.DOCs.Model.Diagnostics;
	using SelroLia.DOCs.Resources.Strings;

	/// <summary>
	/// Исключение, сообщающее об ошибке при экспорте данных.
	/// </summary>
	[Serializable]
	public class ExportErrorException : ServerErrorException
	{
		/// <summary>
		/// The default 0 matches no case in ErrorDetails, so the parameterless constructor yields
		/// the base details.
		/// </summary>
		private readonly int _code = 0;
		private readonly string _info = null;

		internal ExportErrorException()
			: base(Messages.ExportErrorExceptionMessage, Common.FaultType.ExportError)
		{
		}

		internal ExportErrorException(int code, string info)
			: this()
		{
			_code = code;
			_info = info;
		}

		/// <summary>
		/// Конструктор необходим при сериализации исключений.
		/// </summary>
		/// <param name="serializationInfo"><see cref="SerializationInfo"/>.</param>
		/// <param name="streamingContext"><see cref="StreamingContext"/>.</param>
		protected ExportErrorException(SerializationInfo serializationInfo, StreamingContext streamingContext)
			: base(serializationInfo, streamingContext)
		{
			_code = serializationInfo.GetInt32(nameof(_code));
			_info = serializationInfo.GetString(nameof(_info));
		}

		/// <inheritdoc/>
		public override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);

			info.AddValue(nameof(_code), _code);
			info.AddValue(nameof(_info), _info);
		}

		/// <inheritdoc/>
		public override string ErrorDetails
		{
			get
			{
				switch (_code)
				{
					case 1:
						return string.Format(Messages.InactiveReferenceExportExceptionDetails, _info);

					case 3:
						return string.Format(Messages.InaccessibleReferenceExportExceptionDetails, _info);

					// The info is returned unchanged and is null if none was given.
					case 4:
						return _info;

					default:
						return base.ErrorDetails;
				}
			}
		}
	}
}
