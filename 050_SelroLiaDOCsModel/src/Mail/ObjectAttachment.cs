/*
 * A mail attachment that points to an object in a reference instead of carrying file content. It
 * holds the reference, object and class ids plus cached names, taken either from a live
 * ReferenceObject or from a server attachment record, and it resolves the reference, class and
 * object lazily. ToServerAttachment writes these values back into a server record. Subclasses can
 * add their own payload through GetData and SetData, which travels together with the subclass's
 * assembly-qualified type name.
 */
using System;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Data.Mail;
using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.DOCs.Model.Mail
{
	public class ObjectAttachment : Attachment
	{
		public new ServerConnection Connection { get; }

		public ReferenceInfo Reference => ServerGateway.Connection.ReferenceCatalog.Find(ReferenceId);

		public ClassObject Class
		{
			get
			{
				var reference = Reference;
				// Without a reference or a class list, null is returned even when an object is
				// already cached.
				if (reference?.Classes == null)
					return null;

				if (_object != null)
					return _object.Class;

				return reference.Classes.Find(_classId);
			}
		}

		public ReferenceObject Object
		{
			get
			{
				// _objectId doubles as a not-found flag. After a failed search it is negated, so
				// later reads skip the search and return null, while ObjectId still reports the
				// absolute value (for example -15 reads as 15).
				if (_object == null && _objectId > 0)
				{
					var reference = Reference;
					// The search runs only for a reference in normal activity status. In any other
					// status nothing is flagged, so the next read tries again.
					if (reference != null && reference.ActivityStatus == GroupActivityStatus.Normal)
					{
						var scopedReference = reference.CreateReference();
						// The lookup uses a new reference created from the catalog entry and runs
						// inside the scope returned by ClearAndHoldUseConfigurationSettings, which
						// is disposed right after the search.
						using (scopedReference.ClearAndHoldUseConfigurationSettings())
							_object = scopedReference.Find(_objectId);

						if (_object == null)
							_objectId = -_objectId;
					}
				}

				return _object;
			}
		}

		public override string Name
		{
			get
			{
				// Reading Object here can trigger the lazy lookup. A found object's current text
				// replaces the stored name, trimmed to 255 characters with an ellipsis, the same
				// limit the constructor applies.
				if (Object != null)
					return StringsHelper.TrimStringWithEllipsis(Object.ToString(), 255, "…");

				return _objectName;
			}
		}

		public string ReferenceName
		{
			get
			{
				var reference = Reference;
				return reference != null ? reference.Name : _referenceName;
			}
		}

		public int ReferenceId { get; }

		public int ObjectId => Math.Abs(_objectId);

		public int ClassId => _object != null ? _object.Class.Id : _classId;

		public override bool IsObject => true;

		private readonly string _objectName;
		private readonly string _referenceName;
		private int _objectId;
		private readonly int _classId;

		private ReferenceObject _object;

		public ObjectAttachment(ReferenceObject @object)
		{
			if (@object == null)
				throw new ArgumentNullException(nameof(@object));

			// An object whose base id is 0 is rejected with ArgumentException.
			if (@object._baseObject.Id == 0)
				throw new ArgumentException();

			Connection = @object.Reference.Connection;

			_object = @object;
			_objectName = StringsHelper.TrimStringWithEllipsis(_object.ToString(), 255, "…");
			_referenceName = _object.Reference.ParameterGroup.Name;

			ReferenceId = _object.Reference.Id;
			_objectId = _object._baseObject.Id;
			_classId = _object.Class.Id;
		}

		/// <summary>
		/// Used to rebuild subclasses from server data. The record passes through ValidateData, the
		/// internal constructor copies the common fields, and then the record's ExtendedData is
		/// handed to SetData.
		/// </summary>
		protected ObjectAttachment(ServerConnection connection, object attachmentData)
			: this(connection, ValidateData<Data.Mail.ObjectAttachment>(attachmentData))
		{
			SetData(((Data.Mail.ObjectAttachment)attachmentData).ExtendedData);
		}

		internal ObjectAttachment(ServerConnection connection, Data.Mail.ObjectAttachment objectAttachment)
			: base(objectAttachment)
		{
			Connection = connection;
			_referenceName = objectAttachment.GroupName;
			_objectName = objectAttachment.ObjectName;

			ReferenceId = objectAttachment.GroupId;
			_objectId = objectAttachment.ObjectId;
			_classId = objectAttachment.ClassId;
		}

		/// <summary>
		/// The copy shares the cached object instance and keeps the sign of the object id, so a
		/// not-found state carries over to it.
		/// </summary>
		protected ObjectAttachment(ObjectAttachment source)
		{
			Connection = source.Connection;
			_referenceName = source._referenceName;
			_objectName = source._objectName;

			ReferenceId = source.ReferenceId;
			_objectId = source._objectId;
			_classId = source._classId;

			_object = source._object;
		}

		protected virtual string GetData() { return string.Empty; }
		protected virtual void SetData(string data) { }

		internal override Data.Mail.Attachment ToServerAttachment()
		{
			// Reading Name and ClassId here may load the object, in which case the live values
			// replace the stored ones.
			var attachment = new Data.Mail.ObjectAttachment
			{
				Key = new Data.PrimaryKey { Id = Id },
				GroupId = ReferenceId,
				ObjectId = ObjectId,
				ClassId = ClassId,
				ObjectName = Name,
				GroupName = ReferenceName,
			};

			var type = GetType();
			// Only subclasses write ExtendedType and ExtendedData. A plain ObjectAttachment leaves
			// both unset.
			if (type != typeof(ObjectAttachment))
			{
				attachment.ExtendedType = type.AssemblyQualifiedName;
				attachment.ExtendedData = GetData();
			}

			return attachment;
		}
	}
}
