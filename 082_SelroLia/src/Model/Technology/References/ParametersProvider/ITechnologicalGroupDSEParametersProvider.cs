/*
 * Describes a DSE group that owns parameters. It exposes its process and, separately, a
 * parent-group process, operation and step, each typed to its own provider interface.
 */
namespace SelroLia.Model.Technology.References.ParametersProvider
{
	public interface ITechnologicalGroupDSEParametersProvider : ITechnologicalObjectParametersProvider, IParametersOwnerParametersProvider
	{
        ITechnologicalProcessParametersProvider TechnologicalProcess { get; }
        ITechnologicalProcessParametersProvider ParentGroupTP { get; }
        ITechnologicalOperationParametersProvider ParentGroupOperation { get; }
        ITechnologicalStepParametersProvider ParentGroupStep { get; }
    }
}
