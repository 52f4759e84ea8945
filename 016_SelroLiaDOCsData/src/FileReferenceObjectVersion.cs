/*
 * Data contract naming an object, its version number and a storage id. Zero numbers and a null
 * name are omitted when serialized, because EmitDefaultValue is false.
 */
using System.Runtime.Serialization;

namespace SelroLia.DOCs.Data
{
    [DataContract]
	public class FileReferenceObjectVersion
	{
		#region ObjectName

		[DataMember(Order = 1, EmitDefaultValue = false)]
		public virtual string ObjectName
		{
			get;
			set;
		}

		#endregion

		#region Version

		[DataMember(Order = 2, EmitDefaultValue = false)]
		public virtual int Version
		{
			get;
			set;
		}

		#endregion

		#region StorageId

		[DataMember(Order = 3, EmitDefaultValue = false)]
		public virtual int StorageId
		{
			get;
			set;
		}

		#endregion
	}
}
