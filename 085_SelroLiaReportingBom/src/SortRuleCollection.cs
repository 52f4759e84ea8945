/*
 * An ordered list of SortRules owned by a BomGroup that compares rows rule by rule, with the first
 * non-zero result winning. The result is zero when every rule ties or the list is empty.
 */
using System.Collections.Generic;
using System.Data;
using System.Xml.Serialization;
using System.ComponentModel;

namespace SelroLia.Reporting.Bom
{
	/// <summary>
	/// Представляет коллекцию сортировочных команд массива подстановки
	/// </summary>
	[Browsable(false)]
	public class SortRuleCollection : MasterObjectList<BomGroup, SortRule>, IComparer<DataRow>
	{
		/// <summary>
		/// Gives each rule the group it looks its column up in.
		/// </summary>
		protected override void SetMasterObjectToItem(SortRule item, BomGroup masterObject)
		{
			item.Group = masterObject;
		}

		#region IComparer<DataRow> Members

		public int Compare(DataRow x, DataRow y)
		{
			foreach (SortRule sortRule in this)
			{
				int compareResults = sortRule.Compare(x, y);

				if (compareResults != 0)
				{
					return compareResults;
				}
			}

			return 0;
		}

		#endregion

		internal void CopyTo(SortRuleCollection target)
		{
			foreach (SortRule sortRule in this)
			{
				// Each copy is a new SortRule filled with the source rule's settings.
				SortRule newRule = new SortRule();
				target.Add(newRule);
				sortRule.CopyTo(newRule);
			}
		}
	}
}
