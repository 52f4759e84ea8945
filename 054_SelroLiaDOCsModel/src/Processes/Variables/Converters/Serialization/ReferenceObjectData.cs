/*
 * Holds the Guids and optional path that ReferenceObjectTypeConverter stores as XML.
 */
using System;

namespace SelroLia.DOCs.Model.Processes.Variables.Converters.Serialization
{
	public class ReferenceObjectData
	{
		public Guid ObjectGuid { get; set; }
		public Guid ReferenceGuid { get; set; }
		public string Path { get; set; }
	}
}
