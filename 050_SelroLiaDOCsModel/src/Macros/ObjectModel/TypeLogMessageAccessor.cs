/*
 * Represents a log entry type for macros by wrapping a TypeLogMessage enum value. The static
 * properties are created once, when the type is initialized, through the two derived classes'
 * factories. This gives English-facing and Russian-facing instances for information, error and
 * warning, where calling CreateInstance with no argument yields Information. GetRealValue hands
 * the enum value back.
 */
using System;

using SelroLia.DOCs.Model.Macros.ObjectModel.Types;

namespace SelroLia.DOCs.Model.Macros.ObjectModel
{
	/// <summary>
	/// Тип записи в журнале
	/// </summary>
	public class TypeLogMessageAccessor : MarshalByRefObject
	{
		/// <summary>
		/// The constructor is protected so that instances come only through the derived-class
		/// factories.
		/// </summary>
		protected TypeLogMessageAccessor(TypeLogMessage typeLogMessage)
		{
			TypeLogMessage = typeLogMessage;
		}

		/// <summary>
		/// Fixed at construction, and each static instance below holds one of Information, Error or
		/// Warning.
		/// </summary>
		internal TypeLogMessage TypeLogMessage { get; }

		/// <summary>
		/// Returns the wrapped value boxed as object.
		/// </summary>
		public object GetRealValue()
		{
			return TypeLogMessage;
		}

		#region Свойства
		/// <summary>
		/// Информационная запись
		/// </summary>
		[Info(Language.EN)]
		public static TypeLogMessageObj Information { get; } = TypeLogMessageObj.CreateInstance();

		/// <summary>
		/// Сообщение об ошибке
		/// </summary>
		[Info(Language.EN)]
		public static TypeLogMessageObj Error { get; } = TypeLogMessageObj.CreateInstance(TypeLogMessage.Error);

		/// <summary>
		/// Предупреждение
		/// </summary>
		[Info(Language.EN)]
		public static TypeLogMessageObj Warning { get; } = TypeLogMessageObj.CreateInstance(TypeLogMessage.Warning);
		#endregion

		#region Русский интерфейс
		#region Свойства
		/// <summary>
		/// Информационная запись
		/// </summary>
		[Info(Language.RU, Key = "Information")]
		public static ТипЗаписиЖурнала Информационное { get; } = ТипЗаписиЖурнала.CreateInstance();

		/// <summary>
		/// Сообщение об ошибке
		/// </summary>
		[Info(Language.RU, Key = "Error")]
		public static ТипЗаписиЖурнала Ошибка { get; } = ТипЗаписиЖурнала.CreateInstance(TypeLogMessage.Error);

		/// <summary>
		/// Предупреждение
		/// </summary>
		[Info(Language.RU, Key = "Warning")]
		public static ТипЗаписиЖурнала Предупреждение { get; } = ТипЗаписиЖурнала.CreateInstance(TypeLogMessage.Warning);
		#endregion
		#endregion
	}
}
