namespace SelroLia.DOCs.Model.Entities
{
	/// <summary>
	/// Аргументы получения асинхронных сущностей
	/// </summary>
	public sealed class ChunkEntitiesArgs
	{
		internal ChunkEntitiesArgs(int part, EntitySet entitySet)
		{
			this.Part = part;
			this.EntitySet = entitySet;
		}

		/// <summary>
		/// Часть, которой были получены объекты
		/// </summary>
		public int Part { get; }
		/// <summary>
		/// Объекты части
		/// </summary>
		public EntitySet EntitySet { get; }

		/// <summary>
		/// Reads the set's loaded count, so a null set would throw here; the constructor itself
		/// does not check it.
		/// </summary>
		public override string ToString()
			=> $"Part:{Part} Count:{EntitySet.EntitiesCountLoaded}";
	}
}
