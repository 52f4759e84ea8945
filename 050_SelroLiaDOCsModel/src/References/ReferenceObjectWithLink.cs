using System;

namespace SelroLia.DOCs.Model.References
{
	/// <summary>
	/// Представляет объект связи со связью.
	/// </summary>
	public class ReferenceObjectWithLink
	{
		/// <summary>
		/// Создает объект связи с указанным объектом без связи.
		/// </summary>
		/// <param name="referenceObject">Объект связи.</param>
		public ReferenceObjectWithLink(ReferenceObject referenceObject)
		{
			// A null record is rejected here, so GetHashCode and ToString can use it without a
			// null check.
			ReferenceObject = referenceObject ?? throw new ArgumentNullException(nameof(referenceObject));
		}
		/// <summary>
		/// Создает объект связи с указанным объектом с указанной связью.
		/// </summary>
		/// <param name="referenceObject">Объект связи.</param>
		/// <param name="link">Связь.</param>
		public ReferenceObjectWithLink(ReferenceObject referenceObject, ComplexHierarchyLink link) : this(referenceObject)
		{
			Link = link;
		}
		
		/// <summary>
		/// Возвращает объект связи.
		/// </summary>
		public ReferenceObject ReferenceObject { get; private set; }
		/// <summary>
		/// Возвращает или задает связь.
		/// </summary>
		public ComplexHierarchyLink Link { get; set; }

		/// <summary>
		/// Проверяет равенство с другим объектом.
		/// </summary>
		/// <param name="obj">Объект для сравнения.</param>
		/// <returns>true, если объекты равны, иначе - false.</returns>
		public override bool Equals(object obj)
		{
			var target = obj as ReferenceObjectWithLink;
			// Here "is null" bypasses the overloaded ==, which would otherwise route back into
			// Equals.
			if (target is null)
				return false;
			return ReferenceObject == target.ReferenceObject && Link == target.Link;
		}
		/// <summary>
		/// Возвращает Hash-код указанного объекта.
		/// </summary>
		/// <returns>Hash-код указанного объекта.</returns>
		public override int GetHashCode()
		{
			int hashCode = ReferenceObject.GetHashCode();
			// Link has a public setter and feeds the hash, so changing it while the instance is a
			// dictionary key or set member leaves the entry under its old hash. Without a link the
			// hash is the record's own hash.
			return Link is null ? hashCode : (hashCode ^ Link.GetHashCode());
		}

		public static bool operator ==(ReferenceObjectWithLink obj1, ReferenceObjectWithLink obj2)
		{
			// object.Equals returns true for two nulls and false for one null, then calls the
			// overridden Equals; using == here would call this operator again.
			return object.Equals(obj1, obj2);
		}
		public static bool operator !=(ReferenceObjectWithLink obj1, ReferenceObjectWithLink obj2)
		{
			return !object.Equals(obj1, obj2);
		}

		/// <summary>
		/// Возвращает строку, представляющую текущий объект.
		/// </summary>
		/// <returns>Строку, представляющую текущий объект.</returns>
		public override string ToString()
		{
			if (Link is null)
				return ReferenceObject.ToString();
			return Link.ToString();
		}
	}
}
