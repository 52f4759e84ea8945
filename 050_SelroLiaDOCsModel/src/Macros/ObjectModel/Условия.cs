using System.Collections.Generic;
using System.Linq;
using SelroLia.DOCs.Model.Macros.ObjectModel.Types;

namespace SelroLia.DOCs.Model.Macros.ObjectModel
{
	/// <summary>
	/// Список условий поиска
	/// </summary>
	[TypeInfo(Language.RU, Key = "SearchTerms")]
	public class Условия : SearchTermList<Условие>
	{
		/// <summary>
		/// Creates a new instance of a <see cref="Условия"/> class.
		/// </summary>
		public Условия() { }

		/// <summary>
		/// Creates a new instance of a <see cref="Условия"/> class.
		/// </summary>
		public Условия(IEnumerable<Условие> условия)
		{
			// Null input gives an empty list.
			Initialize(условия);
		}

		/// <summary>
		/// Creates a new instance of a <see cref="Условия"/> class.
		/// </summary>
		public static Условия СоздатьЭкземпляр(IEnumerable<Условие> условия)
		{
			return new Условия(условия);
		}

		/// <summary>
		/// Implicitly converts list of the <see cref="Условие"/> to <see cref="Условия"/> object
		/// </summary>
		/// <param name="условия">The list of search terms.</param>
		public static implicit operator Условия(List<Условие> условия)
		{
			// Null entries are dropped, and null input gives an empty list rather than null.
			return GetSearchTermList<Условия>(условия);
		}

		/// <summary>
		/// Implicitly converts array of the <see cref="Условие"/> to <see cref="Условия"/> object
		/// </summary>
		/// <param name="условия">The array of search terms.</param>
		public static implicit operator Условия(Условие[] условия)
		{
			return GetSearchTermList<Условия>(условия);
		}

		/// <summary>
		/// Explicitly converts <see cref="Условия"/> object to single-dimensional array of <see cref="Условие"/>
		/// </summary>
		/// <param name="условия">The list of search terms.</param>
		public static explicit operator Условие[](Условия условия)
		{
			// Copies the items; the Russian-named counterpart of the SearchTerms conversion.
			return условия.ToArray();
		}

		/// <summary>
		/// Explicitly converts <see cref="Условия"/> object to <see cref="List{Условие}"/>
		/// </summary>
		/// <param name="условия">The list of search terms.</param>
		public static explicit operator List<Условие>(Условия условия)
		{
			return условия.ToList();
		}
	}
}
