using System;
using System.Collections.Generic;
using System.IO;

using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.References.Files;

namespace SelroLia.DOCs.Model.Macros.ObjectModel
{
	/// <summary>
	/// Base for macro-facing results of a data exchange run. Derived classes fill the protected
	/// setters and supply output objects, transfer objects and the full error text.
	/// </summary>
	public abstract class DataExchangeResultsAccessor : MarshalByRefObject
	{
		#region Поля

		private readonly FileObject _file;
		private ObjectAccessor _fileAcessor;

		#endregion Поля

		#region Конструкторы

		protected DataExchangeResultsAccessor(MacroContext macroContext)
		{
			this.Context = macroContext ?? throw new ArgumentNullException("macroContext");
			// Registration happens before any derived constructor runs, so the context sees the
			// object while its state is still unset.
			this.Context.Register(this);
		}

		/// <summary>
		/// The file may be null; File and Файл then wrap whatever CreateInstance makes of null.
		/// </summary>
		protected DataExchangeResultsAccessor(MacroContext macroContext, FileObject file) : this(macroContext)
		{
			_file = file;
		}

		#endregion Конструкторы

		#region Свойства

		internal MacroContext Context { get; }

		#endregion Свойства

		#region Методы для закрытого доступа
		protected abstract ReferenceObject[] GetOutputObjects();
		protected abstract IReadOnlyList<ReferenceObject> GetDataTransferObjects();
		protected abstract string GetFullErrorMessageCore();

		#endregion Методы для закрытого доступа

		#region Методы

		/// <summary>
		/// Получить данные
		/// </summary>
		[Types.Info(Types.Language.EN, "Get data")]
		public abstract TResult GetData<TResult>() where TResult : class;

		/// <summary>
		/// Очистить ресурсы
		/// </summary>
		[Types.Info(Types.Language.EN, "Clear resources")]
		public abstract void Clear();

		/// <summary>
		/// Returning null gives the remote proxy an infinite lease, so macros in another domain
		/// keep this object for as long as the context holds it.
		/// </summary>
		public override object InitializeLifetimeService()
		{
			return null;
		}

		#endregion Методы

		#region Свойства только для чтения

		/// <summary>
		/// Отменён
		/// </summary>
		[Types.Info(Types.Language.EN)]
		public bool Cancelled { get; protected set; }

		/// <summary>
		/// Имеются ошибки
		/// </summary>
		[Types.Info(Types.Language.EN)]
		public bool HasErrors { get; protected set; }

		/// <summary>
		/// Имеются предупреждения
		/// </summary>
		[Types.Info(Types.Language.EN)]
		public bool HasWarnings { get; protected set; }

		/// <summary>
		/// Текст ошибки
		/// </summary>
		[Types.Info(Types.Language.EN)]
		public string ErrorMessage { get; protected set; }

		/// <summary>
		/// Время начала
		/// </summary>
		[Types.Info(Types.Language.EN)]
		public DateTime StartTime { get; protected set; }

		/// <summary>
		/// Время завершения
		/// </summary>
		[Types.Info(Types.Language.EN)]
		public DateTime EndTime { get; protected set; }

		/// <summary>
		/// Длительность
		/// </summary>
		[Types.Info(Types.Language.EN)]
		public TimeSpan Duration => this.EndTime - this.StartTime;

		/// <summary>
		/// Путь к файлу
		/// </summary>
		[Types.Info(Types.Language.EN)]
		public string FilePath { get; protected set; }

		/// <summary>
		/// Файл
		/// </summary>
		[Types.Info(Types.Language.EN)]
		public RefObj File
		{
			get
			{
				// File and Файл share one cache field holding either wrapper type. Reading File
				// after Файл finds no RefObj there and replaces the cached Объект, so alternating
				// the two keeps creating new wrappers.
				RefObj accessor = _fileAcessor as RefObj;
				if (accessor == null)
					this._fileAcessor = accessor = RefObj.CreateInstance(_file, Context);

				return accessor;
			}
		}

		/// <summary>
		/// Поток данных
		/// </summary>
		[Types.Info(Types.Language.EN)]
		public Stream Stream { get; protected set; }

		/// <summary>
		/// Данные
		/// </summary>
		[Types.Info(Types.Language.EN)]
		public object Data { get; protected set; }

		/// <summary>
		/// Тип данных
		/// </summary>
		[Types.Info(Types.Language.EN)]
		public Type DataType { get; protected set; }

		/// <summary>
		/// Объекты
		/// </summary>
		[Types.Info(Types.Language.EN)]
		public RefObjList Objects => new RefObjList(GetOutputObjects(), this.Context);

		/// <summary>
		/// Передаваемые данные сервера
		/// </summary>
		[Types.Info(Types.Language.EN)]
		public RefObjList DataTransferObjects => new RefObjList(GetDataTransferObjects(), this.Context);

		#endregion Свойства только для чтения

