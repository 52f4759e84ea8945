namespace SelroLia.DOCs.Model.Macros.Flowchart.Classes
{
	/// <summary>
	/// Группа панели инструментов блок-схемы.
	/// </summary>
	public enum ToolboxGroup
	{
		/// <summary>
		/// Общие.
		/// </summary>
		Common,

		/// <summary>
		/// Действия.
		/// </summary>
		Action,

		/// <summary>
		/// Коллекции.
		/// </summary>
		Collection,
	}
}
