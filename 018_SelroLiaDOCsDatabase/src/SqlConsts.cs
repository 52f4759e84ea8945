using System;

namespace SelroLia.DOCs.Database
{
	#region Класс с константами

	/// <summary>
	/// SQL constants: table hints, and the numeric keys of features that differ between engines.
	/// </summary>
	public static class SqlConsts
	{
		#region Объявления

		public enum Hints
		{
			#region  Общие
			/// <summary>
			/// NoLock is the only hint listed as common to all engines; the rest are MSSQL-only.
			/// </summary>
			NoLock,
			#endregion Общие

			#region MSSQL
			UpdLock,
			HoldLock,
			RowLock,
			PagLock,
			TabLock,
			TabLockX,
			XLock,
			ReadUncommitted,
			ReadCommitted,
			NoWait,
			ForceSeek,
			ForceScan,
			KeepIdentity,
			NoExpand,
			Ignore_Constraints,
			Ignore_Triggers,
			#endregion MSSQL
		}

		#endregion

		#region Возможности

		/// <summary>
		/// Возможности
		/// </summary>
		public static class Features
		{
			#region Общие свойства сервера
			/// <summary>
			/// Применение OFFSET является стандартным. В режиме диагностики, если этот режим установлен для СУБД, 
			/// все используемые Offset-и, будут заменяться их параметрами. 
			/// </summary>
			public const Int32 Offset = 1;
			#endregion Общие свойства сервера

			#region Синтаксис операторов
			/// <summary>
			/// <remarks>
			/// Используется для реализации поддержки операторов aler table и drop table в
			///398 и более поздних патчах.
			/// </remarks>
			/// </summary>
			public const Int32 DropIfExists = 2;
			/// <summary>
			/// <remarks>
			/// Используется для реализации поддержки операторов aler table и drop table в
			///398 и более поздних патчах.
			/// </remarks>
			/// </summary>
			public const Int32 AlterIfExists = 3;

			/// <summary>
			/// <remarks>
			/// Оператор INCLUDE в индексах DB2 UDB
			/// </remarks>
			/// </summary>
			public const Int32 IncludeInIndexes = 4;
			#endregion Синтаксис операторов

			#region Ограничения
			/// <summary>
			/// <remarks>
			/// Поддержка массивов параметров запроса 
			/// </summary>
			public const Int32 MaxInListItems = 5;
			#endregion Ограничения

			#region Последовательности
			/// <summary>
			/// <remarks>
			/// Поддержка последовательностей
			/// </summary>
			public const Int32 SupportsSequences = 6;

			/// <summary>
			/// <remarks>
			/// Поддержка создания последовательностей с указанием типа.
			/// </remarks>
			/// </summary>
			public const Int32 SupportsTypedSequences = 7;

			/// <summary>
			/// <remarks>
			/// Поддержка сброса  процесса актуализации последовательностей.
			/// </remarks>
			/// </summary>
			public const Int32 SupportsSequencesReset = 8;

			/// <summary>
			/// <remarks>
			/// Поддержка определения DEFAULT-ом-значения в поле по умолчанию для основного DEFAULT-а.
			/// </remarks>
			/// </summary>
			public const Int32 SupportedsFieldsSequenceDefaultValues = 9;
			#endregion Последовательности

			#region Дискретные функции и операторы
			/// <summary>
			/// <remarks>
			/// Поддержка функции Trim
			/// </remarks>
			/// </summary>
			public const Int32 SupportsTrim = 10;
			/// <summary>
			/// Id 11 is the highest one assigned so far.
			/// </summary>
			public const Int32 SupportsStringSplit = 11;
			#endregion Дискретные функции и операторы
		}
		#endregion Возможности
	}
	#endregion Класс с константами
}
