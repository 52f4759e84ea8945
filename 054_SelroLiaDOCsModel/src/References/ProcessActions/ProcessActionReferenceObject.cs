using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using SelroLia.DOCs.Model.References.Links.Extensions;
using SelroLia.DOCs.Model.References.ActiveAction;
using SelroLia.DOCs.Model.Parameters;
using SelroLia.DOCs.Model.References.Processes;

namespace SelroLia.DOCs.Model.References.ProcessActions
{
	/// <summary>
	/// Объект справочника "Действия процессов".
	/// </summary>
	public class ProcessActionReferenceObject : SpecialReferenceObject<ProcessActionsReference>
	{
		#region Классы

		/// <summary>
		/// Ключи полей объекта справочника
		/// </summary>
		public class FieldKeys
		{
			#region Поля

			/// <summary>
			/// Ключ поля "Имя"
			/// </summary>
			public static readonly Guid Name = new Guid("9184d80e-7707-4c62-aed2-f2fdda779b57");

			/// <summary>
			/// Ключ поля "Начало выполнения".
			/// </summary>
			public static readonly Guid StartTime = new Guid("2b2321d5-c4bc-4a8a-8820-7c31d1b2564a");

			/// <summary>
			/// Ключ поля "Завершение"
			/// </summary>
			public static readonly Guid EndTime = new Guid("eef93b06-8ec7-472f-acfc-cc1b2ee7a12f");

			#endregion // Поля
		}

		/// <summary>
		/// Ключи связей объекта специального справочника "Действия процессов"
		/// </summary>
		public class RelationKeys
		{
			#region Поля

			/// <summary>
			/// Ключ связи "Процесс".
			/// </summary>
			public static readonly Guid Process = new Guid("56cf584b-7206-47d1-9aa8-81faf7484dc8");

			/// <summary>
			/// Ключ связи "Основной ресурс"
			/// </summary>
			public static readonly Guid MainResources = new Guid("87d5682a-8645-4d28-92c3-45f8c9ba7037");

			#endregion // Поля
		}

		/// <summary>
		/// Ключи часто встречающихся параметров сложных иерархических связей
		/// </summary>
		public static class ComplexHierarchyLinkParameters
		{
			#region Поля

			/// <summary>
			/// Ключ системного параметра "Название перехода"
			/// </summary>
			public static readonly Guid TransitionName = new Guid("7262c658-11ed-4c25-959a-6b536945efd9");

			/// <summary>
			/// Ключ системного параметра "Идентификатор перехода"
			/// </summary>
			public static readonly Guid TransitionGuid = new Guid("dc7e8cf0-8e5f-4869-b81b-f5f6c0716d6a");

			#endregion // Поля
		}

		#endregion // Классы

		#region Методы

		/// <summary>
		/// Завершить выполнение действия
		/// </summary>
		public void FinishAction()
		{
			// Uses local time, not UTC, for the end time.
			FinishAction(DateTime.Now);
		}

		/// <summary>
		/// Завершить выполнение действия
		/// </summary>
		public void FinishAction(DateTime dateTime)
		{
			// An action that already has an end time is left unchanged, so repeated calls never
			// overwrite the first finish time or run the finish logic twice.
			if (!EndTime.IsEmpty)
			{
				return;
			}

			this.Modify(pa =>
			{
				// The end time is assigned before the hook runs, so overrides of OnFinishAction
				// already see the action as finished.
				pa.EndTime.Value = dateTime;
				// Runs inside the same modification, so the hook's changes are saved together with
				// the end time.
				pa.OnFinishAction();
			}, true, false, false);
		}

		/// <summary>
		/// Осуществляет логику выполняемую при установке состояния
		/// </summary>
		protected virtual void OnFinishAction()
		{ }

