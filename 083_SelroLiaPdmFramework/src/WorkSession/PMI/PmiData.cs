/*
 * A plain record of one PMI item: its id, a type GUID, raw data bytes, a temporary flag and the id
 * of the related session object.
 */
using System;

namespace SelroLia.PdmFramework.WorkSession.PMI
{
	public class PmiData
	{
		public Guid PmiId { get; set; }
		public Guid Type { get; set; }
		public byte[] Data { get; set; }
		public bool IsTemporary { get; set; }
		public Guid RelatedSessionObject { get; set; }
	}

}
