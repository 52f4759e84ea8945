namespace SelroLia.DOCs.DatabaseObjects
{
	using System;
	using Data.Search;

	/// <summary>
	/// Методы расширения для типа <see cref="LoadSettingsFilter"/>.
	/// </summary>
	public static class LoadSettingsFilterExtensions
	{
		/// <summary>
		/// Возвращает первый элемент дерева условий фильтра или его свойства <see cref="LoadSettingsFilter.Terms"/>,
		/// отвечающий заданному предикату либо null, если такового нет.
		/// </summary>
		/// <param name="filter">
		/// Объект фильтра для объекта справочника.
		/// </param>
		/// <param name="fn">
		/// Условный оператор "если".
		/// </param>
		public static SearchTerm Find(this LoadSettingsFilter filter, Predicate<SearchTerm> fn)
		{
			// Any missing level, or an empty item list, gives null instead of an exception.
			if (filter == null || fn == null || filter.Terms == null || filter.Terms.Items == null || filter.Terms.Items.Count == 0)
			{
				return null;
			}

			return filter.Terms.Find(fn);
		}

		/// <summary>
		/// Возвращает первый элемент дерева условий либо null, если такового нет.
		/// </summary>
		/// <param name="group">
		/// Группа условий.
		/// </param>
		/// <param name="fn">
		/// Условный оператор "если".
		/// </param>
		public static SearchTerm Find(this TermGroup group, Predicate<SearchTerm> fn)
		{
			if (group == null || fn == null || group.Items == null || group.Items.Count == 0)
			{
				return null;
			}

			// The search is depth-first in item order, and the first match wins. Groups themselves
			// are never passed to the predicate.
			foreach (var item in group.Items)
			{
				if (item is SearchTerm)
				{
					var term = item as SearchTerm;

					// Only plain terms and subqueries are tested. A SearchTerm flagged as a group
					// is searched as a nested group instead.
					if (term.IsTerm || term.IsSubquery)
					{
						if (fn(term))
						{
							return term;
						}
					}
					else if (term.IsGroup)
					{
						var res = Find((TermGroup)item, fn);
						if (res != null)
						{
							return res;
						}
					}
				}

				// Nested groups are descended into here as well. A match deep inside an earlier
				// item beats a later top-level term.
				if (item is TermGroup)
				{
					var res = Find((TermGroup)item, fn);
					if (res != null)
					{
						return res;
					}
				}
			}

			return null;
		}

		/// <summary>
		/// Возвращает первую группу условий в дереве условий либо null, если такой группы нет.
		/// </summary>
		/// <param name="group">
		/// Группа условий.
		/// </param>
		/// <param name="predicate">
		/// Условный оператор "если" для поиска группы.
		/// </param>
		/// <param name="recursive">
		/// Определяет необходимо ли проводить поиск искомой группы в группах условий, которые заданы в условиях верхнего уровня.
		/// </param>
		public static TermGroup FindTermGroup(this TermGroup group, Predicate<TermGroup> predicate, bool recursive = true)
		{
			if (group == null || predicate == null || group.Items == null || group.Items.Count == 0)
			{
				return null;
			}

			foreach (var item in group.Items)
			{
				// The predicate is tested on a group before its children, so a matching parent is
				// returned ahead of any matching nested group.
				if (item.IsGroup && item is TermGroup gr)
				{
					if (predicate(gr))
					{
						return gr;
					}

					// With recursive false, only direct child groups are examined.
					if (recursive)
					{
						var res = FindTermGroup(gr, predicate, recursive);
						if (res != null)
						{
							return res;
						}
					}
				}
			}

			return null;
		}

		/// <summary>
		/// Возвращает первый элемент дерева условий, отвечающий заданному системному атрибуту, либо null, если такового нет.
		/// </summary>
		/// <param name="group">
		/// Группа условий.
		/// </param>
		/// <param name="field">
		/// Системный атрибут.
		/// </param>
		/// <param name="operation">
		/// Операция сравнения остальной части условия с атрибутом. Является необязательным параметром.
		/// </param>
		public static SearchTerm FindSystemFieldTerm(this TermGroup group, Common.SystemFields field, OperationType? operation = null)
		{
			if (group == null || group.Items == null || group.Items.Count == 0)
			{
				return null;
			}

			// Without an operation, a term on this system field matches whatever its comparison
			// is.
			Predicate<SearchTerm> predicate = item => item.First is SearchField searchField &&
				searchField.SystemField == field;

			if (operation.HasValue)
			{
				// When an operation is given, the field and the operation must both match.
				predicate = item => (item.First is SearchField searchField &&
                    searchField.SystemField == field) && item.Operation == operation;
			}

			return group.Find(predicate);
		}

		/// <summary>
		/// Возвращает первый элемент дерева условий, отвечающий заданному параметру, либо null, если такового нет.
		/// </summary>
		/// <param name="group">
		/// Группа условий.
		/// </param>
		/// <param name="parameterId">
		/// Идентификатор параметра.
		/// </param>
		/// <param name="operation">
		/// Операция сравнения остальной части условия с атрибутом. Является необязательным параметром.
		/// </param>
		public static SearchTerm FindParameterTerm(this TermGroup group, int parameterId, OperationType? operation = null)
		{
			if (group == null || group.Items == null || group.Items.Count == 0)
			{
				return null;
			}

			Predicate<SearchTerm> predicate = item => item.First is SearchField searchField &&
				searchField.ParameterId == parameterId;

			// Same rule as for system fields: a null operation matches any comparison, otherwise
			// both must agree.
			if (operation is not null)
			{
				predicate = item => (item.First is SearchField searchField &&
                    searchField.ParameterId == parameterId) && item.Operation == operation;
			}

			return group.Find(predicate);
		}
	}
}