		/// <summary>
		/// Добавить основной ресурс
		/// </summary>
		/// <param name="resource">атрибут "Основной ресурс"</param>
		/// <returns></returns>
		public ReferenceObject AddMainResource(ReferenceObject resource)
		{
			return AddLinkedObject(RelationKeys.MainResources, resource);
		}

		/// <summary>
		/// Добавить основные ресурсы
		/// </summary>
		/// <param name="objects">атрибут "Основной ресурс"</param>
		public void AddMainResources(IEnumerable<ReferenceObject> objects)
		{
			// Validates the argument before the loop, so a null sequence throws before any link is
			// added.
			if (objects == null)
				throw new ArgumentNullException(nameof(objects));

			foreach (var obj in objects)
			{
				// Each resource is linked on its own; if one fails, the resources added before it
				// remain linked.
				AddLinkedObject(RelationKeys.MainResources, obj);
			}
		}

		/// <summary>
		/// Получить основные ресурсы
		/// </summary>
		public List<ReferenceObject> MainResources => GetObjects(RelationKeys.MainResources);

		/// <summary>
		/// Очистить список основных ресурсов
		/// </summary>
		public void ClearMainResources()
		{
			ClearLinks(RelationKeys.MainResources);
		}

		/// <summary>
		/// Убрать основной ресурс
		/// </summary>
		/// <param name="resource">атрибут "Основной ресурс"</param>
		/// <returns></returns>
		public bool RemoveMainResource(ReferenceObject resource)
		{
			return RemoveLinkedObject(RelationKeys.MainResources, resource);
		}

		/// <summary>
		/// Добавить основной ресурс.
		/// Ресурс будет сохранен в том же хранилище (DOCS/FILES), куда сохраняется данный процес
		/// </summary>
		/// <param name="resource">атрибут "Основной ресурс"</param>
		/// <returns></returns>
		public ReferenceObject AddStorageMainResource(ReferenceObject resource)
		{
			// Unlike AddMainResource, links the resource through the storage of this action, so it
			// is kept in the same store as the process.
			return this.AddStorageLinkedObject(RelationKeys.MainResources, resource, true);
		}

		/// <summary>
		/// Добавить основные ресурсы.
		/// Ресурс будет сохранен в том же хранилище (DOCS/FILES), куда сохраняется данный процес
		/// </summary>
		/// <param name="objects">атрибут "Основной ресурс"</param>
		public void AddStorageMainResources(ICollection<ReferenceObject> objects)
		{
			// The storage counterpart of AddMainResources; the objects go to this action's store.
			this.AddStorageLinkedObjects(RelationKeys.MainResources, objects, true);
		}

		/// <summary>
		/// Получить основные ресурсы из того же хранилища (DOCS/FILES), куда сохраняется данный процес
		/// </summary>
		public ICollection<ReferenceObject> StorageMainResources
			=> this.GetStorageLinkedObjects(RelationKeys.MainResources);

		/// <summary>
		/// Возвращает значение булевого параметра "Администрирование" до операции редактирования
		/// </summary>
		[Browsable(false)]
		public bool GetIsAdministratorCachedValue()
		{
			// Without a stored process the flag is false.
			var process = this.StorageProcess;
			if(process == null)
			{
				return false;
			}

			// Only an unfinished action can have an active-action record; a finished one uses the
			// process flag.
			if(EndTime.IsEmpty)
			{
				var actionGuid = this.Guid;
				// Matches the active action by this action's guid; the first match is used.
				var activeAction = process.StorageActiveActions.FirstOrDefault(aa => aa.GetData().ActionGuid == actionGuid);

				if(activeAction != null)
				{
					// The active action's cached value takes priority over the process-level
					// value.
					return activeAction.GetIsAdministratorCachedValue();
				}
			}

			// Also reached for an unfinished action that has no matching active action.
			return process.GetIsAdministratorCachedValue();
		}

