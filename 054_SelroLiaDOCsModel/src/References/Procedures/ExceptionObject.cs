using System;
using System.Collections.Generic;
using System.Linq;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Model.Parameters;
using SelroLia.DOCs.Model.Processes.Events.Contexts.Data;
using SelroLia.DOCs.Model.Processes.Objects;
using SelroLia.DOCs.Model.Processes.Objects.Rules;
using SelroLia.DOCs.Model.Processes.Parameters;
using SelroLia.DOCs.Model.Processes.Variables;
using SelroLia.DOCs.Model.References.ActiveAction;
using SelroLia.DOCs.Model.References.ActiveActions;
using SelroLia.DOCs.Model.References.Links;
using SelroLia.DOCs.Model.References.Links.Extensions;
using SelroLia.DOCs.Model.References.Users;

namespace SelroLia.DOCs.Model.References.Procedures
{
	/// <summary>
	/// Exception step; the executor ends it with an exit code from ExitCodes, and the step always
	/// creates a task.
	/// </summary>
	public class ExceptionObject : StateObject, ISupportRoles
	{
		#region Перечисления

		public enum ExitCodes
		{
			/// <summary>
			/// Игнорировать
			/// </summary>
			Ignore = 0,

			/// <summary>
			/// Повторить
			/// </summary>
			Retry = 1,

			/// <summary>
			/// Прервать
			/// </summary>
			Abort = 2
		}

		#endregion

		public ExceptionObject( StateReference reference ) : base( reference ) { }

		#region Параметры

		public static class Fields
		{
			public static readonly Guid UseRoles = new Guid( "e5631324-8ef0-47f9-acca-981173c88bcc" ); // Использовать роли для получения исполнителя
		}

		#endregion
		#region Отношения

		public static class Relations
		{
			public static readonly Guid Executors = new Guid( "702580d5-27b4-4e45-8eec-8949e3db5a3d" ); // Исполнители
		}

		#endregion

		/// <summary>
		/// Получить значение, определяющее, переопределено ли значение параметра ручной настройкой
		/// </summary>
		public override Boolean IsUserDecides
		{
			get { return true; }
		}

		#region ХранимыеСсылкиНаПараметры

		public BooleanParameter UseRoles
		{
			get { return (BooleanParameter)ParameterValues[Fields.UseRoles]; }
		}

		#endregion
		#region СвязанныеСущности

		public UserReferenceObject[] Executors
		{
			get { return GetObjects( Relations.Executors ).OfType<UserReferenceObject>().ToArray(); }
		}

		public IEnumerable<UserReferenceObject> StorageExecutors
		{
			get { return this.GetStorageLinkedObjects<UserReferenceObject>( Relations.Executors ); }
		}

		#endregion

		#region ISupportRoles

		public IEnumerable<UserReferenceObject> GetSetRoles( HashSet<Guid> checkedItems, bool isOnlyGeneral )
		{
			List<UserReferenceObject> userReferences = new List<UserReferenceObject>();

			if ( checkedItems.Add( Guid ) )
			{
				// A single-valued executor parameter overrides roles; only an unset or
				// multi-valued one lets role holders through.
				ParameterValueCollection parameterValue = GetParameterValues( this ).FirstOrDefault( o => o.Parameter == Relations.Executors );

				// UseRoles converts implicitly to a boolean here; when it is off no roles are
				// returned.
				if ( UseRoles )
				{
					if ( parameterValue == null || parameterValue.SupportManyValues )
					{
						userReferences.AddRange( StorageExecutors.Where( u => !u.IsUser && u.Guid != WorkflowRole.Author ) );
					}
				}
			}

			return userReferences;
		}

		#endregion
		#region Проверка

		protected override Boolean IsAlwaysCreateTask
		{
			get { return true; }
		}

