/*
 * Keeps a process-wide map from group id to its ReferenceClassesInfo, filled by Add and read by
 * Get. UpdateEventHandlerInheritance edits one class's per-event inheritance flags in place, and
 * it is the only member that takes the write lock.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

using SelroLia.DOCs.Common.Helpers;
using SelroLia.DOCs.Data;

namespace SelroLia.DOCs.DatabaseObjects.Cache
{
	public static class GroupClassesCache
	{
		private static readonly ReaderWriterLockSlim _lock = new ReaderWriterLockSlim();

		private static readonly ConcurrentDictionary<int, ReferenceClassesInfo> _classesInfo = new ConcurrentDictionary<int, ReferenceClassesInfo>();

		public static void Add(int groupId, ReferenceClassesInfo referenceClassesInfo)
		{
			if (referenceClassesInfo == null)
				throw new ArgumentNullException(nameof(referenceClassesInfo));

			// TryAdd keeps the first entry for a group id, so a later Add for the same id leaves
			// the cached value unchanged.
			_classesInfo.TryAdd(groupId, referenceClassesInfo);
		}

		public static bool Get(int groupId, out ReferenceClassesInfo result)
		{
			return _classesInfo.TryGetValue(groupId, out result);
		}

		public static void UpdateEventHandlerInheritance(int groupId, int classObjectId, int eventId, bool? inherit)
		{
			using (var _ = new WriteLockSlimHelper(_lock))
			{
				if (!Get(groupId, out var info))
					return;

				var cl = info.Classes.FirstOrDefault(cl => cl.Key.Id == classObjectId) as ClassObject;

				// A value sets or overwrites the flag for eventId, creating the dictionary on
				// first use; null removes the flag instead.
				if (inherit != null)
				{
					if (cl.EventHandlersInheritance == null)
						cl.EventHandlersInheritance = new Dictionary<int, bool> { { eventId, inherit.Value } };
					else
						cl.EventHandlersInheritance[eventId] = inherit.Value;
				}
				else
					cl.EventHandlersInheritance?.Remove(eventId);
			}
		}

		public static void Clear()
		{
			_classesInfo.Clear();
		}
	}
}
