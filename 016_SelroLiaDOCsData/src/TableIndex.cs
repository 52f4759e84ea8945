/*
 * Reports one table index for a group, with its name, enabled state, size and fragmentation, for
 * data-contract transfer.
 */
using System.Runtime.Serialization;

namespace SelroLia.DOCs.Data
{
	[DataContract]
	public class TableIndex
	{
		/// <summary>
		/// Идентификатор группы
		/// </summary>
		[DataMember( Order = 1, EmitDefaultValue = false )]
		public virtual int GroupId { get; set; }

		/// <summary>
		/// Название индекса
		/// </summary>
		[DataMember( Order = 2, EmitDefaultValue = false )]
		public virtual string Name { get; set; }

		[DataMember( Order = 3, EmitDefaultValue = false )]
		public virtual bool Enable { get; set; }

		[DataMember( Order = 4, EmitDefaultValue = false )]
		public virtual long IndexSize { get; set; }

		[DataMember( Order = 5, EmitDefaultValue = false )]
		public virtual double Fragmentation { get; set; }

		public override string ToString()
		{
			// Formats size and fragmentation with the current culture, for example "Group:3 IX_A
			// Size:1024 Fragmentation:12.5 Enabled:True".
			return string.Format( "Group:{0} {1} Size:{2} Fragmentation:{3} Enabled:{4}", GroupId, Name, IndexSize, Fragmentation, Enable );
		}
	}
}
