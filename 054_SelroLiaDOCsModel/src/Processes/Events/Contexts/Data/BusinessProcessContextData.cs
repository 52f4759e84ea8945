/*
 * Gives event handlers the variables of a business process and writes their edits back.
 * BeginChangeVariables takes two clones of the stored variables under a lock: a baseline and a
 * working copy, UserVariables. EndChangeVariables diffs the working copy against the baseline,
 * saves the difference through UpdateProcess and clears the cache. UpdateProcess applies changes
 * to the process and then spreads them to running subprocesses and up to the parent. Data copied
 * from another instance keeps that instance as owner, so begin, end and change selection all act
 * on one shared session.
 */
using NLog;
using System;
using System.ComponentModel;
using System.Linq;
using System.Xml.Serialization;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Model.Macros;
using SelroLia.DOCs.Model.Processes.Objects;
using SelroLia.DOCs.Model.Processes.Variables;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.References.Processes;

namespace SelroLia.DOCs.Model.Processes.Events.Contexts.Data
{
	[Serializable]
	public class BusinessProcessContextData : EventContextData
	{
		#region Поля

		/// <summary>
		/// Set by Copy. When it is non-null, UserVariables, BeginChangeVariables,
		/// EndChangeVariables and SelectChanges defer to it.
		/// </summary>
		protected BusinessProcessContextData _ownerData;
		private ProcessVariableCollection _variables;
		private ProcessVariableCollection _variablesStorage;

		/// <summary>
		/// Only processes in these statuses pass on updates, and only subprocesses in these
		/// statuses are searched for.
		/// </summary>
		private static readonly ProcessReferenceObject.StatusTypes[] _normalStatuses = {
			ProcessReferenceObject.StatusTypes.Running,
			ProcessReferenceObject.StatusTypes.Run,
			ProcessReferenceObject.StatusTypes.Paused,
			ProcessReferenceObject.StatusTypes.Errored,
		};

		/// <summary>
		/// Baseline snapshot from BeginChangeVariables; null means no change session is open.
		/// </summary>
		private ProcessVariableCollection _originalVariables;
		#endregion

		#region Конструкторы

		public BusinessProcessContextData()
		{
		}

		public BusinessProcessContextData(ServerConnection connection)
			: base(connection)
		{
		}

		public BusinessProcessContextData(ProcessReferenceObject process)
			: base(process)
		{
		}

		public BusinessProcessContextData(BusinessProcessContextData data)
			: base(data)
		{
		}
		#endregion

		/// <summary>
		/// Возвращает или задаёт признак высокого приоритета.
		/// </summary>
		[XmlAttribute]
		[DefaultValue(false)]
		public bool IsHighPriority { get; set; }

		/// <summary>
		/// Возвращает переменные процесса.
		/// </summary>
		[XmlIgnore]
		public ProcessVariableCollection Variables
		{
			get
			{
				// Derived from UserVariables and cached. Reading it can therefore open a change
				// session, and a null main collection throws InvalidOperationException.
				return _variables ??
					(_variables = UserVariables.GetMainRelatedCollection() ??
					throw new InvalidOperationException(nameof(Variables)));
			}
		}

		/// <summary>
		/// Возвращает или задаёт переменные процесса в формате пользовательских изменений.
		/// </summary>
		[XmlIgnore]
		public ProcessVariableCollection UserVariables
		{
			get
			{
				// With nothing cached and no owner, reading opens a change session, which fills
				// _variablesStorage.
				if (_variablesStorage == null)
				{
					if (_ownerData != null)
						return _ownerData.UserVariables;
					BeginChangeVariables();
				}
				return _variablesStorage;
			}
			internal set
			{
				_variablesStorage = value;
			}
		}

		/// <summary>
		/// Объект, с которым можно связать данные контекст.
		/// </summary>
		[XmlIgnore]
		public override ReferenceObject ReferenceObject => Process?.StorageProcedure;

		/// <summary>
		/// Reading Variables here can start a change session and throws instead of yielding null.
		/// </summary>
		internal virtual T CreateProxyVariables<T>(Func<ProcessVariableCollection, EventContext, T> creator, EventContext context)
		{
			return Variables != null ? creator(Variables, context) : default;
		}

		/// <summary>
		/// Очищает кэшированные данные контекста.
		/// </summary>
		protected internal override void ClearDataCache(bool unregisterData)
		{
			base.ClearDataCache(unregisterData);
			// The variable caches and the open change session are dropped only when unregisterData
			// is true.
			if (unregisterData)
				ClearVariablesDataCache();
		}

