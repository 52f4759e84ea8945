/*
 * Class tree for option records; it exposes its known class by GUID key and builds each class node
 * as an OptionRecordsType, whatever its GUID.
 */
using System;

using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.DOCs.References.Nomenclature.OptionRecords
{
	public class OptionRecordsTypes : SpecialClassTree<OptionRecordsType>
	{
		public class Keys
		{
			public static readonly Guid OptionRecordsType = new Guid("fd669510-a2a1-4522-8e67-c8db6c9faa83");
		}

		internal OptionRecordsTypes(ParameterGroup group) : base(group)
		{
		}

		public OptionRecordsType OptionRecordsType
		{
			get
			{
				return Find(Keys.OptionRecordsType);
			}
		}

		protected override OptionRecordsType CreateClassObject(Guid classGuid)
		{
			return new OptionRecordsType(this);
		}
	}
}
