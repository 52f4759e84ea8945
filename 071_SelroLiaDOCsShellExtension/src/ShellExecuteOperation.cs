namespace SelroLia.DOCs.ShellExtension
{
	/// <summary>
	/// Перечисление операций, которые можно сделать с файлом ShellExecute
	/// </summary>
	public enum ShellExecuteOperation
	{
		/// <summary>
		/// ToString of these names is sent as the ShellExecute verb, so renaming a member changes
		/// the operation.
		/// </summary>
		Edit, Explore, Find, Open, Print,
	}
}
