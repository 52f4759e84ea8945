/*
 * Holds the executors of a process action as a nested reference whose Factory builds it together
 * with an ExecutorTypes class tree from the same master parameter group. Items are the shared
 * ExecutorReferenceObject, made only for ExecutorType classes, and any other class yields null.
 */
using System;

using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.DOCs.Model.References.ProcessActions.Executors
{
	/// <summary>
	/// Исполнители действия процесса (связь StateProcessActionReferenceObject.RelationKeys.Executors).
	/// </summary>
	public class ExecutorsReference : SpecialReference<ExecutorReferenceObject>
	{
		private ExecutorsReference( ParameterGroup masterGroup )
			: base( masterGroup )
		{
		}

		/// <summary>
		/// Throws InvalidCastException if the base class tree is of another type.
		/// </summary>
		public new ExecutorTypes Classes => (ExecutorTypes)base.Classes;

		protected override ExecutorReferenceObject CreateReferenceObjectForClass( ClassObject classObject )
		{
			return classObject is ExecutorType ? new ExecutorReferenceObject( this ) : null;
		}

		public class Factory : SpecialReferenceFactory<ExecutorsReference, ExecutorTypes>
		{
			internal Factory()
			{
			}

			public override ExecutorsReference CreateReference( ParameterGroup masterGroup )
			{
				return new ExecutorsReference( masterGroup );
			}

			public override ExecutorTypes CreateClassTree( ParameterGroup masterGroup )
			{
				return new ExecutorTypes( masterGroup );
			}
		}
	}
}
