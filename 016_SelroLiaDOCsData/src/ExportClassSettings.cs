/*
 * Serializable export setting for one class: the class id and the ClassProperties selected for it.
 */
using System.Runtime.Serialization;

namespace SelroLia.DOCs.Data
{
	[DataContract]
	public class ExportClassSettings
	{
		public ExportClassSettings( int id )
		{
			Id = id;
		}

		[DataMember( Order = 1, EmitDefaultValue = false )]
		public virtual int Id
		{
			get;
			set;
		}

		[DataMember( Order = 2, EmitDefaultValue = false )]
		public virtual ClassProperties[] Properties
		{
			get;
			set;
		}
	}
}