		protected override void Copy(EventContextData data)
		{
			if (data is BusinessProcessContextData context)
			{
				// Shares the source's cached collections, so edits made through either object
				// touch the same instances.
				_ownerData = context;
				_variables = context._variables;
				_variablesStorage = context._variablesStorage;
				IsHighPriority = context.IsHighPriority;
			}
			base.Copy(data);
		}

		/// <summary>
		/// Начинает процесс изменения переменных текущего процесса.
		/// </summary>
		internal void BeginChangeVariables()
		{
			if (_ownerData != null)
			{
				// Изменения в переменных производим в контексте родительского процесса
				_ownerData.BeginChangeVariables();
				return;
			}
			// Throws when the process cannot be resolved, naming its guid.
			var sourceData = (Process ??
				throw new InvalidOperationException($"Process {ProcessGuid} is null")).Variables;
			// A process with no master guid becomes its own master before the lock key is built.
			if (sourceData.MasterProcess == Guid.Empty)
				sourceData.MasterProcess = ProcessGuid;
			// Both clones are taken under the same lock that EndChangeVariablesCore uses, so
			// baseline and working copy reflect one consistent state.
			lock (ProcessStateLocker.GetLockObject(sourceData.MasterProcess, ProcessReferenceObject.Fields.VariablesData))
			{
				_originalVariables = sourceData.Clone();
				UserVariables = sourceData.Clone();
			}
		}

		/// <summary>
		///  Заканчивает процесс изменения переменных текущего процесса.
		/// </summary>
		internal void EndChangeVariables()
		{
			if (_ownerData != null)
			{
				// Самостоятельно какие-либо действия не выполняем
				_ownerData.EndChangeVariables();
				return;
			}

			EndChangeVariablesCore();
		}

		/// <summary>
		///  Заканчивает процесс изменения переменных текущего процесса.
		/// </summary>
		protected virtual void EndChangeVariablesCore()
		{
			// Nothing was begun, so there is nothing to save.
			if (_originalVariables == null)
				// процесс изменения переменных не был начат
				return;

			var userChanges = UserVariables;
			// Игнорируем данные без изменений
			if (!userChanges.IsChangedValues)
			{
				// Однако очищаем кэш, чтобы посмотреть изменения из других контекстов
				ClearVariablesDataCache();
				return; 
			}
			if (userChanges.MasterProcess == Guid.Empty)
				userChanges.MasterProcess = ProcessGuid;
			// The same master-and-field lock as BeginChangeVariables serialises the diff and the
			// write.
			lock (ProcessStateLocker.GetLockObject(userChanges.MasterProcess, ProcessReferenceObject.Fields.VariablesData))
			{
				var changes = SelectChangesInternal();
				if (changes != null)
				{
					// updateParent is true, so the changes also travel up the process hierarchy.
					UpdateProcess(Process, changes, null, true);
				}
				// Closing the session means the next UserVariables read starts a new one from the
				// stored values.
				ClearVariablesDataCache();
			}
		}

		/// <summary>
		/// Формирует переменные, содержащиеся в данном контексте, содержащие изменения и подготавливает их к сохранению в рамках процесса.
		/// </summary>
		public ProcessVariableCollection SelectChanges()
		{
			if (_ownerData != null)
			{
				// Изменения в переменных формируем в контексте родительского процесса
				return _ownerData.SelectChanges();
			}

			return SelectChangesInternal();
		}

		private ProcessVariableCollection SelectChangesInternal()
		{
			var originalVariables = _originalVariables;
			if (originalVariables == null)
			{
				// процесс изменения переменных не был начат
				return null;
			}

			// Diffs the working copy against the baseline, then narrows the result for this
			// process's guid. It returns null when nothing is left.
			var changes = _variablesStorage.GetChanges(originalVariables);
			changes.SelectChanges(ProcessGuid);

			// Возвращаем изменения только если переменные были изменены
			return changes.HaveChanges ? changes : null;
		}

		/// <summary>
		/// Resets all three fields, closing the change session.
		/// </summary>
		protected void ClearVariablesDataCache()
		{
			_variables = null;
			_variablesStorage = null;
			_originalVariables = null;
		}

		/// <summary>
		/// Both arguments are required. The write runs inside ModifyActual while holding the
		/// process lock, and propagation to related processes happens after the lock is released.
		/// </summary>
		protected internal static void UpdateProcess(ProcessReferenceObject process, ProcessVariableCollection changes, Guid[] updatedChildes, bool updateParent)
		{
			if (process == null)
				throw new ArgumentNullException(nameof(process));
			if (changes == null)
				throw new ArgumentNullException(nameof(changes));

			lock (ProcessStateLocker.GetLockObject(process))
			{
				ReferenceObjectExtensions.ModifyActual(ref process, p =>
				{
					var variables = process.Variables;
					// Only upward or originating updates replace changes.Context with a clone of
					// the target's context. Downward updates keep the context they arrived with.
					if (updateParent)
					{
						changes.Context = variables.Context?.Clone();
					}
					variables.Update(changes);
				}, true);
			}
			UpdateProcessHierarchy(process, changes, updatedChildes, updateParent);
		}

