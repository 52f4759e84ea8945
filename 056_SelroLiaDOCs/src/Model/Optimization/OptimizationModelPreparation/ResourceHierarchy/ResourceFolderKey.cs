/*
 * Pairs a resource with its parent folder as a value key, so two instances holding equal resource
 * and folder compare equal and hash alike.
 */
using System;
using SelroLia.DOCs.Model.Optimization.Model.Total;

namespace SelroLia.DOCs.Model.Optimization.OptimizationModelPreparation.ResourceHierarchy
{
	/// <summary>
	/// Вспомогательный класс для хранения связи между родительской папкой и ресурсом.
	/// </summary>
	/// <param name="Resource">Ресурс.</param>
	/// <param name="Folder">Вышестоящая папка.</param>
	internal class ResourceFolderKey : IEquatable<ResourceFolderKey>
	{
		/// <summary>
		/// Ресурс.
		/// </summary>
		public readonly Resource Resource;

		/// <summary>
		/// Вышестоящая папка.
		/// </summary>
		public readonly Resource Folder;
		
		/// <summary>
		/// Both arguments must be non-null, because Equals and GetHashCode call methods on them.
		/// </summary>
		public ResourceFolderKey(Resource resource, Resource folder)
		{
			Resource = resource;
			Folder = folder;
		}

		public bool Equals(ResourceFolderKey other)
		{
			if (ReferenceEquals(other, null)) return false;
			if (ReferenceEquals(this, other)) return true;
			return Resource.Equals(other.Resource) && Folder.Equals(other.Folder);
		}

		public override bool Equals(object obj)
		{
			if (obj is null) return false;
			if (ReferenceEquals(this, obj)) return true;
			// Requiring the exact runtime type keeps a derived-class instance from equalling a
			// base-class one.
			if (obj.GetType() != this.GetType()) return false;
			return Equals((ResourceFolderKey)obj);
		}

		public override int GetHashCode()
		{
			unchecked
			{
				int hashCode = Resource.GetHashCode();
				// Multiplying by the odd number 397 before XOR makes the hash order-sensitive, so
				// swapping resource and folder usually changes it.
				hashCode = (hashCode * 397) ^ Folder.GetHashCode();
				return hashCode;
			}
		}

		public static bool operator ==(ResourceFolderKey left, ResourceFolderKey right)
		{
			// Static object.Equals returns true for two nulls and false for one, then reaches the
			// override above.
			return Equals(left, right);
		}

		public static bool operator !=(ResourceFolderKey left, ResourceFolderKey right)
		{
			return !Equals(left, right);
		}
	}
}
