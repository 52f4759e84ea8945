using System;

namespace SelroLia.DOCs.Model.References.Procedures
{
	/// <summary>
	/// Бизнес-процедура: процедура, из которой запускается бизнес-процесс.
	/// </summary>
	public class BusinessProcedureReferenceObject : ProcedureReferenceObject
	{
		internal BusinessProcedureReferenceObject( ProceduresReference reference )
			: base( reference )
		{
		}
	}
}
