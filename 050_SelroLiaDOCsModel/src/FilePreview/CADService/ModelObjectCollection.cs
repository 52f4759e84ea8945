/*
 * A collection of named objects that wraps a public List and accepts items only through Add, which
 * rejects nulls, empty names and repeated names. Lookups match names with ordinal string equality.
 * Through ICollection<T>, Clear and Remove throw NotSupportedException, and Add drops its result.
 */
namespace SelroLia.DOCs.Model.FilePreview.CADService
{
	using System.Collections;
	using System.Collections.Generic;

	/// <summary>
	/// Represents a collection of SelroLiaCAD objects with names.
	/// </summary>
	public abstract class ModelObjectCollection<T> : ICollection<T> where T : ModelObject
	{
		/// <summary>
		/// Public, so code that writes to this list directly bypasses the checks in Add.
		/// </summary>
		public List<T> Collection = new List<T>();

		public ModelObjectCollection()
		{
		}

		#region public method

		/// <summary>
		/// Virtual so subclasses can change the uniqueness rule; FragmentCollection keys on
		/// UniqueId instead.
		/// </summary>
		public virtual bool Add(T modelObject)
		{
			if (modelObject == null)
			{
				return false;
			}

			// В коллекции не должно быть объектов с одинаковыми именами
			if (string.IsNullOrEmpty(modelObject.Name) ||
				Collection.Find(o => o.Name == modelObject.Name) != null)
			{
				return false;
			}

			Collection.Add(modelObject);
			return true;
		}

		/// <summary>
		/// Returns the first match, or null if there is none.
		/// </summary>
		public T Find(string name)
		{
			return Collection.Find(o => o.Name == name);
		}

		#endregion

		#region методы интерфейсов

		public void ForEach(System.Action<T> action)
		{
			if (action != null)
			{
				Collection.ForEach(action);
			}
		}
		public IEnumerator<T> GetEnumerator() => Collection.GetEnumerator();
		IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

		#endregion

		#region ICollection<T>

		void ICollection<T>.Add(T item) => Add(item);

		void ICollection<T>.Clear()
		{
			throw new System.NotSupportedException();
		}

		public bool Contains(T item)
		{
			return Collection.Contains(item);
		}

		public void CopyTo(T[] array, int arrayIndex)
		{
			Collection.CopyTo(array, arrayIndex);
		}

		public int Count => Collection.Count;

		public bool IsReadOnly => false;

		bool ICollection<T>.Remove(T item)
		{
			throw new System.NotSupportedException();
		}

		#endregion
	}
}
