/*
 * Reminder tied to a reference object, kept as the reference id plus the object id. A live object
 * passed in is cached; when built from stored data the object is found on first read of Object,
 * which returns a formatted "not found" text if the reference is missing, not in Normal activity
 * status, or lacks the object.
 */
using System;

using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Resources.Strings;

namespace SelroLia.DOCs.Model.Mail.Reminders
{
	public class ReferenceObjectReminder : Reminder
	{
		public ReferenceObjectReminder(ServerConnection connection, ReferenceObject referenceObject) : base(connection)
		{
			_referenceId = referenceObject.Reference.Id;
			_objectId = referenceObject.Id;
			_referenceObject = referenceObject;
		}

		public ReferenceObjectReminder(ReferenceObject referenceObject) : this(
			referenceObject.Reference.Connection, referenceObject)
		{
		}

		internal ReferenceObjectReminder(ServerConnection connection, Data.Mail.ReferenceObjectReminderData data) : base(connection, data)
		{
			_referenceId = data.ReferenceId;
			_objectId = data.ReferenceObjectId;
		}

		public override object Object
		{
			get
			{
				if (_referenceObject != null)
					return _referenceObject;

				var referenceInfo = Connection.ReferenceCatalog.Find(_referenceId);

				if (referenceInfo == null)
					return string.Format(Texts.ObjectNotFound, _referenceId);

				// A reference in any activity status other than Normal is treated like a missing
				// one, with the message naming the reference.
				if (referenceInfo.ActivityStatus != Structure.GroupActivityStatus.Normal)
					return string.Format(Texts.ObjectNotFound, referenceInfo);

				var reference = referenceInfo.CreateReference();

				// The lookup runs inside the scope returned by
				// ClearAndHoldUseConfigurationSettings; the using block disposes it after the
				// search, including on the return path.
				using (reference.ClearAndHoldUseConfigurationSettings())
				{
					_referenceObject = reference.Find(_objectId);

					// Only a found object is cached; a failed lookup returns text and the next
					// read tries again.
					return _referenceObject == null
						? string.Format(Texts.ObjectNotFound, referenceInfo, _objectId)
						: _referenceObject;
				}
			}
		}

		protected override Data.Mail.ReminderData GetData() =>
			new Data.Mail.ReferenceObjectReminderData
			{
				Id = Id,
				Date = Date,
				Text = Text,
				ReferenceId = _referenceId,
				ReferenceObjectId = _objectId
			};

		private readonly int _referenceId;
		private readonly int _objectId;
		private ReferenceObject _referenceObject;
	}
}
