using System;
using System.Collections.Generic;

using SelroLia.DOCs.Data;

namespace SelroLia.DOCs.DatabaseObjects.Import
{
	internal class ClassesStructure
	{
		public Guid UniqueIdentifier;
		public ReferenceClassesInfo ClassesInfo;
		public List<KeyValuePair<Guid, ReferenceClassesInfo>> SlaveGroupsClasses;
		/// <summary>
		/// This holds eight slots, each of which starts as null.
		/// </summary>
		public List<GuidKey>[] External = new List<GuidKey>[8];

		/// <summary>
		/// The slots of <see cref="External"/>: the values of the matching ImportedObjectType,
		/// whose Count (8) is the number of slots.
		/// </summary>
		public enum ExternalItemType
		{
			ParameterGroups = ImportedObjectType.ParameterGroup,
			Parameters = ImportedObjectType.Parameter,
			Classes = ImportedObjectType.Class,
		}
	}
}
