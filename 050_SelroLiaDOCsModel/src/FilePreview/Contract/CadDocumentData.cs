/*
 * Carries a CAD document's path, read-only flag, numeric id and virtual-assembly Guid as
 * data-contract members. An arbitrary context object travels alongside them as BinaryFormatter
 * bytes in ByteContext, since Context itself is not a data member.
 */
using System;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;

namespace SelroLia.DOCs.Model.FilePreview.Contract
{
	[DataContract]
	public class CadDocumentData
	{
		[DataMember(Order = 1, EmitDefaultValue = false)]
		public virtual string Path { get; set; }


		[DataMember(Order = 2, EmitDefaultValue = false)]
		public virtual bool ReadOnly { get; set; }


		[DataMember(Order = 3, EmitDefaultValue = false)]
		public virtual byte[] ByteContext { get; set; }

		[DataMember(Order = 4, EmitDefaultValue = false)]
		public virtual Int32 Id { get; set; }

		[DataMember(Order = 5, EmitDefaultValue = false)]
		public virtual Guid VirtualAssembly { get; set; }

		/// <summary>
		/// Each read deserializes a fresh object graph from ByteContext, so changes to a returned
		/// object are lost unless it is assigned back.
		/// </summary>
		public object Context
		{
			get
			{
				if (ByteContext == null)
					return null;

				using (MemoryStream m = new MemoryStream(ByteContext))
				{
					BinaryFormatter b = new BinaryFormatter();
					return b.Deserialize(m);
				}
			}
			set
			{
				if (value == null)
				{
					ByteContext = null;
					return;
				}

				using (MemoryStream m = new MemoryStream())
				{
					BinaryFormatter b = new BinaryFormatter();
					b.Serialize(m, value);
					ByteContext = m.ToArray();
				}
			}

		}
	}
}
