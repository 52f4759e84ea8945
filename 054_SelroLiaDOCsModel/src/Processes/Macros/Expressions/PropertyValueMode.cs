namespace SelroLia.DOCs.Model.Processes.Macros.Expressions
{
	/// <summary>
	/// Which variables an expression of a variable handler reads: the process's own, or those of
	/// the parent process (a variable connected to the parent's variables).
	/// </summary>
	public enum PropertyValueMode
	{
		Default,
		ParentVariables,
	}
}
