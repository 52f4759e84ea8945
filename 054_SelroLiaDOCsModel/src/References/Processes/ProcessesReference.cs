using System;
using System.Collections.Generic;
using System.Linq;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.DOCs.Model.References.Processes
{
	/// <summary>
	/// Справочник "Бизнес-процессы": объект класса "Рабочий поток" создаётся как WorkflowReferenceObject, прочие как ProcessReferenceObject.
	/// </summary>
	public class ProcessesReference : SpecialReference<ProcessReferenceObject>
	{
		/// <summary>
		/// Идентификатор справочника "Бизнес-процессы" (группа системных параметров процессов).
		/// </summary>
		public static readonly Guid ReferenceGuid = SystemParameterGroups.Processes;

		public class Factory : SpecialReferenceFactory<ProcessesReference, ProcessesTypes>
		{
			internal Factory()
			{
			}

			public override ProcessesReference CreateReference( ParameterGroup masterGroup )
			{
				return new ProcessesReference( masterGroup );
			}

			public override ProcessesTypes CreateClassTree( ParameterGroup masterGroup )
			{
				return new ProcessesTypes( masterGroup );
			}
		}

		public ProcessesReference( ServerConnection connection )
			: base( connection, ReferenceGuid )
		{
		}

		private ProcessesReference( ParameterGroup masterGroup )
			: base( masterGroup )
		{
		}

		public new ProcessesTypes Classes => (ProcessesTypes)base.Classes;

		/// <summary>
		/// Процессы, уже загруженные в этот справочник (без запроса к серверу).
		/// </summary>
		public IEnumerable<ProcessReferenceObject> GetLoadedProcesses()
		{
			return GetLoadedObjects().OfType<ProcessReferenceObject>();
		}

		protected override ProcessReferenceObject CreateReferenceObjectForClass( ClassObject classObject )
		{
			if ( !( classObject is ProcessesType processClass ) )
				return null;

			if ( processClass.IsWorkflow )
				return new WorkflowReferenceObject( this );

			return new ProcessReferenceObject( this );
		}
	}
}
