/*
 * An instruction with settable text and code.
 */
namespace SelroLia.Model.Technology.References.ParametersProvider
{
	public interface ITechnologicalInstructionParametersProvider : ITechnologicalObjectParametersProvider
	{
		string Text { get; set; }
		string Code { get; set; }
	}
}