		#region Методы только для чтения

		/// <summary>
		/// Ошибка если отменено
		/// </summary>
		[Types.Info(Types.Language.EN, "Throw if cancelled")]
		public void ThrowIfCancelled()
		{
			if (this.Cancelled)
			{
				throw new MacroException(true);
			}
			// Warnings alone never throw.
			if (this.HasErrors)
			{
				throw new MacroException(GetFullErrorMessage(), null);
			}
		}

		/// <summary>
		/// Получить полный текст ошибки
		/// </summary>
		[Types.Info(Types.Language.EN, "Get full error message")]
		public string GetFullErrorMessage()
		{
			return GetFullErrorMessageCore();
		}

		#endregion Методы только для чтения

		#region Методы только для чтения русских алиасов

		/// <summary>
		/// Отменён
		/// </summary>
		[Types.Info(Types.Language.RU, Key = "Cancelled")]
		public bool Отменён => this.Cancelled;

		/// <summary>
		/// Имеются ошибки
		/// </summary>
		[Types.Info(Types.Language.RU, Key = "HasErrors")]
		public bool ИмеютсяОшибки => this.HasErrors;

		/// <summary>
		/// Имеются предупреждения
		/// </summary>
		[Types.Info(Types.Language.RU, Key = "HasWarnings")]
		public bool ИмеютсяПредупреждения => this.HasWarnings;

		/// <summary>
		/// Текст ошибки
		/// </summary>
		[Types.Info(Types.Language.RU, Key = "ErrorMessage")]
		public string ТекстОшибки => this.ErrorMessage;

		/// <summary>
		/// Время начала
		/// </summary>
		[Types.Info(Types.Language.RU, Key = "StartTime")]
		public DateTime ВремяНачала => this.StartTime;

		/// <summary>
		/// Время завершения
		/// </summary>
		[Types.Info(Types.Language.RU, Key = "EndTime")]
		public DateTime ВремяЗавершения => this.EndTime;

		/// <summary>
		/// Длительность
		/// </summary>
		[Types.Info(Types.Language.RU, Key = "Duration")]
		public TimeSpan Длительность => this.Duration;

		/// <summary>
		/// Путь к файлу
		/// </summary>
		[Types.Info(Types.Language.RU, Key = "FilePath")]
		public string ПутьКФайлу => this.FilePath;

		/// <summary>
		/// Файл
		/// </summary>
		[Types.Info(Types.Language.RU, Key = "File")]
		public Объект Файл
		{
			get
			{
				Объект accessor = _fileAcessor as Объект;
				if (accessor == null)
					this._fileAcessor = accessor = Объект.CreateInstance(_file, Context);

				return accessor;
			}
		}

		/// <summary>
		/// Поток данных
		/// </summary>
		[Types.Info(Types.Language.RU, Key = "Stream")]
		public Stream ПотокДанных => this.Stream;

		/// <summary>
		/// Данные
		/// </summary>
		[Types.Info(Types.Language.RU, Key = "Data")]
		public object Данные => this.Data;

		/// <summary>
		/// Тип данных
		/// </summary>
		[Types.Info(Types.Language.RU, Key = "DataType")]
		public Type ТипДанных => this.DataType;

		/// <summary>
		/// Объекты
		/// </summary>
		[Types.Info(Types.Language.RU, Key = "Objects")]
		public Объекты Объекты => new Объекты(GetOutputObjects(), this.Context);

		/// <summary>
		/// Передаваемые данные сервера
		/// </summary>
		[Types.Info(Types.Language.RU, Key = "DataTransferObjects")]
		public Объекты ПередаваемыеДанныеСервера => new Объекты(GetDataTransferObjects(), this.Context);

		/// <summary>
		/// Получить данные
		/// </summary>
		[Types.Info(Types.Language.RU, "Получить данные", Key = "GetData")]
		public TResult ПолучитьДанные<TResult>() where TResult : class
		{
			// Each Russian alias forwards to its English member so the two names always agree.
			return this.GetData<TResult>();
		}

		/// <summary>
		/// Ошибка если отменено
		/// </summary>
		[Types.Info(Types.Language.RU, "Ошибка если отменено", Key = "ThrowIfCancelled")]
		public void ОшибкаЕслиОтменено()
		{
			ThrowIfCancelled();
		}

		/// <summary>
		/// Получить полный текст ошибки
		/// </summary>
		[Types.Info(Types.Language.RU, "Получить полный текст ошибки", Key = "GetFullErrorMessage")]
		public string ПолучитьПолныйТекстОшибки()
		{
			return GetFullErrorMessageCore();
		}

		/// <summary>
		/// Очистить ресурсы
		/// </summary>
		[Types.Info(Types.Language.RU, "Очистить ресурсы", Key = "Clear")]
		public void Очистить()
		{
			Clear();
		}

		#endregion Методы только для чтения русских алиасов
	}
}