		internal override CheckRuleResult IsMainParametersSet( HashSet<Guid> checkedItems, Dictionary<Guid, bool> checkedData )
		{
			if ( !checkedItems.Add( this.Guid ) )
				return CheckRuleResult.Success;

			List<FailureRuleResultDetail> resultDetails = new List<FailureRuleResultDetail>();

			// Checks that executors are set, or roles are used, for this step.
			RuleMainParameterManager.CheckUsersInGroup( resultDetails, this, this.UseRoles, this.StorageExecutors, checkedData );

			return CheckRuleResult.Get( resultDetails );
		}

		#endregion

		#region Выход

		public Boolean Exit( ActiveActionReferenceObject activeAction, Int32 exitCode, IReadOnlyCollection<Guid> solutions, User user, IReadOnlyCollection<CommentInfo> comments, ProcessVariableCollection variableChanges, ProcessVariableCollection localVariableChanges )
		{
			return this.Exit( activeAction, exitCode, solutions, user, comments, null, variableChanges, localVariableChanges );
		}

		public Boolean Exit( ActiveActionReferenceObject activeAction, Int32 exitCode, IReadOnlyCollection<Guid> solutions, User user, IReadOnlyCollection<CommentInfo> comments, String extendedData, ProcessVariableCollection variableChanges, ProcessVariableCollection localVariableChanges )
		{
			return this.Exit(
				activeAction: activeAction,
				exitCode: exitCode,
				solutions: solutions,
				nextObjects: null,
				nextUsers: null,
				executor: user,
				comments: comments,
				extendedData: extendedData,
				variableChanges: variableChanges,
				localVariableChanges: localVariableChanges
			);
		}

		public Boolean Exit(
			ActiveActionReferenceObject activeAction,
			Int32 exitCode,
			IReadOnlyCollection<Guid> solutions,
			IReadOnlyCollection<ObjectInfo> nextObjects,
			IReadOnlyCollection<NextUserInfo> nextUsers,
			User executor,
			IReadOnlyCollection<CommentInfo> comments,
			String extendedData,
			ProcessVariableCollection variableChanges,
			ProcessVariableCollection localVariableChanges )
		{
			// An action that belongs to another step, or none, is refused with false and nothing
			// is created.
			if ( activeAction == null || activeAction.StepGuid != this.Guid )
				// Неразполагаемый объект
				return false;

			// Создать данные о завершении выполнения состояния
			StateContextData exitStateContextData = CreateExitStateContextData(
				state: this,
				activeAction: activeAction,
				exitCode: exitCode,
				solutions: solutions,
				nextObjects: nextObjects,
				nextUsers: nextUsers,
				executor: executor,
				comments: comments,
				extendedData: extendedData,
				variableChanges: variableChanges,
				localVariableChanges: localVariableChanges
			);

			// Перейти на следующую процедуру или завершить процесс
			return DoEventAction( exitStateContextData, ExitEventName );
		}

		#region Создание объекта данных для переходов

