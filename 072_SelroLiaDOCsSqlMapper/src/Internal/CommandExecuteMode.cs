namespace SelroLia.DOCs.SqlMapper.Internal
{
	/// <summary>
	/// Three ways to execute a command: no result, a reader, or a single scalar.
	/// </summary>
	internal enum CommandExecuteMode
	{
		NonQuery,
		Reader,
		Scalar
	}
}
