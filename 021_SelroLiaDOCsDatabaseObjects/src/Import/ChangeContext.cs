/*
 * Maps old integer ids to new ones by pairing keys that share a Guid, so ids recorded before an
 * import can be translated afterwards.
 */
using System.Collections.Generic;

using SelroLia.DOCs.Data;

namespace SelroLia.DOCs.DatabaseObjects.Import
{
	internal sealed class ChangeContext
	{
		private static ChangeContext _empty;

		public static ChangeContext Empty
		{
			get => _empty ?? (_empty = new ChangeContext(0));
		}

		private readonly Dictionary<int, int> _map;

		private ChangeContext(int capacity)
		{
			_map = new Dictionary<int, int>(capacity);
		}

		public ChangeContext(List<GuidKey> oldKeys, List<GuidKey> newKeys)
			: this(oldKeys.Count)
		{
			foreach (GuidKey oldKey in oldKeys) {
				var newKey = newKeys.Find(k => k.Guid == oldKey.Guid);
				if ((object)newKey != null)
					_map[oldKey.Id] = newKey.Id;
			}
		}

		public int? GetNewId(int oldId)
		{
			// Id 0 passes through as 0, and an id with no Guid match in the new keys yields null.
			if (oldId == 0)
				return 0;

			int id;
			if (_map.TryGetValue(oldId, out id))
				return id;

			return null;
		}
	}
}
