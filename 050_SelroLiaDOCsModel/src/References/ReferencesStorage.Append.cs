using System;
using System.Collections.Generic;
using System.Linq;

namespace SelroLia.DOCs.Model.References
{
	public sealed partial class ReferencesStorage
	{
		private readonly Dictionary<string, object> _items = new Dictionary<string, object>();

		/// <summary>
		/// Данные, которые вызывающий код хранит в хранилище под именем (например, подготовленная
		/// входимость объектов); null, если под этим именем ничего нет.
		/// </summary>
		public object this[string key]
		{
			get
			{
				lock (_sync)
					return _items.TryGetValue(key, out object value) ? value : null;
			}
			set
			{
				lock (_sync)
					_items[key] = value;
			}
		}

		/// <summary>
		/// Помещает объект в справочник хранилища и возвращает экземпляр, который хранилище держит:
		/// сам объект, если он уже из справочника хранилища, иначе его копию (объект с тем же
		/// номером, уже загруженный в справочник хранилища, обновляется данными объекта, если
		/// updateIfLoaded; связи копируются при copyLinks, иначе только лёгкие связи).
		/// </summary>
		public TReferenceObject Append<TReferenceObject>(TReferenceObject referenceObject, bool updateIfLoaded = true, bool copyLinks = false)
			where TReferenceObject : ReferenceObject
		{
			if (referenceObject == null)
				throw new ArgumentNullException(nameof(referenceObject));

			ValidateNotDisposed();

			Reference reference = Get(referenceObject.Reference.Id);
			if (reference == null || ReferenceEquals(reference, referenceObject.Reference))
				return referenceObject;

			var options = copyLinks ? ReferenceObject.CopyToOptions.CopyLinks : ReferenceObject.CopyToOptions.CopyLightLinks;
			if (updateIfLoaded)
				options |= ReferenceObject.CopyToOptions.UpdateIfFromCache;

			return (TReferenceObject)referenceObject.CopyTo(reference, options);
		}

		/// <summary>
		/// Помещает объекты в справочники хранилища (см. <see cref="Append{TReferenceObject}(TReferenceObject, bool, bool)"/>)
		/// и возвращает экземпляры хранилища в том же порядке.
		/// </summary>
		public ICollection<TReferenceObject> Append<TReferenceObject>(ICollection<TReferenceObject> referenceObjects, bool updateIfLoaded = true)
			where TReferenceObject : ReferenceObject
		{
			if (referenceObjects == null)
				throw new ArgumentNullException(nameof(referenceObjects));

			return referenceObjects.Select(referenceObject => referenceObject == null ? null : Append(referenceObject, updateIfLoaded)).ToList();
		}

		/// <summary>
		/// То же, что <see cref="Append{TReferenceObject}(ICollection{TReferenceObject}, bool)"/>, для
		/// коллекции только для чтения.
		/// </summary>
		public IReadOnlyCollection<TReferenceObject> AppendReadOnly<TReferenceObject>(IReadOnlyCollection<TReferenceObject> referenceObjects, bool updateIfLoaded = true)
			where TReferenceObject : ReferenceObject
		{
			if (referenceObjects == null)
				throw new ArgumentNullException(nameof(referenceObjects));

			return referenceObjects.Select(referenceObject => referenceObject == null ? null : Append(referenceObject, updateIfLoaded)).ToList();
		}
	}
}
