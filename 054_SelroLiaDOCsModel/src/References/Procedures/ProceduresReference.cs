using System;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.DOCs.Model.References.Procedures
{
	/// <summary>
	/// Справочник "Процедуры": каждый объект создаётся как процедура того вида, который выбирает его класс.
	/// </summary>
	public class ProceduresReference : SpecialReference<ProcedureReferenceObject>
	{
		/// <summary>
		/// Идентификатор справочника "Процедуры" (группа системных параметров процедур).
		/// </summary>
		public static readonly Guid ReferenceGuid = SystemParameterGroups.Procedures;

		public class Factory : SpecialReferenceFactory<ProceduresReference, ProceduresTypes>
		{
			internal Factory()
			{
			}

			public override ProceduresReference CreateReference( ParameterGroup masterGroup )
			{
				return new ProceduresReference( masterGroup );
			}

			public override ProceduresTypes CreateClassTree( ParameterGroup masterGroup )
			{
				return new ProceduresTypes( masterGroup );
			}
		}

		public ProceduresReference( ServerConnection connection )
			: base( connection, ReferenceGuid )
		{
		}

		private ProceduresReference( ParameterGroup masterGroup )
			: base( masterGroup )
		{
		}

		public new ProceduresTypes Classes => (ProceduresTypes)base.Classes;

		/// <summary>
		/// Линейная процедура, затем бизнес-процедура, затем простая процедура; класс другого дерева даёт null.
		/// </summary>
		protected override ProcedureReferenceObject CreateReferenceObjectForClass( ClassObject classObject )
		{
			if ( !( classObject is ProceduresType procedureClass ) )
				return null;

			if ( procedureClass.IsLinearBusinessProcedure )
				return new LinearBusinessProcedureReferenceObject( this );

			if ( procedureClass.IsBusinessProcedure )
				return new BusinessProcedureReferenceObject( this );

			return new ProcedureReferenceObject( this );
		}
	}

	/// <summary>
	/// Идентификаторы классов справочника "Процедуры".
	/// </summary>
	public static class ProceduresClasses
	{
		/// <summary>
		/// Класс "Процедура".
		/// </summary>
		public static readonly Guid Procedure = new Guid( "b12837c2-a07b-5389-be78-4df8abb15e52" );

		/// <summary>
		/// Класс "Бизнес-процедура".
		/// </summary>
		public static readonly Guid BusinessProcedure = new Guid( "b2646fbd-1660-51bd-b458-439cf60564f6" );

		/// <summary>
		/// Класс "Линейная бизнес-процедура".
		/// </summary>
		public static readonly Guid LinearBusinessProcedure = new Guid( "c17e5a72-434d-50bb-a30b-7ef11ff485ed" );
	}

	/// <summary>
	/// Класс объекта справочника "Процедуры".
	/// </summary>
	public class ProceduresType : ClassObject
	{
		internal ProceduresType( ProceduresTypes owner )
			: base( owner )
		{
		}

		public new ProceduresTypes Classes => (ProceduresTypes)base.Classes;

		public bool IsProcedure => IsInherit( ProceduresClasses.Procedure );

		public bool IsBusinessProcedure => IsInherit( ProceduresClasses.BusinessProcedure );

		public bool IsLinearBusinessProcedure => IsInherit( ProceduresClasses.LinearBusinessProcedure );
	}

	/// <summary>
	/// Дерево классов справочника "Процедуры".
	/// </summary>
	public class ProceduresTypes : SpecialClassTree<ProceduresType>
	{
		internal ProceduresTypes( ParameterGroup group )
			: base( group )
		{
		}

		public ProceduresType Procedure => Find( ProceduresClasses.Procedure );

		public ProceduresType BusinessProcedure => Find( ProceduresClasses.BusinessProcedure );

		public ProceduresType LinearBusinessProcedure => Find( ProceduresClasses.LinearBusinessProcedure );

		protected override ProceduresType CreateClassObject( Guid classGuid )
		{
			return new ProceduresType( this );
		}
	}
}
