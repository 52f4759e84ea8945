using System;
using System.Collections.Generic;
using System.Linq;

using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.Parameters;
using SelroLia.DOCs.Model.Processes;
using SelroLia.DOCs.Model.Processes.Dialogs;
using SelroLia.DOCs.Model.Processes.Dispatching;
using SelroLia.DOCs.Model.Processes.Events;
using SelroLia.DOCs.Model.Processes.Events.Contexts;
using SelroLia.DOCs.Model.Processes.Events.Contexts.Data;
using SelroLia.DOCs.Model.Processes.Events.Handlers;
using SelroLia.DOCs.Model.Processes.Notification.ServerTasks.Internal;
using SelroLia.DOCs.Model.Processes.Objects;
using SelroLia.DOCs.Model.Processes.Objects.Exceptions;
using SelroLia.DOCs.Model.Processes.Resources.Strings;
using SelroLia.DOCs.Model.References.ActiveAction;
using SelroLia.DOCs.Model.References.Assignments;
using SelroLia.DOCs.Model.References.Styles;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.DOCs.Model.References.Procedures
{
	/// <summary>
	/// Представляет сведения о ссылке "Переход" справочника "Ссылки типового процесса".
	/// </summary>
	public class BranchObject : SpecialReferenceObject<BranchReference>, IDefaultProcedureChartReferenceObject, ISupportDialogs
	{
		#region Вспомогательные классы

		/// <summary>
		/// Содержит GUID полей объекта "Переход" справочника "Ссылки типового процесса".
		/// </summary>
		public static class Fields
		{
			/// <summary>
			/// Получает GUID поля "Идентификатор выходного порта блока, для которого производится поиск переходов".
			/// </summary>
			public static readonly Guid SourcePort = new Guid("0330d5af-4242-45b4-be01-45b353d16182");

			/// <summary>
			/// Получает GUID поля "Идентификатор входного порта блока, в который направляется переход".
			/// </summary>
			public static readonly Guid TargetPort = new Guid("f1eaea8f-4f1f-4de4-821b-161c6a85b69a");

			/// <summary>
			/// Получает GUID поля "Целевой блок перехода (следующий шаг после перехода по объекту)".
			/// </summary>
			public static readonly Guid TargetState = new Guid("4adf5127-edf9-4184-8cab-5fd70dd2160b");

			/// <summary>
			/// Получает GUID поля "Наименование".
			/// </summary>
			public static readonly Guid Name = new Guid("a94b5d95-4d79-49b2-b510-45aaa863ede3");

			/// <summary>
			/// Получает GUID поля "Описание".
			/// </summary>
			public static readonly Guid Description = new Guid("5ab4b22f-c339-4111-b3c9-7cea0eb69d83");

			/// <summary>
			/// Получает GUID поля "Геометрия в диаграмме".<br/>
			/// Параметр заполняется автоматически при создании, перемещении, копировании и удалении блоков.
			/// </summary>
			public static readonly Guid Geometry = new Guid("46368887-3330-4e6d-bd67-bf61e766ea24");

			/// <summary>
			/// Получает GUID поля "Номер слоя".
			/// </summary>
			public static readonly Guid LayerNumber = new Guid("b4ceb5df-101a-46b2-95e7-b1ebbeef554f");

			/// <summary>
			/// Получает GUID поля "Признак завершения предыдущего блока при последовательном выполнении блоков".
			/// </summary>
			public static readonly Guid EndPreviousState = new Guid("59e79fa3-d630-4ce0-adea-c6fc7d8cc329");

			/// <summary>
			/// Получает GUID поля "Иконка действия".<br/>
			/// Иконка действия, которая будет отображаться при исполнении на стороне пользователя.
			/// </summary>
			public static readonly Guid SolutionIcon = new Guid("e43cd6f1-0606-419e-bf44-9d30a8b098f3");

			/// <summary>
			/// Получает GUID поля "Режим автоматического перехода".<br/>
			/// Признак последовательного перехода в данный блок, если переход имеет одно направление.
			/// </summary>
			public static readonly Guid Condition = new Guid("251a84c0-ede9-45b4-8725-64d225a989f5");
		}

		/// <summary>
		/// Содержит GUID колонок объекта "Переход" справочника "Ссылки типового процесса".
		/// </summary>
		public static class Relations
		{
			/// <summary>
			/// Получает GUID колонки визуального представления перехода, для которого задаются свойства.
			/// </summary>
			public static readonly Guid Style = new Guid("8bdd22c4-7f4a-4bbb-9afe-d90602c2ab66");
		}

		#endregion

		/// <summary>
		/// Имя события выполнения перехода.
		/// </summary>
		internal const string DoEventName = "Do";

		internal BranchObject(BranchReference reference) :
			base(reference)
		{
		}

		/// <inheritdoc />
		public override bool IsModified
		{
			get
			{
				// A transition also counts as modified when its owner step reports changes for it,
				// even if its own fields are unchanged.
				return base.IsModified || OwnerState.CheckIsModified(this);
			}
		}

		/// <summary>
		/// Возвращает обработчики пользовательских событий.
		/// </summary>
		public IEnumerable<ProcessEventHandlerCollection> ProcessEventHandlers
		{
			get
			{
				return OwnerState.OwnerProcedure.ExtendedDataAdapter.GetHandlers(this);
			}
		}

		/// <summary>
		/// Получает блок, которому принадлежит переход.
		/// </summary>
		public StateObject OwnerState
		{
			get
			{
				return (StateObject)MasterObject;
			}
		}

		/// <summary>
		/// Изменение состояния объекта.
		/// </summary>
		public event EventHandler Changed;

		/// <inheritdoc />
		protected override void OnBeginChanges(bool isAdded)
		{
			base.OnBeginChanges(isAdded);
            // Registers this object so that a copy under way can map it to its prototype.
            ProcedureReferenceObject.CreateCopyManager.RegisterPrototype(this);
		}

		/// <inheritdoc />
		protected override bool OnApplyingChanges(bool endChanges)
		{
			// Pending user event data is saved only if the adapter was loaded; otherwise there is
			// nothing of its own to save.
			if (OwnerState.OwnerProcedure.IsExtendedDataAdapterInitialized)
			{
				OwnerState.OwnerProcedure.ExtendedDataAdapter.ApplyChanges(this);
			}

			// A transition must have a target step. Without one, the edits are rolled back before
			// the exception, so the object is not left half-changed.
			if (TargetState.Value != Guid.Empty)
			{
				return base.OnApplyingChanges(endChanges);
			}

			CancelChanges();
			throw new InvalidOperationException(SelroLia.DOCs.Model.Processes.Resources.Strings.Texts.NoTargetStateExceptionText);
		}

		/// <summary>
		/// Добавляет задачу для вызова события Do данного перехода.
		/// </summary>
		/// <param name="activeAction">Активное действие для события.</param>
		/// <returns>Результат добавления задания в очередь заданий.</returns>
		public bool Do(ActiveActionReferenceObject activeAction)
		{
			// Returns false and queues nothing when there is no active action.
			if (activeAction == null)
			{
				return false;
			}

			RaiseEventTaskAction action = CreateTaskAction(activeAction);
			// The "Do" event is queued on the workflow dispatcher rather than raised here, so its
			// handlers run later and in sequence.
			return WorkflowDispatcher.RegisterSequence(Reference.Connection, action);
		}

		/// <summary>
		/// Создает действие для обработки вызова события перехода.
		/// </summary>
		/// <param name="activeAction">Активное действие, для которого создается действие в задании.</param>
		/// <returns>Действие для задания вызова события перехода.</returns>
		internal RaiseEventTaskAction CreateTaskAction(ActiveActionReferenceObject activeAction)
		{
			var contextData = new TransitionContextData(this, activeAction);
			return new RaiseEventTaskAction(DoEventName, contextData);
		}

		/// <summary>
		/// Дополнительные действия при изменении объекта.
		/// </summary>
		protected void OnChanged()
		{
			// Raised only from the explicit EndChanges, after a successful save.
			Changed?.Invoke(this, new EventArgs());
		}
		
		/// <inheritdoc />
		protected override void OnDelete()
		{
			base.OnDelete();

			// The base delete runs first; after it, this transition's user event data is removed
			// from the procedure.
			OwnerState.OwnerProcedure.ExtendedDataAdapter.RemoveExtendedData(this);
		}

		/// <inheritdoc />
		protected override void OnCancelChanges(bool isAdded, ReferenceObject prototype)
		{
			// Extended data is rolled back before the base rollback, while the object still holds
			// its pending state.
			OwnerState.OwnerProcedure.ExtendedDataAdapter.CancelChanges(this);
			base.OnCancelChanges(isAdded, prototype);
		}

		/// <summary>
		/// Сериализует данные пользовательских событий в строку.
		/// </summary>
		/// <returns>Сериализованная строка.</returns>
		public string GetVariableData()
		{
			// Returns null when the adapter is not a ProcedureExtendedDataAdapter.
			return (OwnerState.OwnerProcedure.ExtendedDataAdapter as ProcedureExtendedDataAdapter)?.GetExtendedData(this);
		}

		/// <summary>
		/// Присваивает данные пользовательских событий из строки.
		/// </summary>
		/// <param name="data">Сериализованная в строку коллекция обработчиков и их данными.</param>
		/// <param name="map">Словарь guid их старых объектов пользовательских событий и guid их копий, которые требуется заменить в <paramref name="data"/>.</param>
		public void SetVariableData(string data, Dictionary<Guid, Guid> map)
		{
			// Finds the old GUID that the map sends to this object's GUID. With no such entry the
			// key is Guid.Empty, which is the default of the pair.
			var context = new Dictionary<Guid, ReferenceObject> { { map.FirstOrDefault(p => p.Value == Guid).Key, this } };
			(OwnerState.OwnerProcedure.ExtendedDataAdapter as ProcedureExtendedDataAdapter)?.SetExtendedData(data, context);
		}

		/// <summary>
		/// Определяет, может ли выполниться переход при заданном активном действии.
		/// </summary>
		/// <param name="activeAction">Активное действие для проверки перехода.</param>
		/// <returns>Результат - можно ли выполнить переход.</returns>
		public bool CanDoTransition(ActiveActionReferenceObject activeAction)
		{
			if (activeAction == null)
			{
				return false;
			}

			// A condition with no expression falls back to the stored flag; the condition is
			// evaluated only when an expression exists.
			if (OwnerState.GetParameterValue(this, Fields.Condition) == null)
			{
				return Condition.Value;
			}

			using (var contextData = new TransitionContextData(this, activeAction))
			{
				var ctx = new EventContext(this, contextData);
				try
				{
					// Any error while evaluating the condition blocks the transition rather than
					// letting it through.
					return ctx.GetValue(this, Fields.Condition, false);
				}
				catch
				{
					return false;
				}
			}
		}

		/// <summary>
		/// Выполняет преобразование наименования перехода при заданном активном действии.
		/// </summary>
		/// <param name="activeAction">Активное действие для преобразования.</param>
		/// <returns>Результат - преобразованное наименование.</returns>
		public string GetName(ActiveActionReferenceObject activeAction)
		{
			// With no action or no expression, the stored name is returned unchanged.
			if (activeAction == null || OwnerState.GetParameterValue(this, Fields.Name) == null)
			{
				return Name.Value;
			}

			using (var contextData = new TransitionContextData(this, activeAction))
			{
				var ctx = new EventContext(this, contextData);
				try
				{
					// An expression that yields null gives an empty name, while an error falls
					// back to the stored name.
					return ctx.GetValue(this, Fields.Name, (string)null) ?? string.Empty;
				}
				catch
				{
					return Name.Value;
				}
			}
		}

		/// <summary>
		/// Выполняет преобразование описания перехода при заданном активном действии.
		/// </summary>
		/// <param name="activeAction">Активное действие для преобразования.</param>
		/// <returns>Результат - преобразованное описание.</returns>
		public string GetDescription(ActiveActionReferenceObject activeAction)
		{
			if (activeAction == null || OwnerState.GetParameterValue(this, Fields.Description) == null)
			{
				return Description.Value;
			}

			using (var contextData = new TransitionContextData(this, activeAction))
			{
				var ctx = new EventContext(this, contextData);
				try
				{
					// Same rule as the name: null gives an empty string, and an error gives the
					// stored description.
					return ctx.GetValue(this, Fields.Description, (string)null) ?? string.Empty;
				}
				catch
				{
					return Description.Value;
				}
			}
		}

		/// <summary>
		/// Получает конечное состояние перехода.
		/// </summary>
		public StateObject GetTargetState()
		{
			Guid targetStateGuid = TargetState.Value;
			// Guid.Empty means that no target is set, so null is returned.
			if (targetStateGuid == Guid.Empty)
			{
				return null;
			}

			return OwnerState.OwnerProcedure.FindState(targetStateGuid);
		}

		/// <summary>
		/// Устанавливает конечное состояние перехода.
		/// </summary>
		public void SetTargetState(StateObject targetState)
		{
			// Passing null clears the target; OnApplyingChanges will then refuse to save.
			TargetState.Value = targetState != null ? ((DesktopObject)targetState).Guid : Guid.Empty;
		}

		///<inheritdoc />
		public new BranchType Class
		{
			get
			{
				return base.Class as BranchType;
			}
		}

		/// <summary>
		/// Получает значение параметра "Идентификатор выходного порта блока, для которого производится поиск переходов".
		/// </summary>
		public StringParameter SourcePort
		{
			get
			{
				return ParameterValues[Fields.SourcePort] as StringParameter;
			}
		}

		/// <summary>
		/// Получает значение параметра "Идентификатор входного порта блока, в который направляется переход".
		/// </summary>
		public StringParameter TargetPort
		{
			get
			{
				return ParameterValues[Fields.TargetPort] as StringParameter;
			}
		}

		/// <summary>
		/// Получает значение параметра "Целевой блок перехода (следующий шаг после перехода по объекту)".
		/// </summary>
		public GuidParameter TargetState
		{
			get
			{
				return ParameterValues[Fields.TargetState] as GuidParameter;
			}
		}

		/// <summary>
		/// Получает значение параметра "Наименование".
		/// </summary>
		public StringParameter Name
		{
			get
			{
				return ParameterValues[Fields.Name] as StringParameter;
			}
		}

		/// <summary>
		/// Получает значение параметра "Описание".
		/// </summary>
		public StringParameter Description
		{
			get
			{
				return ParameterValues[Fields.Description] as StringParameter;
			}
		}

		/// <summary>
		/// Получает значение параметра "Номер слоя".
		/// </summary>
		public Int32Parameter LayerNumber
		{
			get
			{
				return ParameterValues[Fields.LayerNumber] as Int32Parameter;
			}
		}

		/// <summary>
		/// Получает значение параметра "Геометрия в диаграмме".
		/// </summary>
		public StringParameter Geometry
		{
			get
			{
				return ParameterValues[Fields.Geometry] as StringParameter;
			}
		}

		/// <summary>
		/// Получает информацию о визуализации перехода в редакторе бизнес-процессов.
		/// </summary>
		public SchemeElementStyleObject Style
		{
			get
			{
				return GetObject(Relations.Style) as SchemeElementStyleObject;
			}
			set
			{
				// The change runs inside Modify on the owner step, so the step and this transition
				// are edited together.
				OwnerState.Modify(s => this.Modify(b => SetLinkedObject(Relations.Style, value)));
			}
		}

		/// <summary>
		/// Получает значение параметра "Признак завершения предыдущего блока при последовательном выполнении блоков".
		/// </summary>
		public BooleanParameter EndPreviousState
		{
			get
			{
				return ParameterValues[Fields.EndPreviousState] as BooleanParameter;
			}
		}

		/// <summary>
		/// Получает значение параметра "Иконка действия" - иконка действия, которая будет отображаться при исполнении на стороне пользователя.
		/// </summary>
		public IconParameter SolutionIcon
		{
			get
			{
				return ParameterValues[Fields.SolutionIcon] as IconParameter;
			}
		}

		/// <summary>
		/// Получает значение параметра "Режим автоматического перехода".<br/>
		/// Признак последовательного перехода в данный блок, если переход имеет одно направление.
		/// </summary>
		public BooleanParameter Condition
		{
			get
			{
				return ParameterValues[Fields.Condition] as BooleanParameter;
			}
		}

		/// <summary>
		/// Находит события, которые нужно обработать в блоках, которые входят в переход, и запускает их обработку.
		/// </summary>
		/// <param name="activeAction">Активное действие блока, переход которого запущен.</param>
		/// <param name="executorGuid">GUIS объекта, от имени которого запущено выполнение исключения.<br/>
		/// По умолчанию выполняется от имени пользователя, начавшего бизнес-процесс, или менеджера процессов.</param>
		/// <param name="detailedFormat">Формат детализированного описания.<br/>
		/// Если <paramref name="detailedDescription"/> равен null, то детализированное описание не сформировано.<br/>
		/// Если параметр равен <see cref="DescriptionFormatType.Text"/>, то в <paramref name="detailedDescription"/> содержится открытый текст,<br/>
		/// который находится в объекте действия в текущей значении языка сеанса.<br/>
		/// Если параметр равен <see cref="DescriptionFormatType.Html"/>, то в <paramref name="detailedDescription"/> содержится html-текст.</param>
		/// <param name="detailedDescription">Детализированное описание, которое будет показано в сообщении в очереди веб-сервера процессов.</param>
		internal void ResolveExceptions(ActiveActionReferenceObject activeAction, Guid executorGuid = default, DescriptionFormatType detailedFormat = DescriptionFormatType.Text, string detailedDescription = null)
		{
			// Passes no filter context, so the resolver is not limited to particular exception
			// types.
			StepExceptionsManager.Resolve(this, activeAction, executorGuid, null, detailedFormat, detailedDescription);
		}

		/// <summary>
		/// Находит события, которые нужно обработать в блоках, которые входят в переход, и запускает их обработку.
		/// </summary>
		/// <param name="activeAction">Активное действие блока, переход которого запущен.</param>
		/// <param name="executorGuid">GUIS объекта, от имени которого запущено выполнение исключения.<br/>
		/// По умолчанию выполняется от имени пользователя, начавшего бизнес-процесс, или менеджера процессов.</param>
		/// <param name="exceptionTypes">Типы событий исключений, которые необходимо обработать.</param>
		internal void ResolveExceptions(ActiveActionReferenceObject activeAction, Guid executorGuid, params Type[] exceptionTypes)
		{
			// Include mode handles only the listed types.
			var resolverContext = new ResolveExceptionContext(ResolveExceptionContextMode.Include, exceptionTypes);
			StepExceptionsManager.Resolve(this, activeAction, executorGuid, resolverContext);
		}

		/// <summary>
		/// Находит события, которые нужно обработать в блоках, которые входят в переход, и запускает их обработку.
		/// </summary>
		/// <param name="activeAction">Активное действие блока, переход которого запущен.</param>
		/// <param name="executorGuid">GUIS объекта, от имени которого запущено выполнение исключения.<br/>
		/// По умолчанию выполняется от имени пользователя, начавшего бизнес-процесс, или менеджера процессов.</param>
		/// <param name="ignoreExceptionTypes">Типы событий исключений, которые необходимо игнорировать при обработке.</param>
		internal void ResolveOtherExceptions(ActiveActionReferenceObject activeAction, Guid executorGuid, params Type[] ignoreExceptionTypes)
		{
			// Ignore mode handles every type except the listed ones.
			var resolverContext = new ResolveExceptionContext(ResolveExceptionContextMode.Ignore, ignoreExceptionTypes);
			StepExceptionsManager.Resolve(this, activeAction, executorGuid, resolverContext);
		}

		bool IDefaultProcedureChartReferenceObject.EndChanges()
		{
			// Subscribers to Changed are notified only after a successful save through this
			// interface.
			bool result = EndChanges();
			if (result)
			{
				OnChanged();
			}

			return result;
		}

		ProcedureReferenceObject ISupportDialogs.Procedure => OwnerState.OwnerProcedure;

		DialogUsingCollection ISupportDialogs.Dialogs => 
			OwnerState.OwnerProcedure.ExtendedDataAdapter.GetDialogs(this);
		void IDefaultProcedureChartReferenceObject.BeginChanges(bool reload) => 
			base.BeginChanges(reload);

		ClassObject IDefaultProcedureChartReferenceObject.Class => base.Class;
	}
}
