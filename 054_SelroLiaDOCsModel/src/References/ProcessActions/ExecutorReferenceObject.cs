using System;

using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.Parameters;
using SelroLia.DOCs.Model.References.Links;
using SelroLia.DOCs.Model.References.Links.Extensions;
using SelroLia.DOCs.Model.References.Users;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.DOCs.Model.References.ProcessActions
{
	/// <summary>
	/// Исполнитель действия процесса (или роли процесса): сотрудник, его роль, время принятия решения и комментарии.
	/// </summary>
	public class ExecutorReferenceObject : SpecialReferenceObject<Reference>
	{
		/// <summary>
		/// Ключи полей исполнителя.
		/// </summary>
		public static class FieldKeys
		{
			/// <summary>
			/// Время принятия решения исполнителем; пусто, пока исполнитель не ответил.
			/// </summary>
			public static readonly Guid SolutionEndTime = new Guid( "2a237741-5929-5e37-8429-f8d489fc6dd1" );

			/// <summary>
			/// Название решения, принятого исполнителем.
			/// </summary>
			public static readonly Guid SolutionName = new Guid( "8ceea6df-fd52-5746-95d4-30a345dd8a6b" );

			/// <summary>
			/// Исполнитель отказался от задания.
			/// </summary>
			public static readonly Guid IsRejected = new Guid( "7dc12d3e-78bf-5e48-93e8-906748ff071a" );
		}

		/// <summary>
		/// Ключи связей исполнителя.
		/// </summary>
		public static class RelationKeys
		{
			/// <summary>
			/// Сотрудник-исполнитель.
			/// </summary>
			public static readonly Guid User = new Guid( "933d8b25-0d86-50e3-b956-19ca04d43b1f" );

			/// <summary>
			/// Роль, которую выполняет сотрудник.
			/// </summary>
			public static readonly Guid Role = new Guid( "fdd0bee5-3df4-518d-b7d6-3971b97fc910" );

			/// <summary>
			/// Комментарии исполнителя.
			/// </summary>
			public static readonly Guid Comments = new Guid( "9d4c5c46-f507-52b6-8893-c58865eb5fa7" );
		}

		internal ExecutorReferenceObject( Reference reference )
			: base( reference )
		{
		}

		public DateTimeParameter SolutionEndTime => (DateTimeParameter)ParameterValues[ FieldKeys.SolutionEndTime ];

		public StringParameter SolutionName => (StringParameter)ParameterValues[ FieldKeys.SolutionName ];

		public BooleanParameter IsRejected => (BooleanParameter)ParameterValues[ FieldKeys.IsRejected ];

		/// <summary>
		/// Сотрудник-исполнитель из хранимой связи.
		/// </summary>
		public User StorageUser
		{
			get { return this.GetStorageLinkedObject<User>( RelationKeys.User ); }
			set { this.SetStorageLinkedObject( RelationKeys.User, value, true ); }
		}

		/// <summary>
		/// Роль исполнителя из хранимой связи.
		/// </summary>
		public UserReferenceObject StorageRole
		{
			get { return this.GetStorageLinkedObject<UserReferenceObject>( RelationKeys.Role ); }
			set { this.SetStorageLinkedObject( RelationKeys.Role, value, true ); }
		}

		public OneToManyRelation CommentsLink => (OneToManyRelation)Links.ToMany[ RelationKeys.Comments ];
	}

	/// <summary>
	/// Класс исполнителя.
	/// </summary>
	public class ExecutorType : ClassObject
	{
		internal ExecutorType( ExecutorTypes owner )
			: base( owner )
		{
		}
	}

	/// <summary>
	/// Дерево классов исполнителей.
	/// </summary>
	public class ExecutorTypes : SpecialClassTree<ExecutorType>
	{
		public static class Keys
		{
			/// <summary>
			/// Класс "Исполнитель".
			/// </summary>
			public static readonly Guid ExecutorType = new Guid( "11d7c315-28b1-58d4-8e33-81b541220d8f" );
		}

		internal ExecutorTypes( ParameterGroup group )
			: base( group )
		{
		}

		protected override ExecutorType CreateClassObject( Guid classGuid )
		{
			return new ExecutorType( this );
		}
	}
}
