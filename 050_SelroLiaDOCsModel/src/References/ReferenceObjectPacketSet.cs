/*
 * Groups reference objects into packets for the duration of an operation. The constructor drops
 * nulls and duplicates, cuts the list into runs of packetSize and gives each object that has no
 * PacketSet yet its packet. When one packet covers the whole list, the set itself serves as that
 * packet. Disposal clears PacketSet only on the objects this set assigned, so objects held by
 * another set keep theirs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace SelroLia.DOCs.Model.References
{
	/// <summary>
	/// Объединяет объекты справочников в пакеты на время операции: пока набор не освобождён, каждый
	/// объект, не входящий в другой набор, видит свой пакет (не более packetSize объектов) как
	/// <see cref="ReferenceObject.PacketSet"/>, так что данные для пакета загружаются одним запросом.
	/// </summary>
	internal sealed class ReferenceObjectPacketSet : DesktopObjectPacketSet<ReferenceObject>
	{
		private readonly List<ReferenceObject> _objects;
		/// <summary>
		/// Objects whose PacketSet this set wrote; OnDispose resets only these.
		/// </summary>
		private readonly List<ReferenceObject> _assigned = new List<ReferenceObject>();

		public ReferenceObjectPacketSet(IEnumerable<ReferenceObject> objects, int packetSize)
		{
			if (objects == null)
				throw new ArgumentNullException(nameof(objects));

			// Distinct keeps each object once, so an object cannot land in two packets.
			_objects = objects.Where(o => o != null).Distinct().ToList();

			// A non-positive size means a single packet with every object; Max with 1 keeps the
			// loop step at least 1. Example: 5 objects, size 0 gives size 5 and one packet.
			if (packetSize <= 0)
				packetSize = Math.Max(_objects.Count, 1);

			for (int start = 0; start < _objects.Count; start += packetSize)
			{
				// Example: 5 objects, size 2 gives ranges [0,1], [2,3] and [4], the last taking
				// Min(2, 1) = 1 object. When the size covers the whole list, the only packet is
				// this set itself.
				var packet = start == 0 && packetSize >= _objects.Count
					? (DesktopObjectPacketSet<ReferenceObject>)this
					: new Packet(_objects.GetRange(start, Math.Min(packetSize, _objects.Count - start)));

				foreach (var referenceObject in packet)
				{
					// An object already in another packet keeps it and is not recorded, so
					// disposing this set leaves it alone.
					if (referenceObject.PacketSet != null)
						continue;

					referenceObject.PacketSet = packet;
					_assigned.Add(referenceObject);
				}
			}
		}

		public override int Count => _objects.Count;

		public override bool IsReadOnly => true;

		public override void Add(ReferenceObject desktopObject) => throw new NotSupportedException();

		public override ValueTask AddAsync(ReferenceObject desktopObject, CancellationToken token = default) => throw new NotSupportedException();

		public override bool Contains(ReferenceObject desktopObject) => _objects.Contains(desktopObject);

		public override void CopyTo(ReferenceObject[] array, int arrayIndex) => _objects.CopyTo(array, arrayIndex);

		public override IEnumerator<ReferenceObject> GetEnumerator() => _objects.GetEnumerator();

		protected override void OnDispose()
		{
			foreach (var referenceObject in _assigned)
				referenceObject.PacketSet = null;

			_assigned.Clear();
		}

		/// <summary>
		/// One packet of a larger set.
		/// </summary>
		private sealed class Packet : DesktopObjectPacketSet<ReferenceObject>
		{
			private readonly List<ReferenceObject> _objects;

			public Packet(List<ReferenceObject> objects)
			{
				_objects = objects;
			}

			public override int Count => _objects.Count;

			public override bool IsReadOnly => true;

			public override void Add(ReferenceObject desktopObject) => throw new NotSupportedException();

			public override ValueTask AddAsync(ReferenceObject desktopObject, CancellationToken token = default) => throw new NotSupportedException();

			public override bool Contains(ReferenceObject desktopObject) => _objects.Contains(desktopObject);

			public override void CopyTo(ReferenceObject[] array, int arrayIndex) => _objects.CopyTo(array, arrayIndex);

			public override IEnumerator<ReferenceObject> GetEnumerator() => _objects.GetEnumerator();

			/// <summary>
			/// Nothing to undo here: the outer set resets the objects it assigned.
			/// </summary>
			protected override void OnDispose()
			{
			}
		}
	}
}
