/*
 * A delegate that turns one CSV field's characters, with its file row, into a T.
 */
using System;

namespace SelroLia.DOCs.SqlMapper.CSV
{
	public delegate T ReadDelegate<T>(int fileRow, ReadOnlySpan<char> value);
}
