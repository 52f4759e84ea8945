/*
 * Holds one reference group, meaning its ID, GUID, caption, table and default field, together with
 * the objects read from it and a map from class ID to icon bytes.
 */
using SelroLia.DOCs.Common;
using System;
using System.Collections.Generic;

namespace SelroLia.DOCs.DatabaseToolkit
{
	public class UndoCheckOutInfo
	{
		public Int32 ReferenceID { get; set; }
		public Guid ReferenceGuid { get; set; }
		public string ReferenceCaption { get; set; }
		public string ReferenceTableName { get; set; }
		public string ReferenceDefaultFieldName { get; set; }
		/// <summary>
		/// Key 0 holds the group's own icon, which may be null. The other keys are class IDs.
		/// </summary>
		public Dictionary<Int32, Byte[]> ClassIcons { get; set; }
		public List<Object> Objects { get; set; }

		public class Object
		{
			public Int32 Id { get; set; }
			public Int32 LinkedObjectId { get; set; }
			public Int32 LinkedGroupId { get; set; }
			public string Name { get; set; }
			public Int32 ClassId { get; set; }
			public string ClassName { get; set; }
			public string ClientViewName { get; set; }
		}
	}
}
