namespace SelroLia.Model.Technology.Common.Interfaces
{
	/// <summary>
	/// Assembly operation of a process: an operation that supports the assembly nodes of the
	/// product it assembles.
	/// </summary>
	public interface IAssemblyTechnologicalOperation : ITechnologicalOperation, ISupportAssemblyNode
	{
	}
}
