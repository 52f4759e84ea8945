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
	}
}
