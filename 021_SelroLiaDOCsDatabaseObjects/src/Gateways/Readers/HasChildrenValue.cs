namespace SelroLia.DOCs.DatabaseObjects.Gateways.Readers
{
	/// <summary>
	/// Value of the byte "HasChildren" column that readers add to an object row; 0 (no row in
	/// the children query) means the object has no children. The client only tests it for being
	/// above zero.
	/// </summary>
	public enum HasChildrenValue : byte
	{
		/// <summary>
		/// Дочерние объекты (элементы).
		/// </summary>
		Objects = 1,

		/// <summary>
		/// Дочерние объекты, у классов которых есть дочерние классы (папки).
		/// </summary>
		Classes = 2
	}
}
