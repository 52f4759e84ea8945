using System.Collections.Generic;
using System.Data.Common;
using SelroLia.DOCs.Common.Helpers;

namespace SelroLia.DOCs.SqlMapper.Internal
{
	/// <summary>
	/// Reads the first column of every remaining row of the current result into a collection,
	/// converted to T (DBNull gives default(T)).
	/// </summary>
	internal sealed class ScalarReadAction<T>
	{
		public static readonly ScalarReadAction<T> Instance = new ScalarReadAction<T>();

		private ScalarReadAction()
		{
		}

		public void Read(ICollection<T> target, DbDataReader reader)
		{
			while (reader.Read())
				target.Add(TypesHelper.Convert<T>(reader.GetValue(0), true));
		}
	}
}
