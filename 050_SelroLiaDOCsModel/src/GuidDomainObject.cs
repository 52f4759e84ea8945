using System;

using SelroLia.DOCs.Data;

namespace SelroLia.DOCs.Model
{
	/// <summary>
	/// Предоставляет методы доступа к доменному объекту с уникальными идентификаторами <see cref="DomainObject"/> и <see cref="Guid"/>.
	/// </summary>
	public abstract class GuidDomainObject : DomainObject
	{
		/// <summary>
		/// Уникальный идентификатор доменного объекта.
		/// </summary>
		public abstract Guid Guid { get; }

		/// <summary>
		/// Serves as a hash function for a particular type.
		/// </summary>
		/// <returns>
		/// A hash code for the current <see cref="DomainObject"/>.
		/// </returns>
		public override int GetHashCode()
		{
			// Hashes only Id. This stays consistent with Equals, because objects that are equal
			// also share the same Id.
			return Id;
		}

		/// <summary>
		/// Determines whether the specified object is equal to the current object.
		/// </summary>
		/// <param name="obj">The object to compare with the current object.</param>
		/// <returns>
		/// true if the specified object is equal to the current object; otherwise, false.
		/// </returns>
		public override bool Equals(object obj)
		{
			var other = obj as GuidDomainObject;

			// A non-Guid object is handed to DomainObject's own equality.
			if (other == null)
				return base.Equals(obj);

			// Both the Guid and the Id must match, so the same Guid under a different Id counts as
			// unequal.
			return Guid == other.Guid && Id == other.Id;
		}

		/// <summary>
		/// Builds the key the server uses, made of the Id and Guid pair.
		/// </summary>
		internal GuidKey GetServerKey()
		{
			return new GuidKey
				{
					Id   = Id,
					Guid = Guid,
				};
		}
	}
}
