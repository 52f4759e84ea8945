using System;
using System.Xml.Serialization;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Model.Processes.Variables;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.References.Procedures;
using SelroLia.DOCs.Model.References.Users;

namespace SelroLia.DOCs.Model.Processes.Events.Contexts.Data
{
	/// <summary>
	/// Данные контекста события запуска нового бизнес-процесса
	/// </summary>
	[Serializable]
	public class StartingBusinessProcessContextData : BaseStartingBusinessProcessContextData
	{
		/// <summary>
		/// The delegate is not serialized, so after deserialization only the stored name is
		/// available.
		/// </summary>
		[NonSerialized] private Func<string> _getProcessName;
		/// <summary>
		/// Starts as null, and the setter maps null to empty.
		/// </summary>
		private string _processName;

		/// <summary>
		/// .ctor
		/// </summary>
		public StartingBusinessProcessContextData()
		{
		}

		/// <inheritdoc />
		public StartingBusinessProcessContextData(CreateProcessContext context)
			: base(context)
		{
			// This check runs after the base constructor has already received the context.
			if (context == null)
				throw new ArgumentNullException(nameof(context));

			// The name is read from the context only when needed, so later changes to the
			// context's name are reflected.
			_getProcessName = () => context.ProcessName;
		}

		/// <summary>
		/// Создает экземпляр класса
		/// </summary>
		/// <param name="procedure">Регламент</param>
		/// <param name="getProcessName">Метод получения названия процесса</param>
		/// <param name="variables">Глобальные переменные процесса</param>
		/// <param name="objects">Стартовые объекты процесса</param>
		/// <param name="appendantObjects">Присоединенные объекты процесса</param>
		public StartingBusinessProcessContextData(ProcedureReferenceObject procedure, Func<string> getProcessName,
			ProcessVariableCollection variables, ReferenceObject[] objects = null, ReferenceObject[] appendantObjects = null)
			: base(procedure, variables, objects, appendantObjects)
		{
			_getProcessName = getProcessName;
		}

		/// <summary>
		/// Копирующий конструктор
		/// </summary>
		/// <param name="data">Исходный объект, из которого происходит копирование</param>
		protected StartingBusinessProcessContextData(StartingBusinessProcessContextData data)
			: base(data)
		{
			// A null source leaves the instance in its default state without throwing.
			if (data == null)
				return;

			_getProcessName = data._getProcessName;
			_processName = data._processName;
		}

		/// <summary>
		/// Название процесса
		/// </summary>
		[XmlAttribute]
		public string ProcessName
		{
			// The delegate is consulted only when the stored name is null.
			get => _processName ?? _getProcessName?.Invoke();
			// Assigning null stores an empty string.
			set => _processName = value ?? string.Empty;
		}

		/// <summary>
		/// Значение свойства <see cref="ProcessName"/> инициализированно
		/// </summary>
		[XmlIgnore]
		public bool IsProcessNameInitialize => _processName != null;

		/// <inheritdoc />
		protected override void Copy(EventContextData data)
		{
			// The fields are copied only from a matching type. The base copy always runs
			// afterwards.
			if (data is StartingBusinessProcessContextData d)
			{
				_getProcessName = d._getProcessName;
				_processName = d._processName;
			}

			base.Copy(data);
		}

		/// <inheritdoc />
		protected override void OnDisposing(bool disposing)
		{
			// The delegate is released on dispose so the captured context or caller is not kept
			// alive by this data.
			_getProcessName = null;
			base.OnDisposing(disposing);
		}
	}
}
