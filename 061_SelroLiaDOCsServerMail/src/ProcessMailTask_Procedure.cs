/*
 * Filter key for the procedure object link in process mail tasks, with a shared instance.
 */
namespace SelroLia.DOCs.Server.Mail
{
	internal class ProcessMailTask_Procedure
		: ProcessMailTask_ObjectLink
	{
		protected internal override string FieldName =>
			"ProcessMailTask.Fields.Procedure";

		public static ProcessMailTask_Procedure Instance =
			new ProcessMailTask_Procedure();
	}
}
