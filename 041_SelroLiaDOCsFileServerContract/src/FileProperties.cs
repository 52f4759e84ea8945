/*
 * Describes a file by creation time, last write time, size and a uint checksum, and can be built
 * straight from a FileInfo. The KnownType attribute lets a FileContainerProperties travel where a
 * FileProperties is declared, as in FilePropertiesRequestResult.
 */
using System;
using System.IO;
using System.Runtime.Serialization;
using SelroLia.DOCs.Common;

namespace SelroLia.DOCs.FileServer.Contract
{
	[DataContract]
	[KnownType(typeof(FileContainerProperties))]
	public class FileProperties
	{
		public FileProperties()
		{
            // Only this constructor sets IgnoreChecksum, and it stamps both times with local
            // DateTime.Now; the other constructors leave IgnoreChecksum false.
            IgnoreChecksum = true;
			CreationTime = DateTime.Now;
			LastWriteTime = DateTime.Now;
		}

		/// <summary>
		/// Computes the checksum from the file through Adler32.CalculateChecksum before chaining to
		/// the next constructor.
		/// </summary>
		public FileProperties(FileInfo info) : this(info, Adler32.CalculateChecksum(info)) { }

		public FileProperties(FileInfo info, uint checksum)
			: this(info.CreationTimeUtc, info.LastWriteTimeUtc, info.Length, checksum) { }

		public FileProperties(DateTime creationTime, DateTime lastWriteTime, long size, uint checksum)
		{
			CreationTime = creationTime;
			LastWriteTime = lastWriteTime;
			Size = size;
			Checksum = checksum;
		}

		[DataMember(Order = 1, EmitDefaultValue = false)]
		public virtual DateTime CreationTime { get; set; }

		[DataMember(Order = 2, EmitDefaultValue = false)]
		public virtual DateTime LastWriteTime { get; set; }

		[DataMember(Order = 3, EmitDefaultValue = false)]
		public virtual uint Checksum { get; set; }

		[DataMember(Order = 4, EmitDefaultValue = false)]
		public virtual long Size { get; set; }

        [DataMember(Order = 5, EmitDefaultValue = false)]
        public virtual bool IgnoreChecksum { get; set; }

		#region Methods

		public override string ToString()
		{
			return $"CT: {CreationTime:G}, LWT: {LastWriteTime:G}, Ch: {Checksum}, S: {Size} byte(s)";
		}

		#endregion
	}
}
