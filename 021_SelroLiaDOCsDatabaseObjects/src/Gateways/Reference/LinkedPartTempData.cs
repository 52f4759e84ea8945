/*
 * Groups TempDataObject entries under one LinkedPartTempKey. DataList starts empty and callers
 * fill it, and ToString reports the entry count and the key.
 */
using System;
using System.Collections.Generic;

namespace SelroLia.DOCs.DatabaseObjects.Gateways.Reference {
	internal sealed class LinkedPartTempData {
		public List<TempDataObject> DataList { get; } = new List<TempDataObject>();

		public LinkedPartTempData(LinkedPartTempKey key) {
			Key = key;
		}

		public LinkedPartTempKey Key { get; }

		public override string ToString() {
			return String.Format("Count: {0} Key: {1}", DataList.Count, Key);
		}
	}
}
