/*
 * Class node of the option-records tree; IsOptionRecordsType reports whether it inherits from that
 * tree's OptionRecordsType key.
 */
using SelroLia.DOCs.Model.Classes;

namespace SelroLia.DOCs.References.Nomenclature.OptionRecords
{
	public class OptionRecordsType : ClassObject
	{
		internal OptionRecordsType(OptionRecordsTypes owner) : base(owner)
		{
		}

		public OptionRecordsTypes Classes
		{
			get
			{
				return (OptionRecordsTypes)base.Classes;
			}
		}

		public bool IsOptionRecordsType
		{
			get
			{
				return IsInherit(OptionRecordsTypes.Keys.OptionRecordsType);
			}
		}
	}
}
