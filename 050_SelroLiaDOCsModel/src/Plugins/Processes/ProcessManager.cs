/*
 * Holds one shared constant: the processes assembly file name.
 */
namespace SelroLia.DOCs.Model.Plugins.Processes
{
	public static class ProcessManager
	{
		public static readonly string ProcessAssemblyName = "SelroLia.DOCs.Model.Processes.dll";
	}
}
