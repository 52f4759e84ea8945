/*
 * Defines the value-equal key for object and hierarchy subscriptions, and the payload that
 * describes an object change.
 */
using System;
using System.Diagnostics;

using SelroLia.DOCs.Data;

namespace SelroLia.DOCs.DatabaseObjects
{
	[DebuggerDisplay("ReferenceId={ReferenceId}; ObjectId={ObjectId}; Type={Type}")]
	public class ObjectWatchKey : WatchKey
	{
		public readonly NotificationType Type;
		public readonly int ReferenceId;
		public readonly int ObjectId;

		/// <summary>
		/// NotificationManager uses a zero ReferenceId for any reference and a zero ObjectId for
		/// the whole reference.
		/// </summary>
		public ObjectWatchKey(NotificationType type, int referenceId = 0, int objectId = 0)
		{
			Type = type;
			ReferenceId = referenceId;
			ObjectId = objectId;
		}
		
		public override int GetHashCode()
		{
			// XOR is symmetric, so (T, 5, 12) and (T, 12, 5) share a hash. Equals compares all
			// three fields to tell them apart.
			return (int)Type ^ ReferenceId ^ ObjectId;
		}

		public override bool Equals(object obj)
		{
			if (obj is ObjectWatchKey other)
			{
				return other.ObjectId == ObjectId &&
					   other.ReferenceId == ReferenceId &&
					   other.Type == Type;
			}

			return base.Equals(obj);
		}

		public override string ToString()
		{
			return String.Format("{0} [{1}:{2}]", Type, ReferenceId, ObjectId);
		}
	}

	public class ObjectNotification : NotificationInfo
	{
		public readonly int ReferenceId;
		/// <summary>
		/// NotificationManager fills this from its newObjectId argument.
		/// </summary>
		public readonly int ObjectId;
		public readonly ChangeType ChangeType;
		public readonly int ClientView;

		public ObjectNotification(int referenceId, int objectId, ChangeType changeType, int clientView)
		{
			ReferenceId = referenceId;
			ObjectId = objectId;
			ChangeType = changeType;
			ClientView = clientView;
		}
	}
}