		/// <summary>
		/// Обновляет бизнес-процессы, связанные с данным бизнес-процессом.
		/// </summary>
		/// <param name="process">Бизнес-процесс, переменные которого в рамках распределённого процесса обновили.</param>
		/// <param name="changes">Обновления переменных вышеуказанного процесса.</param>
		/// <param name="updateParent">Если указано, что обновления нужно распространить на родительские процессы.</param>
		private static void UpdateProcessHierarchy(ProcessReferenceObject process, ProcessVariableCollection changes, Guid[] updatedChildes, bool updateParent)
		{
			// Stops for a missing process, a status outside the normal set, or a change context
			// marked recursive.
			if (process == null ||
				!_normalStatuses.Contains(process.StatusType) ||
				changes.Context.IsRecursive)
			{
				return;
			}

			var processGuid = process.Guid;
			var reference = process.Reference;
			var group = reference.ParameterGroup;

			ProcessReferenceObject[] subprocesses;
			// The parent is read from the process's own variable context; with no context, the
			// parent guid is empty and no upward step happens.
			var parentProcessGuid = process.Variables.Context?.ParentProcessID ?? Guid.Empty;
			// Finds subprocesses whose ParentActiveAction then ActiveActions path exists and ends
			// at an object with this process's guid. It leaves out guids in updatedChildes and
			// keeps only normal statuses.
			using (var filter = new DOCs.Model.Search.Filter(group))
			{
				var path = new DOCs.Model.Search.Path.ReferencePath(group.ReferenceInfo);

				var relation = group.FindRelation(ProcessReferenceObject.Relations.ParentActiveAction);
				path.AddGroup(relation);
				relation = relation.SlaveGroup.FindRelation(ProcessReferenceObject.Relations.ActiveActions);
				path.AddGroup(relation);

				filter.Terms.Add(new DOCs.Model.Search.ReferenceObjectTerm(group)
				{
					Path = path.Clone(),
					Operator = DOCs.Model.Search.ComparisonOperator.IsNotNull
				});
				path.AddParameter(group.Parameters.Find(DOCs.Model.Structure.SystemParameterType.Guid));
				filter.Terms.Add(new DOCs.Model.Search.ReferenceObjectTerm(group)
				{
					Path = path.Clone(),
					Operator = DOCs.Model.Search.ComparisonOperator.Equal,
					Value = processGuid,
				});
				// On an upward step this holds the child that triggered it, so that child is not
				// updated a second time.
				if (!updatedChildes.IsNullOrEmpty())
				{
					path.Clear();
					path.AddParameter(group.Parameters.Find(DOCs.Model.Structure.SystemParameterType.Guid));
					filter.Terms.Add(new DOCs.Model.Search.ReferenceObjectTerm(group)
					{
						Path = path.Clone(),
						Operator = DOCs.Model.Search.ComparisonOperator.IsNotOneOf,
						Value = updatedChildes,
					});
				}

				path.Clear();
				path.AddParameter(group.OneToOneParameters.Find(ProcessReferenceObject.Fields.Status));
				filter.Terms.Add(new DOCs.Model.Search.ReferenceObjectTerm(group)
				{
					Path = path.Clone(),
					Operator = DOCs.Model.Search.ComparisonOperator.IsOneOf,
					Value = _normalStatuses.Select(s => (int)s).ToArray(),
				});

				subprocesses = reference.Find(filter, null).OfType<ProcessReferenceObject>().ToArray();
			}
			foreach (var subprocess in subprocesses)
			{
				// Children are updated with updateParent false, so from them the changes only go
				// further down.
				UpdateProcess(subprocess, changes, null, false);
			}

			if (updateParent && parentProcessGuid != Guid.Empty)
			{
				// Narrows the same collection for the parent. This runs after the subprocess
				// updates, so those received the collection before narrowing.
				changes.SelectChanges(parentProcessGuid);
				if (changes.HaveChanges)
				{
					// For example, when child C changes, parent P is updated with C excluded from
					// P's subprocess search. P's other running children get the changes, and then
					// P passes them on to its own parent.
					UpdateProcess(reference.Find(parentProcessGuid), changes, new Guid[] { processGuid }, true);
				}
			}
		}
	}
}
