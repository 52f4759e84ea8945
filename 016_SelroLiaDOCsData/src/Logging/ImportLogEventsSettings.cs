/*
 * Names the server file from which log events are imported.
 */
using System.Runtime.Serialization;

namespace SelroLia.DOCs.Data.Logging
{
	[DataContract]
	public class ImportLogEventsSettings
	{
		[DataMember(Order = 1, EmitDefaultValue = false)]
		public virtual string ServerFullFileName { get; set; }
	}
}
