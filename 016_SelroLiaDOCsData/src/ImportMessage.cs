/*
 * Carries a byte range of import data; derived message types are registered as known types.
 */
namespace SelroLia.DOCs.Data
{
	using System;
	using System.Runtime.Serialization;

	[DataContract]
	[KnownType(typeof(DataImportMessage))]
	[KnownType(typeof(SyncDataImportMessage))]
	public class ImportMessage
	{
		/// <summary>
		/// Lets derived types build a message without a byte range.
		/// </summary>
		protected ImportMessage()
		{
		}

		/// <summary>
		/// Count comes before offset here; ArraySegment throws if bytes is null or the range falls
		/// outside the array.
		/// </summary>
		public ImportMessage(byte[] bytes, int count, int offset = 0)
		{
			Data = new ArraySegment<byte>(bytes, offset, count);
		}

		[DataMember(Order = 1, EmitDefaultValue = false)]
		public virtual ArraySegment<byte> Data { get; set; }
	}
}
