/*
 * Groups the table columns that one template cell shows for a single tag. An instance starts from
 * one TagColumn, takes its tag and cell index, and adds more TagColumn entries keyed by column
 * name as long as they carry the same tag. Equality and hashing use only the cell index and tag,
 * so two instances with different column sets compare equal.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using SelroLia.Reporting.Bom;

namespace SelroLia.Reporting.CAD.Output
{
	public class ColumnInfo
	{
		private Dictionary<string, TagColumn> _tags;

		public ColumnInfo(uint cellIndex, TagColumn tag)
		{
			if (CellIndex < 0)
			{
				throw new ArgumentException(nameof(cellIndex) + " < 0");
			}

			if (string.IsNullOrEmpty(tag.Tag))
			{
				throw new ArgumentException("Empty tag!");
			}

			_tags = new Dictionary<string, TagColumn>();
			_tags.Add(tag.ColumnName, tag);

			Tag = tag.Tag;
			CellIndex = cellIndex;
		}

		// Ячейка, для вывода
		public uint CellIndex { get; private set; }

		//  Тег для вывода
		public string Tag { get; private set; }

		//  Колонки
		public ReadOnlyCollection<string> Columns =>
			new ReadOnlyCollection<string>(_tags.Keys.ToArray());

		//Методы
		// Добавление тега колонки
		public void AddColumnTag(TagColumn tag)
		{
			if (tag is null)
			{
				throw new ArgumentNullException(nameof(tag));
			}

			// A TagColumn with a different tag is rejected, so every stored entry shares Tag.
			if (tag.Tag != Tag)
			{
				throw new ArgumentOutOfRangeException("tag.Tag != " + nameof(Tag));
			}

			// A repeated column name is ignored, and the TagColumn stored first is kept.
			if (!_tags.ContainsKey(tag.ColumnName))
			{
				_tags.Add(tag.ColumnName, tag);
			}
		}

		/// <summary>
		/// Проверяет, что данный тег выводит (код)
		/// </summary>
		/// <param name="tag">Тег с информацией о колонке таблицы.</param>
		/// <returns><code>true</code>, если колонка выводится, иначе - <code>false</code>.</returns>
		public bool ContainsTag(TagColumn tag)
		{
			return Tag == tag.Tag && _tags.ContainsKey(tag.ColumnName);
		}

		// Получить список тегов, которые выводятся данной колонкой
		public List<TagColumn> GetColumnTags()
		{
			return _tags.Values.ToList();
		}

		public override bool Equals(object obj)
		{
			ColumnInfo ci;
			ci = obj as ColumnInfo;

			if (ci == null)
			{
				return false;
			}

			if (CellIndex != ci.CellIndex)
			{
				return false;
			}

			return string.Compare(Tag, ci.Tag) == 0;
		}


		public override int GetHashCode()
		{
			return CellIndex.GetHashCode() ^ Tag.GetHashCode();
		}


		public override string ToString()
		{
			// For tag "T" with columns "A" and "B", this yields "T > A,B".
			return string.Format("{0} > {1}",
				Tag, String.Join(",", _tags.Keys.ToArray()));
		}
	}
}
