/*
 * Abstract base that exposes the results of a data transfer to macro code. Subclasses supply the
 * output objects and the full error text through the two protected hooks, and the public members
 * wrap them in English and Russian forms. Construction needs a non-null context and registers the
 * instance with it. Objects and its Russian alias build a new list from GetOutputObjects on every
 * read, and both error-message methods delegate to GetFullErrorMessageCore.
 */
using System;
using System.Collections.Generic;
using SelroLia.DOCs.Model.References;


namespace SelroLia.DOCs.Model.Macros.ObjectModel
{
	public abstract class DataTransferResultsAccessor : MarshalByRefObject
	{
		#region Конструкторы

		protected DataTransferResultsAccessor(MacroContext macroContext)
		{
			// A null context throws ArgumentNullException before Register is reached.
			this.Context = macroContext ?? throw new ArgumentNullException("macroContext");
			this.Context.Register(this);
		}

		#endregion Конструкторы

		#region Свойства

		internal MacroContext Context { get; }

		#endregion Свойства

		#region Методы для закрытого доступа
		/// <summary>
		/// Called again on each read of Objects or Объекты, so results are not cached here.
		/// </summary>
		protected abstract IReadOnlyList<ReferenceObject> GetOutputObjects();

		protected abstract string GetFullErrorMessageCore();

		#endregion Методы для закрытого доступа

		#region Методы

		public override object InitializeLifetimeService()
		{
			// Returning null gives this remoted object no lease, so it does not expire while the
			// macro still holds a proxy to it.
			return null;
		}

		#endregion Методы

		#region Свойства только для чтения

		/// <summary>
		/// Имеются ошибки
		/// </summary>
		[Types.Info(Types.Language.EN)]
		public bool HasErrors { get; protected set; }

		/// <summary>
		/// Объекты
		/// </summary>
		[Types.Info(Types.Language.EN)]
		public RefObjList Objects => new RefObjList(GetOutputObjects(), this.Context);

		/// <summary>
		/// Возвращает сообщение об ошибке.
		/// </summary>
		[Types.Info(Types.Language.EN, "Get full error message")]
		public string GetFullErrorMessage()
		{
			return GetFullErrorMessageCore();
		}

		#endregion Свойства только для чтения

		#region Методы только для чтения русских алиасов

		/// <summary>
		/// Имеются ошибки
		/// </summary>
		[Types.Info(Types.Language.RU, Key = "HasErrors")]
		public bool ИмеютсяОшибки => this.HasErrors;

		/// <summary>
		/// Объекты
		/// </summary>
		[Types.Info(Types.Language.RU, Key = "Objects")]
		public Объекты Объекты => new Объекты(GetOutputObjects(), this.Context);

		/// <summary>
		/// Получить полный текст ошибки
		/// </summary>
		[Types.Info(Types.Language.RU, "Получить полный текст ошибки", Key = "GetFullErrorMessage")]
		public string ПолучитьПолныйТекстОшибки()
		{
			return GetFullErrorMessageCore();
		}

		#endregion Методы только для чтения русских алиасов
	}
}
