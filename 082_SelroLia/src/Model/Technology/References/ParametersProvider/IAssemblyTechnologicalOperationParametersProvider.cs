namespace SelroLia.Model.Technology.References.ParametersProvider
{
	/// <summary>
	/// Macro view of an assembly operation; its sketch gets the assembly node source.
	/// </summary>
	public interface IAssemblyTechnologicalOperationParametersProvider : ITechnologicalOperationParametersProvider
	{
	}
}
