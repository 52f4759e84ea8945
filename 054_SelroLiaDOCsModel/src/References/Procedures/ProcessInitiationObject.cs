using System;
using System.Collections.Generic;
using System.Linq;

using SelroLia.DOCs.Model.Parameters;
using SelroLia.DOCs.Model.References.Links;
using SelroLia.DOCs.Model.References.Links.Extensions;
using SelroLia.DOCs.Model.References.ActiveAction;
using SelroLia.DOCs.Model.References.Users;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Model.Processes.Events.Contexts.Data;
using SelroLia.DOCs.Model.Processes.Objects;
using SelroLia.DOCs.Model.Processes.Variables;

namespace SelroLia.DOCs.Model.References.Procedures
{
	/// <summary>
	/// Шаг "Запуск процесса": запускает подпроцесс по процедуре и при необходимости ждёт его завершения.
	/// </summary>
	public class ProcessInitiationObject : StateObject
	{
		public static class Fields
		{
			public static readonly Guid Text = new Guid( "45d0dc07-e01d-54a6-a68d-dbc2ff586dcf" );
			public static readonly Guid IsWait = new Guid( "e6855a5e-fcc6-5076-9e6b-653913d2ccb7" );
			public static readonly Guid IndependentRun = new Guid( "df1e8b6a-ee3e-5c67-8807-cd4cf2ac970c" );
			public static readonly Guid UsingRoles = new Guid( "a38f95d1-7d05-5d89-802c-1bb2d0b1aec0" );
		}

		public static class Relations
		{
			public static readonly Guid Sender = new Guid( "0e1c5130-45ca-504d-bb98-92f34597e26a" );
			public static readonly Guid Executors = new Guid( "21a82259-ce8f-59a8-83b3-9ba738d116e4" );
			public static readonly Guid Procedure = new Guid( "202c97d3-6e00-5192-a3e5-1aa09db05593" );
		}

		public static class Groups
		{
			public static readonly Guid TransitionStateMap = new Guid( "6294c995-d362-5a31-977f-c9636b9809d5" );
		}

		internal ProcessInitiationObject( StateReference reference )
			: base( reference )
		{
		}

		public StringParameter Text => (StringParameter)ParameterValues[ Fields.Text ];

		/// <summary>
		/// Шаг ждёт завершения запущенного подпроцесса.
		/// </summary>
		public BooleanParameter IsWait => (BooleanParameter)ParameterValues[ Fields.IsWait ];

		/// <summary>
		/// Подпроцесс запускается независимым процессом, шаг его не ждёт.
		/// </summary>
		public BooleanParameter IndependentRun => (BooleanParameter)ParameterValues[ Fields.IndependentRun ];

		public BooleanParameter UsingRoles => (BooleanParameter)ParameterValues[ Fields.UsingRoles ];

		/// <summary>
		/// Процедура подпроцесса из хранимой связи.
		/// </summary>
		public ProcedureReferenceObject StorageProcedure => this.GetStorageLinkedObject<ProcedureReferenceObject>( Relations.Procedure );

		public OneToManyRelation TransitionStateMapLink => Links.ToMany[ Groups.TransitionStateMap ];

		/// <summary>
		/// Соответствие начальных и конечных шагов подпроцесса переходам этого шага.
		/// </summary>
		public IEnumerable<TransitionStateMappingObject> TransitionStateMap => TransitionStateMapLink.GetLinkedObjects<TransitionStateMappingObject>();

		public TransitionStateMappingObject GetTransitionStateMapObjectByState( Guid stateGuid )
		{
			return TransitionStateMap.FirstOrDefault( m => m.State.Value == stateGuid );
		}

		public TransitionStateMappingObject GetTransitionStateMapObjectByBranch( Guid transitionGuid )
		{
			return TransitionStateMap.FirstOrDefault( m => m.Transition.Value == transitionGuid );
		}

		/// <summary>
		/// Есть ли в соответствии шаг процедуры подпроцесса заданного класса (начало, конец).
		/// </summary>
		public bool ExistTransitionStateMapObject( Guid stateClass )
		{
			return ExistTransitionStateMapObject( stateClass, StorageProcedure, out _ );
		}

		/// <summary>
		/// Находит в соответствии первый шаг процедуры procedure заданного класса.
		/// </summary>
		public bool ExistTransitionStateMapObject( Guid stateClass, ProcedureReferenceObject procedure, out StateObject state )
		{
			state = null;

			if ( procedure == null )
				return false;

			foreach ( TransitionStateMappingObject mapping in TransitionStateMap )
			{
				StateObject mappedState = procedure.FindState( mapping.State.Value );

				if ( mappedState != null && mappedState.Class.IsInherit( stateClass ) )
				{
					state = mappedState;
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// Выход из шага по завершении подпроцесса: isFinish - действие шага завершает этап (а не ветвь действия),
		/// childVariables - переменные подпроцесса, возвращаемые в процесс.
		/// </summary>
		public Boolean Exit( ActiveActionReferenceObject activeAction, IReadOnlyCollection< Guid > transitions, Boolean isFinish,
			ProcessVariableCollection childVariables, ProcessVariableCollection localVariableChanges )
		{
			// Без действия или при несовпадении шага выход общего вида пишет журнал и отказывает.
			if ( activeAction == null || activeAction.StepGuid != Guid )
				return Exit( activeAction, DateTime.Now, transitions, null, null, null, null, null, localVariableChanges );

			var data = (ExitProcessInitiationContextData)CreateExitStateContextData( this, activeAction, transitions, null, null, null, localVariableChanges, null, null );
			data.IsFinish = isFinish;
			data.ChildVariables = childVariables;

			return DoEventAction( data, ExitEventName, DateTime.Now );
		}

		protected override StateContextData CreateExitStateContextData( StateObject state, ActiveActionReferenceObject activeAction,
			IReadOnlyCollection< Guid > transitions, IReadOnlyCollection< ObjectInfo > nextObjects, IReadOnlyCollection< NextUserInfo > nextUsers,
			ProcessVariableCollection variableChanges, ProcessVariableCollection localVariableChanges, User executor, IReadOnlyCollection< CommentInfo > comments )
		{
			return new ExitProcessInitiationContextData( this, activeAction )
			{
				TransitionGuids = transitions?.TakeList(),
				NextObjects = nextObjects?.TakeList(),
				NextUsers = nextUsers?.TakeList(),
				VariableChanges = variableChanges,
				LocalVariableChanges = localVariableChanges
			};
		}
	}
}
