using System;
using System.Collections.Generic;
using System.Linq;

using SelroLia.DOCs.Model.Parameters;
using SelroLia.DOCs.Model.References.ActiveAction;
using SelroLia.DOCs.Model.References.Links;
using SelroLia.DOCs.Model.References.Links.Extensions;
using SelroLia.DOCs.Model.References.Users;

namespace SelroLia.DOCs.Model.References.Procedures
{
	/// <summary>
	/// Шаг "Работа": задание исполнителям с решениями, сроками и исключениями по сроку и исполнителю.
	/// </summary>
	public class WorkObject : StateObject, ISupportIndirectExecutor
	{
		public static class Fields
		{
			public static readonly Guid Text = new Guid( "9361fe14-6850-58e0-9a56-a0283533380b" );
			public static readonly Guid TextMethod = new Guid( "65b8616e-40f1-5ac3-bdd1-778a76cfb264" );
			public static readonly Guid ThemeMethod = new Guid( "34211c59-4af3-56b5-aa08-8ea414a50a5a" );
			public static readonly Guid CustomAccept = new Guid( "b6cecf61-20ca-534c-a8d7-433507739e79" );
			public static readonly Guid ReUseExecutor = new Guid( "5eacf7d6-ce5a-58dc-a59d-41b79bf4f249" );
			public static readonly Guid UsingRoles = new Guid( "e8441186-3bd3-5caa-9de9-b403bb148044" );
			public static readonly Guid CheckExecutorType = new Guid( "9bf0e7a8-f694-5f89-b223-980015752779" );
			public static readonly Guid CancelBranch = new Guid( "6d6d1399-9ca5-5e32-b03e-134251fa1b8a" );
			public static readonly Guid AllowManySolutions = new Guid( "b4884904-07ac-5cc4-895d-6ff5c08b48c1" );
			public static readonly Guid Duration = new Guid( "7ddf52ce-a030-5e97-80b8-a49caa716f5d" );
			public static readonly Guid DurationException = new Guid( "bdbf3bea-cf81-5f1b-bd68-06abea5062f6" );
			public static readonly Guid GlobalDuration = new Guid( "2a88f699-bc64-5c4b-8c50-ce5986713c2a" );
			public static readonly Guid GlobalDurationException = new Guid( "18ccd154-a590-565f-a81d-7c97cd8842d0" );
			public static readonly Guid NoExecutorException = new Guid( "d3fb69e0-b08d-5e48-b7da-58c3adda4310" );
			public static readonly Guid AdministratorsUsingRoles = new Guid( "46b2c734-5c91-59fd-93d0-82e0cd4c2cae" );
			public static readonly Guid ExecuterProvider = new Guid( "61598081-d42c-5888-bdaa-64268743d227" );
		}

		public static class Relations
		{
			public static readonly Guid Sender = new Guid( "2720f049-b5ce-5afd-9ea8-57e32586532b" );
			public static readonly Guid Executors = new Guid( "42b1d1ec-57fb-5743-b898-1d335203b59f" );
			public static readonly Guid Administrators = new Guid( "b56f5924-53b2-53ac-bc80-003e7a2c44e1" );
			public static readonly Guid Calendar = new Guid( "02515f87-f0b1-574d-bb9f-a8d3148d7087" );
			public static readonly Guid Documents = new Guid( "c3415e97-9b20-5461-af50-0ceca6b939db" );
			public static readonly Guid Macro = new Guid( "e9c14f49-b3ff-5b0b-8c36-dc2266e5fd20" );
		}

		public static class Groups
		{
			public static readonly Guid InitSolutions = new Guid( "9f8b5b48-5342-59b9-8f84-6a9bba6242a2" );
		}

		internal WorkObject( StateReference reference )
			: base( reference )
		{
		}

		public StringParameter Text => (StringParameter)ParameterValues[ Fields.Text ];

		/// <summary>
		/// Задание с одним исполнителем тоже требует явного принятия.
		/// </summary>
		public BooleanParameter CustomAccept => (BooleanParameter)ParameterValues[ Fields.CustomAccept ];