		/// <summary>
		/// Установить действие выполненным.
		/// </summary>
		[Obsolete("Use FinishAction()")]
		public void SetCompleted()
		{
			// Unlike FinishAction, this always overwrites the end time and never calls
			// OnFinishAction.
			BeginChanges(false);
			try
			{
				EndTime.Value = DateTime.Now;
				EndChanges();
			}
			catch
			{
				// The pending edit is rolled back on any failure, and the original exception is
				// rethrown.
				CancelChanges();
				throw;
			}
		}

		#endregion // Методы

		#region Инфраструктура

		/// <summary>
		/// Constructed only by the process actions reference.
		/// </summary>
		internal ProcessActionReferenceObject(ProcessActionsReference reference) : base(reference) { }

		#endregion // Инфраструктура

		#region Свойства

		/// <summary>
		/// Вид документа.
		/// </summary>
		public new ProcessActionType Class => (ProcessActionType)base.Class;

		/// <summary>
		/// Имя действия.
		/// </summary>
		protected StringParameter Name => (StringParameter)this[FieldKeys.Name];

		/// <summary>
		/// Начало действия.
		/// </summary>
		public DateTimeParameter StartTime => (DateTimeParameter)this[FieldKeys.StartTime];

		/// <summary>
		/// Завершение действия.
		/// </summary>
		public DateTimeParameter EndTime => (DateTimeParameter)this[FieldKeys.EndTime];

		/// <summary>
		/// Получить связь процесса.
		/// </summary>
		internal Links.OneToOneLink ProcessLink => Links.ToOne[RelationKeys.Process];

		/// <summary>
		/// Получить или установить процесс.
		/// </summary>
		public ProcessReferenceObject Process
		{
			// A direct cast, so a linked object of another type throws.
			get => (ProcessReferenceObject)GetObject(RelationKeys.Process);
			set => SetLinkedObject(RelationKeys.Process, value);
		}

		/// <summary>
		/// Получить или установить процесс из того же хранилища (DOCS/FILES), где сохранен данный объект справочника "Действия процессов".
		/// </summary>
		/// <returns>
		/// Объект справочника "Бизнес-процесс", хранящийся в данном действии.
		/// </returns>
		/// <remarks>
		/// В случае, когда данный объект справочника "Действия процессов" загружен из справочника "Бизнес-процессы" хранилища DOCS и
		/// значение поля "Бизнес-процесс" ("Business-Process") соответствует объекту справочника "Бизнес-процесс" из хранилища FILES,
		/// что может быть при полной проекции состояния процесса на справочник "Бизнес-процесс" хранилища DOCS, то данный метод вернет
		/// объект справочника "Бизнес-процесс" хранилища FILES.
		/// </remarks>
		public ProcessReferenceObject StorageProcess
		{
			// May return the copy of the process from the other store, not the object that Process
			// returns.
			get => this.GetStorageLinkedObject<ProcessReferenceObject>(RelationKeys.Process);
			set => this.SetStorageLinkedObject(RelationKeys.Process, value, true);
		}

		/// <summary>
		/// Получает процесс из того же хранилища (DOCS/FILES), где сохранен данный объект справочника "Действия процессов".
		/// </summary>
		/// <returns>
		/// Объект справочника "Бизнес-процесс".
		/// </returns>
		/// <remarks>
		/// В случае, когда данный объект справочника "Действия процессов" загружен из справочника "Бизнес-процессы" хранилища DOCS и
		/// значение поля "Бизнес-процесс" ("Business-Process") соответствует объекту справочника "Бизнес-процесс" из хранилища FILES,
		/// что может быть при полной проекции состояния процесса на справочник "Бизнес-процесс" хранилища DOCS, то данный метод вернет
		/// объект справочника "Бизнес-процесс" из хранилища FILES.
		/// </remarks>
		public ValueTask<ProcessReferenceObject> GetStorageProcessAsync(CancellationToken token = default)
			=> this.GetStorageLinkedObjectAsync<ProcessReferenceObject>(RelationKeys.Process, token);

		#endregion // Свойства
	}
}
