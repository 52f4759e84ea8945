namespace SelroLia.Model.Technology.References.ParametersProvider
{
	/// <summary>
	/// Technological object whose parameters a macro reads through its accessor (process, operation,
	/// step, element, equipment, material...); the kinds derive their own providers from it.
	/// </summary>
	public interface ITechnologicalObjectParametersProvider
	{
	}
}
