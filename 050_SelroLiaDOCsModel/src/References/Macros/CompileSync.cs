/*
 * Hands out one shared lock object per Guid and counts its holders. Each Lock call returns a Ref
 * that raises the count, and disposing the Ref lowers it. The entry is removed when the count
 * reaches zero.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;

namespace SelroLia.DOCs.Model.References.Macros
{
	internal class CompileSync
	{
		private static readonly Dictionary<Guid, CompileSync> _objects = new();

		private class Ref : IDisposable
		{
			private readonly CompileSync _sync;

			public Ref(CompileSync sync)
			{
				_sync = sync;
				// Ref is only created inside Lock while _objects is locked, so this increment is
				// serialized.
				_sync._lockCount++;
			}

			public void Dispose()
			{
				lock (_objects)
				{
					int remaining = --_sync._lockCount;
					if (remaining == 0)
						_objects.Remove(_sync._guid);
				}
			}
		}

		#region Properties

		private Guid _guid;
		private int _lockCount;

		#endregion

		#region Methods

		public static IDisposable Lock(Guid guid, out CompileSync sync)
		{
			lock (_objects)
			{
				if (!_objects.TryGetValue(guid, out sync))
					_objects.Add(guid, sync = new CompileSync() { _guid = guid });

				return new Ref(sync);
			}
		}

		#endregion
	}
}