		/// <summary>
		/// Сначала берётся исполнитель, уже назначенный шагу в данных процесса.
		/// </summary>
		public BooleanParameter ReUseExecutor => (BooleanParameter)ParameterValues[ Fields.ReUseExecutor ];

		public BooleanParameter UsingRoles => (BooleanParameter)ParameterValues[ Fields.UsingRoles ];

		public BooleanParameter AdministratorsUsingRoles => (BooleanParameter)ParameterValues[ Fields.AdministratorsUsingRoles ];

		/// <summary>
		/// Способ проверки исполнителя (значения перечисления CheckExecutorType).
		/// </summary>
		public Int32Parameter CheckExecutorType => (Int32Parameter)ParameterValues[ Fields.CheckExecutorType ];

		/// <summary>
		/// Guid перехода, по которому идёт отказ от задания.
		/// </summary>
		public GuidParameter CancelBranch => (GuidParameter)ParameterValues[ Fields.CancelBranch ];

		/// <summary>
		/// Guid шага, исполнитель которого становится исполнителем этого шага.
		/// </summary>
		public GuidParameter ExecutorProvider => (GuidParameter)ParameterValues[ Fields.ExecuterProvider ];

		/// <summary>
		/// Guid шага-исключения на случай, когда исполнитель не найден.
		/// </summary>
		public GuidParameter NoExecutorException => (GuidParameter)ParameterValues[ Fields.NoExecutorException ];

		public GuidParameter DurationException => (GuidParameter)ParameterValues[ Fields.DurationException ];

		public GuidParameter GlobalDurationException => (GuidParameter)ParameterValues[ Fields.GlobalDurationException ];

		public IEnumerable<UserReferenceObject> StorageExecutors => this.GetStorageLinkedObjects<UserReferenceObject>( Relations.Executors );

		/// <summary>
		/// Решения, которые исполнитель может выбрать при завершении задания.
		/// </summary>
		public InitSolutionReferenceObject[] Solutions => GetObjects( Groups.InitSolutions ).OfType<InitSolutionReferenceObject>().ToArray();

		public override Boolean IsUserDecides => true;

		public override Boolean SupportDuration => true;

		public override Boolean SupportSolutions => true;

		/// <summary>
		/// Переход отказа, если он задан и доступен действию; действие загружается только когда переход задан.
		/// </summary>
		public BranchObject GetCancelBranch( Func<ActiveActionReferenceObject> activeAction )
		{
			Guid cancelBranch = CancelBranch.Value;

			if ( cancelBranch == Guid.Empty )
				return null;

			return GetAvailableBranches( activeAction() ).FirstOrDefault( b => b.Guid == cancelBranch );
		}

		private UserReferenceObject[] _executors;
		private bool _usingRoles;

		/// <summary>
		/// Sets the step back to role-based execution with no stored executors.
		/// </summary>
		public void CleanExecutorInformation()
		{
			ClearLinks( Relations.Executors );
			UsingRoles.Value = true;
		}

		public void SaveCurrentExecutorInformation()
		{
			_executors = StorageExecutors.ToArray();
			_usingRoles = UsingRoles;
		}

		public async System.Threading.Tasks.ValueTask SaveCurrentExecutorInformationAsync( System.Threading.CancellationToken token = default )
		{
			IEnumerable<UserReferenceObject> executors = await this.GetStorageLinkedObjectsAsync<UserReferenceObject>( Relations.Executors, token ).ConfigureAwait( false );

			_executors = executors.ToArray();
			_usingRoles = UsingRoles;
		}

		/// <summary>
		/// No saved executors leave the stored ones in place, while UsingRoles is always restored.
		/// </summary>
		public void RestoreCurrentExecutorInformation()
		{
			if ( _executors != null && _executors.Length > 0 )
			{
				ClearLinks( Relations.Executors );

				foreach ( UserReferenceObject executor in _executors )
					AddLinkedObject( Relations.Executors, executor );
			}

			UsingRoles.Value = _usingRoles;
		}
	}
}
