using System;
using System.Linq;

namespace SelroLia.DOCs.Model.References
{
	/// <summary>
	/// Набор объектов, созданных копированием объектов справочника: копии сохраняются вместе
	/// (<see cref="ReferenceObjectSaveSet.EndChanges()"/>) или вместе отменяются; копию исходного
	/// объекта даёт <see cref="GetNewObject"/>.
	/// </summary>
	public class ReferenceObjectCopySet : ReferenceObjectSaveSet
	{
		internal ReferenceObjectCopySet(CopyReferenceObjectsContext context, bool prototypesToObjects)
		{
			Context = context ?? throw new ArgumentNullException(nameof(context));
			PrototypesToObjects = prototypesToObjects;
		}

		/// <summary>
		/// Параметры копирования.
		/// </summary>
		public CopyReferenceObjectsContext Context { get; }

		/// <summary>
		/// Копируются ли прототипы в объекты.
		/// </summary>
		public bool PrototypesToObjects { get; }

		/// <summary>
		/// Копии связываются с частично загруженными объектами-источниками.
		/// </summary>
		internal override bool CreatePartialLinks => true;

		/// <summary>
		/// Копия указанного исходного объекта в наборе, или null, если объект не копировался.
		/// </summary>
		public ReferenceObject GetNewObject(ReferenceObject prototype)
		{
			if (prototype == null)
				throw new ArgumentNullException(nameof(prototype));

			return this.FirstOrDefault(o => ReferenceEquals(o.Prototype, prototype))
				?? this.FirstOrDefault(o => o.Prototype != null && o.Prototype.Reference.Id == prototype.Reference.Id && o.Prototype.Id == prototype.Id);
		}
	}
}
