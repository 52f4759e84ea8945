using System;
using System.Collections;
using System.Collections.Generic;
using SelroLia.DOCs.Model.References;

namespace SelroLia.DOCs.Model.Macros
{
	/// <summary>
	/// Объекты (файлы), которые открываются в окне просмотра.
	/// </summary>
	/// <typeparam name="T">Тип объектов.</typeparam>
	public class PreviewFileObject<T> : IReadOnlyCollection<T>
		where T : ReferenceObject
	{
		private readonly List<T> _objects;

		/// <param name="objects">Объекты для просмотра.</param>
		public PreviewFileObject(IEnumerable<T> objects)
		{
			if (objects is null)
				throw new ArgumentNullException(nameof(objects));

			_objects = new List<T>(objects);
		}

		public int Count => _objects.Count;

		public IEnumerator<T> GetEnumerator() => _objects.GetEnumerator();

		IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
	}
}
