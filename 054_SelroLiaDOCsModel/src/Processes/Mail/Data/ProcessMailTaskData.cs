/*
 * Holds a serializable snapshot of a process mail task. Users are stored by numeric id and the
 * task class by type name, so the snapshot can be written as XML and rebuilt later. The
 * constructor flattens a live task. ToObject re-creates the task through its ServerConnection
 * constructor, turns user ids back into users through the connection, and restores attachments
 * from ObjectInfo records. The Executors and Attachments getters never return null, so ToObject
 * can loop over them even when the data lacked those elements.
 */
using System;
using System.Linq;
using System.Text;
using System.Xml.Serialization;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Model.Mail;
using SelroLia.DOCs.Model.Processes.Objects;
using SelroLia.DOCs.Model.References.Users;

namespace SelroLia.DOCs.Model.Processes.Mail.Data
{
	[Serializable]
	public class ProcessMailTaskData
	{
		public ProcessMailTaskData()
		{

		}

		public ProcessMailTaskData(ProcessMailTask task)
		{
			TaskType = StringsHelper.GetTypeName(task.GetType());
			BodyType = (Int32)task.BodyType;
			Body = task.Body;
			// The executor ids are taken from the task's To recipients.
			Executors = task.To.Select(e => e.UserId).ToArray();
			OnBehalf = task.OnBehalf.UserId;
			Subject = task.Subject;

			StartDate = task.StartDate;
			// The EndData property, named as it stands, carries the task's EndDate.
			EndData = task.EndDate;
			Priority = (Int32)task.Priority;
			Percent = task.PercentComplete;

			// Extended task data travels as an opaque string and is restored with SetDataInternal
			// in ToObject.
			ExtendedData = task.GetDataInternal();

			Attachments = ObjectInfo.Convert(task.Attachments.OfType<ProcessObjectAttachment>()).ToArray();
		}

		public String TaskType { get; set; }

		[XmlAttribute]
		public Int32 BodyType { get; set; }

		public String Body { get; set; }

		private Int32[] _executors;
		public Int32[] Executors
		{
			get
			{
				if (_executors == null)
				{
					_executors = Array.Empty<Int32>();
				}
				return _executors;
			}
			set
			{
				_executors = value;
			}
		}

		[XmlAttribute]
		public Int32 OnBehalf { get; set; }

		[XmlAttribute]
		public String Subject { get; set; }

		public DateTime? StartDate { get; set; }

		public DateTime? EndData { get; set; }

		[XmlAttribute]
		public Int32 Priority { get; set; }

		[XmlAttribute]
		public Int32 Percent { get; set; }

		public String ExtendedData { get; set; }

		private ObjectInfo[] _attachments;
		public ObjectInfo[] Attachments
		{
			get
			{
				if (_attachments == null)
				{
					_attachments = Array.Empty<ObjectInfo>();
				}
				return _attachments;
			}
			set
			{
				_attachments = value;
			}
		}

		public ProcessMailTask ToObject(ServerConnection connection, References.ReferencesStorage storage = null)
		{
			if (connection == null)
			{
				throw new ArgumentNullException(nameof(connection));
			}

			// TaskType must resolve through Type.GetType to a class with a public constructor that
			// takes a ServerConnection.
			var constructor = Type.GetType(TaskType).GetConstructor(new Type[] { typeof(ServerConnection) });
			var task = (ProcessMailTask)constructor.Invoke(new Object[] { connection });
			task.BodyType = (MailBodyType)BodyType;
			task.Body = Body;
			foreach (var item in ProcessNativeManager.FindUsers(connection, Executors))
			{
				task.Executors.Add(new MailTaskExecutor(item));
			}
			var onbehalf = connection.References.Users.Find(OnBehalf) as User;
			// If the stored id does not resolve to a User, the task keeps the sender it was
			// created with.
			if (onbehalf != null)
			{
				task.OnBehalf = new MailUser(onbehalf);
			}

			task.Subject = Subject;
			task.StartDate = StartDate;
			task.EndDate = EndData;
			// The stored Int32 is narrowed to Int16 before the cast to MailTaskPriority.
			task.Priority = (MailTaskPriority)(Int16)Priority;
			task.PercentComplete = Percent;
			task.SetDataInternal(ExtendedData);

			foreach (var item in ObjectInfo.GetAttachments(Attachments, connection, storage))
			{
				task.Attachments.Add(item);
			}

			return task;
		}
	}
}