		/// <summary>
		/// Создать данные о завершении выполнения состояния
		/// </summary>
		/// <param name="state">Состояние, которое завершилось</param>
		/// <param name="activeAction">Текущее выполнение действия</param>
		/// <param name="exitCode">Код завершения</param>
		/// <param name="solutions">Принятые решения</param>
		/// <param name="nextObjects">Действия, которые необходимо выполнить дальше</param>
		/// <param name="nextUsers">Пользователи, получающие задания, но не выполняющие никаких действий</param>
		/// <param name="executor">Пользователь, выполняющий исключение</param>
		/// <param name="comments">Текст комментария</param>
		/// <param name="extendedData">Дополнительная информация об исключении</param>
		/// <param name="variableChanges">Глобальные переменные процесса, значения которых было изменено</param>
		/// <param name="localVariableChanges">Локальные переменные процесса, значения которых было изменено</param>
		/// <returns>Данные о завершении выполнения состояния</returns>
		protected virtual StateContextData CreateExitStateContextData(
			StateObject state,
			ActiveActionReferenceObject activeAction,
			Int32 exitCode,
			IReadOnlyCollection<Guid> solutions,
			IReadOnlyCollection<ObjectInfo> nextObjects,
			IReadOnlyCollection<NextUserInfo> nextUsers,
			User executor,
			IReadOnlyCollection<CommentInfo> comments,
			String extendedData,
			ProcessVariableCollection variableChanges,
			ProcessVariableCollection localVariableChanges )
		{
			// Создать данные о завершении выполнения состояния
			ExitExceptionContextData exitExceptionContextData = this.CreateExitStateContextData(
				state: this,
				activeAction: activeAction,
				transitions: null,
				nextObjects: nextObjects,
				nextUsers: nextUsers,
				variableChanges: variableChanges,
				localVariableChanges: localVariableChanges,
				executor: executor,
				comments: comments
			) as ExitExceptionContextData;

			// Заполнить поля по максимому
			exitExceptionContextData.ExitCode = exitCode;
			// Solutions are copied into an array so later changes to the caller's collection do
			// not reach the context.
			exitExceptionContextData.Solutions = solutions?.TakeArray();
			exitExceptionContextData.ExtendedData = extendedData;

			return exitExceptionContextData;
		}

		/// <summary>
		/// Создать данные о завершении выполнения состояния
		/// </summary>
		/// <param name="state">Состояние, которое завершилось</param>
		/// <param name="activeAction">Текущее выполнение действия</param>
		/// <param name="transitions">Переходы, применимые к текущему состоянию</param>
		/// <param name="nextObjects">Действия, которые необходимо выполнить дальше</param>
		/// <param name="nextUsers">Пользователи, получающие задания, но не выполняющие никаких действий</param>
		/// <param name="variableChanges">Глобальные переменные процесса, значения которых было изменено</param>
		/// <param name="localVariableChanges">Локальные переменные процесса, значения которых было изменено</param>
		/// <param name="executor">Пользователь, выполняющий исключение</param>
		/// <param name="comments">Текст комментария</param>
		/// <returns>Данные о завершении выполнения состояния</returns>
		protected override StateContextData CreateExitStateContextData(
			StateObject state,
			ActiveActionReferenceObject activeAction, 
			IReadOnlyCollection<Guid> transitions,
			IReadOnlyCollection<ObjectInfo> nextObjects,
			IReadOnlyCollection<NextUserInfo> nextUsers,
			ProcessVariableCollection variableChanges,
			ProcessVariableCollection localVariableChanges,
			User executor,
			IReadOnlyCollection<CommentInfo> comments )
		{
			// Builds the exception context; the state is cast to ExceptionObject, so any other
			// state passes null. StateClassGuid is cleared and the decision time is the local
			// clock at creation.
			var context = new ExitExceptionContextData( state as ExceptionObject, activeAction )
			{
				TransitionGuids = transitions?.TakeList(),
				NextObjects = nextObjects?.TakeList(),
				NextUsers = nextUsers?.TakeList(),
				VariableChanges = variableChanges,
				LocalVariableChanges = localVariableChanges,
				Executor = executor,
				Comments = CommentInfo.Check( comments ),
				MakeDecisionTime = DateTime.Now,

				StateClassGuid = Guid.Empty,
			};

			return context;
		}

		#endregion

		protected override Type GetActiveActionDataType()
		{
			return typeof( ActiveActionAgreementData );
		}

		protected override Boolean OnApplyingChanges( Boolean endChanges )
		{
			// When the procedure sets explicit executor values, role lookup is switched off before
			// changes apply so the set values win.
			ParameterValue[] execturoParameterValues = this.OwnerProcedure.GetParameterValue( this, Relations.Executors );

			if ( execturoParameterValues != null && execturoParameterValues.OfType<ParameterSetValue>().Any() )
			{
				UseRoles.Value = false;
			}

			return base.OnApplyingChanges( endChanges );
		}

		#endregion
	}
}
