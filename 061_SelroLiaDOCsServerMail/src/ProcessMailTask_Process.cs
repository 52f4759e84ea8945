/*
 * Filter key for the process object link in process mail tasks, with a shared instance.
 */
namespace SelroLia.DOCs.Server.Mail
{
	internal class ProcessMailTask_Process
		: ProcessMailTask_ObjectLink
	{
		protected internal override string FieldName =>
			"ProcessMailTask.Fields.Process";
		public static ProcessMailTask_Process Instance =
			new ProcessMailTask_Process();
	}
}
