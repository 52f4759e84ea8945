/*
 * Serializable pairing of an int dialog group id with the ids of its dialog pages; the id is
 * required at construction.
 */
namespace SelroLia.DOCs.Data
{
	using System.Collections.Generic;
	using System.Runtime.Serialization;

	[DataContract]
	public class ExportDialogGroupSettings
	{
		public ExportDialogGroupSettings(int id)
		{
			Id = id;
		}

		[DataMember(Order = 1, EmitDefaultValue = false)]
		public virtual int Id { get; set; }

		[DataMember(Order = 2, EmitDefaultValue = false)]
		public virtual IReadOnlyCollection<int> DialogPages { get; set; }
	}
}
