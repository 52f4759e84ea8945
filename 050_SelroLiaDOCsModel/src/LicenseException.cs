/*
 * Reports a license problem as a ServerErrorException with the license-busy fault type, carrying a
 * numeric error code parsed from text and an optional LicenseId. Both values are round-tripped
 * through SerializationInfo, with the LicenseId stored as an int. ErrorDetails picks a message by
 * code. For codes 0, 4 and 5 it names the specific license through ModuleLicense when a LicenseId
 * other than NotDefined was given.
 */
namespace SelroLia.DOCs.Model
{
	using System;
	using System.Runtime.Serialization;

	using SelroLia.DOCs.Data;
	using SelroLia.DOCs.Model.Diagnostics;
	using SelroLia.DOCs.Model.Licensing;
	using SelroLia.DOCs.Resources.Strings;

	/// <summary>
	/// Исключение, сообщающее об ошибках, связанных с приобретением или использованием лицензии.
	/// </summary>
	[Serializable]
	public class LicenseException : ServerErrorException
	{
		/// <summary>
		/// Left at its default value when only a code is given.
		/// </summary>
		private readonly LicenseId _licenseId;
		private readonly int _code;

		/// <summary>
		/// Конструктор.
		/// </summary>
		/// <param name="code">Код ошибки.</param>
		public LicenseException(string code)
			: base(Messages.LicenseExceptionMessage, Common.FaultType.LicenseIsBusy)
		{
			// Convert.ToInt32 throws on text that is not a number and returns 0 for null, which
			// selects the license-not-found case.
			_code = Convert.ToInt32(code);
		}
		
		/// <summary>
		/// Конструктор.
		/// </summary>
		/// <param name="code">Код ошибки.</param>
		/// <param name="detail">Код лицензии.</param>
		public LicenseException(string code, LicenseId detail)
			: this(code)
		{
			_licenseId = detail;
		}

		/// <summary>
		/// Конструктор необходим при сериализации исключений.
		/// </summary>
		/// <param name="serializationInfo"><see cref="SerializationInfo"/>.</param>
		/// <param name="streamingContext"><see cref="StreamingContext"/>.</param>
		protected LicenseException(SerializationInfo serializationInfo, StreamingContext streamingContext)
			: base(serializationInfo, streamingContext)
		{
			// Read back as an int and cast, mirroring the int written in GetObjectData.
			_licenseId = (LicenseId)serializationInfo.GetInt32(nameof(_licenseId));
			_code = serializationInfo.GetInt32(nameof(_code));
		}

		/// <inheritdoc/>
		public override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);

			info.AddValue(nameof(_licenseId), (int)_licenseId);
			info.AddValue(nameof(_code), _code);
		}

		/// <inheritdoc/>
		public override string ErrorDetails
		{
			get
			{
				// Codes 1 to 3 map to fixed messages; any code outside 0 to 5 gets the generic
				// not-available message.
				switch (_code)
				{
					case 0:
						if (_licenseId != LicenseId.NotDefined)
							return string.Format(Messages.LicenseNotFoundExceptionDetailFormat, ModuleLicense.GetLicense(_licenseId).GetFullName());

						return Messages.LicenseNotFoundExceptionDetails;

					case 1:
						return Messages.LicenseOccupiedByOtherUserExceptionDetails;

					case 2:
						return Messages.TestPeriodExpiredErrorDetails;

					case 3:
						return Messages.SupportPeriodExpiredErrorDetails;

					case 4:
						if (_licenseId != LicenseId.NotDefined)
							return string.Format(Messages.LicenseExpiredExceptionDetailFormat, ModuleLicense.GetLicense(_licenseId).GetFullName());

						return Messages.LicenseExpiredExceptionDetail;

					case 5:
						if (_licenseId != LicenseId.NotDefined)
							return string.Format(Messages.SupportPeriodExpiredErrorDetailsFromat, ModuleLicense.GetLicense(_licenseId).GetFullName());

						return Messages.SupportPeriodExpiredErrorDetails;

					default:
						return Messages.LicenseNotAvaliableExceptionDetails;
				}
			}
		}
	}
}
