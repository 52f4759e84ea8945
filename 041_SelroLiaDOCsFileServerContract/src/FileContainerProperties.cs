/*
 * FileProperties subtype that adds a ContentChecksum member. Its constructors only forward to the
 * base ones, so ContentChecksum stays 0 until it is set, and 0 is not serialized.
 */
using System;
using System.IO;
using System.Runtime.Serialization;

namespace SelroLia.DOCs.FileServer.Contract
{
	[DataContract]
	public class FileContainerProperties : FileProperties
	{
		public FileContainerProperties(FileInfo info) : base(info) { }

		public FileContainerProperties(FileInfo info, uint checksum) : base(info, checksum) { }

		public FileContainerProperties(
            DateTime creationTime, 
            DateTime lastWriteTime, 
			long size, uint checksum
        )
		: 
            base(creationTime, lastWriteTime, size, checksum) { }

        [DataMember(Order = 100, EmitDefaultValue = false)]
		public virtual uint ContentChecksum { get; set; }

		#region Methods

		public override string ToString()
		{
			// Same layout as the base ToString, with the content checksum added as CCh.
			return $"CT: {CreationTime:G}, LWT: {LastWriteTime:G}, Ch: {Checksum}, CCh: {ContentChecksum}, S: {Size} byte(s)";
		}

		#endregion
	}
}
