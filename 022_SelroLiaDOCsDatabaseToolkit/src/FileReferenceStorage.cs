/*
 * Describes a file storage location reached through a file server address and a storage name, and
 * gives it value equality so that instances can be compared or used as keys.
 */
using System;
using System.ServiceModel;
using System.Xml.Serialization;
using System.Runtime.Serialization;

using Npgsql;

using System.Data.SqlClient;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.ServerResources.Strings;

namespace SelroLia.DOCs.DatabaseToolkit
{
	[Serializable]
	[DataContract]
	public class FileReferenceStorage
	{
		/// <summary>
		/// A new instance starts with -1, which differs from the int default and so is still
		/// written on output.
		/// </summary>
		[DataMember(Order = 1, EmitDefaultValue = false)]
		[XmlAttribute("id")]
		public virtual int Id { get; set; } = -1;

		[DataMember(Order = 2, EmitDefaultValue = false)]
		[XmlAttribute("name")]
		public virtual string Name { get; set; }

		[DataMember(Order = 3, EmitDefaultValue = false)]
		[XmlAttribute("address")]
		public virtual string FileServerAddress { get; set; }

		[DataMember(Order = 4, EmitDefaultValue = false)]
		[XmlAttribute("storage")]
		public virtual string FileServerStorage { get; set; }

		[DataMember(Order = 5, EmitDefaultValue = false)]
		[XmlAttribute("default")]
		public virtual bool IsDefault { get; set; }

		public FileReferenceStorage()
		{
		}

		/// <summary>
		/// Compares Id, Name and both server fields, using ordinal string equality for the strings;
		/// IsDefault is ignored, so two entries that differ only in that flag are equal.
		/// </summary>
		public override bool Equals(object obj)
		{
			if (ReferenceEquals(this, obj))
				return true;

			FileReferenceStorage storage = obj as FileReferenceStorage;

			return storage != null &&
				this.Id == storage.Id &&
				this.FileServerAddress == storage.FileServerAddress &&
				this.FileServerStorage == storage.FileServerStorage &&
				this.Name == storage.Name;
		}

		/// <summary>
		/// XORs the Id hash with the hash of each non-empty string, shifted left by 16, 20 or 24
		/// bits. For Id -1 with all strings null, the result is just -1. Null and empty strings
		/// both add nothing, so equal objects still get equal hashes.
		/// </summary>
		public override int GetHashCode()
		{
			int result = this.Id.GetHashCode();
			if (!String.IsNullOrEmpty(this.Name))
				result = result ^ (this.Name.GetHashCode() << 16);
			if (!String.IsNullOrEmpty(this.FileServerAddress))
				result = result ^ (this.FileServerAddress.GetHashCode() << 20);
			if (!String.IsNullOrEmpty(this.FileServerStorage))
				result = result ^ (this.FileServerStorage.GetHashCode() << 24);
			return result;
		}
	}
}
