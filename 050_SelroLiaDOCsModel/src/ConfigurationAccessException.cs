namespace SelroLia.DOCs.Model
{
	using System;
	using System.Runtime.Serialization;
	using SelroLia.DOCs.Model.Diagnostics;
	using SelroLia.DOCs.Resources.Strings;

	/// <summary>
	/// Исключение, сообщающее о невозможности работы с данной конфигурацией.
	/// </summary>
	[Serializable]
	public class ConfigurationAccessException : ServerErrorException
	{
		/// <summary>
		/// Stays 0 rather than -1 when parsing fails, because TryParse writes 0 on failure. A
		/// non-numeric code therefore shows the "configuration not found" details.
		/// </summary>
		private readonly int _code = -1;

		/// <summary>
		/// Конструктор.
		/// </summary>
		/// <param name="code">Код ошибки.</param>
		public ConfigurationAccessException(string code)
			: base(Messages.ServerConnectionError, Common.FaultType.ConfigurationAccessError)
		{
			int.TryParse(code, out _code);
		}

		/// <summary>
		/// Конструктор необходим при сериализации исключений.
		/// </summary>
		/// <param name="serializationInfo"><see cref="SerializationInfo"/>.</param>
		/// <param name="streamingContext"><see cref="StreamingContext"/>.</param>
		protected ConfigurationAccessException(SerializationInfo serializationInfo, StreamingContext streamingContext)
			: base(serializationInfo, streamingContext)
		{
			_code = serializationInfo.GetInt32(nameof(_code));
		}

		/// <inheritdoc/>
		public override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);

			info.AddValue(nameof(_code), _code);
		}

		/// <inheritdoc/>
		public override string ErrorDetails
		{
			get
			{
				// Codes 0 and 1 are the server codes this client knows; any other code falls back
				// to the generic server details.
				switch (_code)
				{
					case 0:
						return Messages.ConfigurationNotFound;

					case 1:
						return Messages.NoAccessToUseConfiguration;

					default:
						return base.ErrorDetails;
				}
			}
		}
	}
}
