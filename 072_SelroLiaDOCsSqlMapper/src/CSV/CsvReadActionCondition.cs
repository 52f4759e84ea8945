/*
 * Tests a split CSV row against a predicate on one field: Match steps to the field at the
 * zero-based index and passes its text to the condition.
 */
using System;
using System.Runtime.CompilerServices;

using SelroLia.DOCs.Common.Extensions;

namespace SelroLia.DOCs.SqlMapper.CSV
{
	internal sealed class CsvReadActionCondition
	{
		private readonly int _index;
		private readonly Func<string, bool> _condition;

		public CsvReadActionCondition(int index, Func<string, bool> condition)
		{
			_index = index;
			_condition = condition;
		}

		/// <summary>
		/// Соответствие значений условию
		/// </summary>
		/// <param name="values">Значения поля</param>
		/// <returns>Соответствует ли значение условию</returns>
		[MethodImpl (MethodImplOptions.AggressiveInlining)]
		public bool Match (SpanSplitter<char> values)
		{
			SpanSplitEnumerator<char> spans = values.GetEnumerator ();

			// With _index 2, MoveNext runs three times and stops on the third field; a row with
			// fewer fields than that returns true without calling the condition.
			int i = -1;
			do
			{
				i++;

				// строка внезапно заканчивается
				if (!spans.MoveNext ())
					return true;
			}
			while (i != _index);

			string value = spans.Current.AsSpan().ToString();

			return _condition (value);
		}
	}
}
