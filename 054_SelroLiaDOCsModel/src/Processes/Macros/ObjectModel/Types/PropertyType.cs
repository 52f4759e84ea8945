namespace SelroLia.DOCs.Model.Processes.Macros.ObjectModel.Types
{
	/// <summary>
	/// Kind of a property the process macro providers offer: a variable of the process, of its
	/// parent or child process, a local variable, or a property connected to another object.
	/// </summary>
	public enum PropertyType
	{
		Variable,
		LocalVariable,
		ParentVariable,
		ChildVariable,
		Connected,
	}
}
