using System;
using System.Data.Common;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Data;

namespace SelroLia.DOCs.Database
{
	/// <summary>
	/// Превращает значения в экранированный текст для запроса (<see cref="EscapedValue"/>): типы,
	/// которые сервер требует передавать параметром (строки, GUID, даты, двоичные данные и т.п.),
	/// а также зашифрованные значения добавляются в параметры запроса; остальные пишутся литералом.
	/// Если добавлять параметры больше нельзя, значение пишется литералом.
	/// </summary>
	public static class ValuesToEscapedConverter
	{
		public static EscapedValue Escape(ParameterManager query, object value, ParameterTypeId type, ParameterInfo info, bool nullable, int maxSize,
			ParameterTypeId realType, bool encrypted, bool encryptEmptyNotNullValue, bool removeNullTerminator, bool forceAddParameter)
		{
			if (query == null)
				throw new ArgumentNullException(nameof(query));

			if (value is EscapedValue escaped)
				return escaped;

			if (value is DBNull)
				value = null;

			if (removeNullTerminator && value is string text && text.IndexOf('\0') >= 0)
				value = text.Replace("\0", string.Empty);

			var database = query.Database;
			var valuesManager = database.ValuesManager;

			if (value == null)
			{
				if (!nullable)
					throw new ArgumentNullException(nameof(value), $"Value of {type} can not be NULL");
				return valuesManager.EscapedNullValueString;
			}

			// A value of an enum type stands for its number in an integer column, as does a number
			// given as text (a search term's value); a date given as text stands for that date.
			bool integerType = type is ParameterTypeId.Int or ParameterTypeId.BigInt or ParameterTypeId.SmallInt or ParameterTypeId.TinyInt;
			if (value is Enum && integerType)
				value = Convert.ChangeType(value, Enum.GetUnderlyingType(value.GetType()));
			else if (value is string number && integerType
				&& long.TryParse(number, System.Globalization.NumberStyles.Integer, System.Globalization.CultureInfo.InvariantCulture, out long parsed))
				value = parsed;
			else if (value is string date && type is ParameterTypeId.DateTime or ParameterTypeId.Date
				&& DateTime.TryParse(date, System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out DateTime parsedDate))
				value = parsedDate;

			// пустая строка шифруется только по запросу: иначе она остается пустой строкой
			bool encrypt = encrypted && (encryptEmptyNotNullValue || !(value is string s) || s.Length > 0);

			if (forceAddParameter || encrypt || (valuesManager.IsParameterRequired(type) && query.CanAddParameter))
			{
				DbParameter parameter = valuesManager.CreateParameter(type, maxSize, value, nullable, realType, encrypt);
				query.Parameters.Add(parameter);

				string parameterText = parameter.ParameterName;
				if (encrypt)
					parameterText = database.GetEncryptionFieldValue(null, info, (query as Select.SelectQueryBuilder)?.Authenticator, parameterText);

				return EscapedValue.Create(value, parameterText);
			}

			return valuesManager.Escape(value);
		}

		public static EscapedValue Escape(ParameterManager query, object value, ParameterTypeId type, bool nullable, int maxSize,
			ParameterTypeId realType, bool encrypted, bool forceAddParameter)
		{
			return Escape(query, value, type, null, nullable, maxSize, realType, encrypted, false, false, forceAddParameter);
		}

		public static EscapedValue Escape(ParameterManager query, object value, ParameterTypeId type, bool nullable)
		{
			return Escape(query, value, type, null, nullable, -1, type, false, false, false, false);
		}

		/// <summary>
		/// Тип значения определяется по самому значению (правилами сервера запроса).
		/// </summary>
		public static EscapedValue Escape(ParameterManager query, object value, bool nullable)
		{
			if (value is EscapedValue escaped)
				return escaped;

			var type = query.Database.ValuesManager.GetValueParameterTypeID(value);
			return Escape(query, value, type, nullable);
		}

		public static EscapedValue EscapeString(this ParameterManager query, string value) => query.Escape(value);

		public static EscapedValue EscapeString(this ParameterManager query, string value, int maxSize) => query.Escape(value, maxSize);

		public static EscapedValue EscapeGuid(this ParameterManager query, Guid value) => query.Escape(value);

		public static EscapedValue EscapeInt(this ParameterManager query, int value) => query.Escape(value);

		public static EscapedValue EscapeBool(this ParameterManager query, bool value) => query.Escape(value);

		public static EscapedValue EscapeByte(this ParameterManager query, byte value) => query.Escape((int)value);

		public static EscapedValue EscapeDateTime(this ParameterManager query, DateTime value) => query.Escape(value);

		public static EscapedValue EscapeXML(this ParameterManager query, string value) => query.Escape(value, ParameterTypeId.XML, true);

		/// <summary>
		/// Дата и время со смещением: значение приводится к UTC (или к местному времени) и передается
		/// параметром типа "дата и время со смещением".
		/// </summary>
		public static EscapedValue EscapeDateTimeWithOffsetInvariantCulture(ParameterManager query, object value, bool utcTime = true)
		{
			switch (value)
			{
				case null:
				case DBNull _:
					return query.Database.ValuesManager.EscapedNullValueString;
				case DateTimeOffset offset:
					value = utcTime ? offset.UtcDateTime : offset.LocalDateTime;
					break;
				case DateTime dateTime:
					value = utcTime ? dateTime.ToUniversalTime() : dateTime.ToLocalTime();
					break;
			}

			return Escape(query, value, ParameterTypeId.DateTime, true);
		}

		/// <summary>
		/// Дата и время без преобразования часового пояса.
		/// </summary>
		public static EscapedValue EscapeDateTimeAsIs(ParameterManager query, object value, ParameterTypeId parameterTypeId = ParameterTypeId.DateTime)
		{
			if (value is DateTimeOffset offset)
				value = offset.DateTime;

			return Escape(query, value, parameterTypeId, true);
		}
	}
}
