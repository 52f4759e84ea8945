namespace SelroLia.DOCs.Model.References
{
	public partial class ReferenceObject
	{
		/// <summary>
		/// Коллекция родителей объекта, если она уже создана (в отличие от <see cref="Parents"/>, не
		/// создаёт её).
		/// </summary>
		internal ReferenceObjectCollection GetParentsInternal()
		{
			return _parents;
		}
	}
}
