/*
 * Serializable pointer to an object inside a reference, keyed by the object's Guid and its
 * reference's Guid, with display names, an engaged flag and a cached ReferenceObject that is not
 * serialized. The Create factories copy another ObjectInfo, copy an attachment, or wrap a master
 * reference object that passes state checks. RefreshData fills the cache by grouping entries by
 * ReferenceGuid. For each group it resolves the Reference once, finds the objects by Guid and
 * refreshes the names. GetActualCopy, GetReferenceObjects and GetAttachments run RefreshData
 * without a full reload, then keep only entries whose cache was filled.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Xml.Serialization;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Common.Helpers.XML;
using SelroLia.DOCs.Model.Mail;
using SelroLia.DOCs.Model.Processes.Mail;
using SelroLia.DOCs.Model.References;

namespace SelroLia.DOCs.Model.Processes.Objects
{
	public class ObjectInfo
	{
		public ObjectInfo()
		{
			// XmlSerializer leaves a property untouched when its attribute is absent, so an
			// omitted IsEngaged stays true here, matching DefaultValue(true).
			IsEngaged = true;
		}

		private ObjectInfo(Guid objectGuid, String objectName, Guid referenceGuid, String referenceName,
			Boolean isEngaged, ReferenceObject sourceReferenceObject)
		{
			ObjectGuid = objectGuid;
			// ObjectName is written as an XML attribute, so characters invalid in XML are removed
			// first.
			ObjectName = XmlCleaner.RemoveInvalidXMLChars(objectName);
			ReferenceGuid = referenceGuid;
			ReferenceName = referenceName;
			IsEngaged = isEngaged;
			ReferenceObject = sourceReferenceObject;
		}

		public static ObjectInfo Create(ObjectInfo objectInfo)
		{
			return objectInfo == null
				? null
				: new ObjectInfo(objectInfo.ObjectGuid, objectInfo.ObjectName, objectInfo.ReferenceGuid, objectInfo.ReferenceName, objectInfo.IsEngaged, objectInfo.ReferenceObject);
		}

		public static ObjectInfo Create(ProcessObjectAttachment attachment)
		{
			return attachment == null
				? null
				: new ObjectInfo(attachment.ObjectGuid, attachment.Name, attachment.ReferenceGuid, attachment.ReferenceName, attachment.IsEngaged, attachment.Object);
		}

		public static ObjectInfo Create(ReferenceObject referenceObject, Boolean isEngaged = true, Boolean checkState = true)
		{
			// Non-master objects always give null. With checkState, objects that are added,
			// deleted, in the recycle bin, or locked by any user, the current one included, also
			// give null.
			if (referenceObject == null || !referenceObject.IsMaster)
				return null;

			if (checkState && (referenceObject.IsAdded || referenceObject.IsDeleted || referenceObject.IsInRecycleBin ||
				referenceObject.LockState == ReferenceObjectLockState.LockedByOtherUser || referenceObject.LockState == ReferenceObjectLockState.LockedByCurrentUser))
			{
				return null;
			}

			return new ObjectInfo(referenceObject.Guid, referenceObject.ToString(), referenceObject.Reference.ParameterGroup.ReferenceInfo.Guid, referenceObject.Reference.Name, isEngaged, referenceObject);
		}

		[XmlAttribute]
		public Guid ObjectGuid { get; set; }

		[XmlAttribute]
		public Guid ReferenceGuid { get; set; }

		[XmlAttribute]
		[System.ComponentModel.DefaultValue(true)]
		public Boolean IsEngaged { get; set; }

		[XmlAttribute]
		[System.ComponentModel.DefaultValue(null)]
		public String ObjectName { get; set; }

		[XmlAttribute]
		[System.ComponentModel.DefaultValue(null)]
		public String ReferenceName { get; set; }

		[XmlIgnore]
		public ReferenceObject ReferenceObject { get; private set; }

		public static void RefreshData(IEnumerable<ObjectInfo> objectInfos, ServerConnection connection,
			Boolean fullReload = true, ReferencesStorage storage = null)
		{
			RefreshData(objectInfos, connection, CancellationToken.None, fullReload, storage);
		}

		public static void RefreshData(IEnumerable<ObjectInfo> objectInfos, ServerConnection connection,
			CancellationToken cancellationToken, Boolean fullReload = true, ReferencesStorage storage = null)
		{
			if (objectInfos == null)
				throw new ArgumentNullException(nameof(objectInfos));
			if (connection == null)
				throw new ArgumentNullException(nameof(connection));

			var array = objectInfos.TakeCollection();

			// The filtered copy is built only when a null is actually present.
			if (array.Any(oi => oi == null))
			{
				array = array.Where(oi => oi != null).ToArray();
			}

			if (array.Count == 0)
				return;

			ICollection<ObjectInfo> getData;
			// A full reload clears every cache, so entries whose object is no longer found end up
			// null. Otherwise only entries with an empty cache are looked up.
			if (fullReload)
			{
				foreach (var objectInfo in array)
				{
					objectInfo.ReferenceObject = null;
				}
				getData = array;
			}
			else
			{
				getData = array.Where(oi => oi.ReferenceObject == null).ToArray();
				if (getData.Count == 0)
					return;
			}

			// There is one reference lookup and one Find per reference Guid. Five entries across
			// two references make two Find calls. Cancellation is checked only between groups, so
			// groups already handled keep their new data.
			foreach (var oiGroup in getData.GroupBy(oi => oi.ReferenceGuid))
			{
				if (cancellationToken.IsCancellationRequested)
					return;

				Reference reference;
				if (storage != null)
				{
					reference = storage.Get(oiGroup.Key, throwExceptionIfNotExists: false);
				}
				else
				{
					var s = connection
						.ReferenceCatalog
						.Find(oiGroup.Key)
						?.CreateReference();
					reference = s;
				}

				// When the reference cannot be resolved, its entries are left unchanged.
				if (reference == null)
					continue;

				Guid[] referenceObjectGuids = oiGroup.Select(oi => oi.ObjectGuid).ToArray();
				List<ReferenceObject> referenceObjects;

				// Find calls on the same Reference instance are serialized. The settings scope is
				// disposed straight after the lookup.
				lock (reference)
				{
					using (reference.ClearAndHoldUseConfigurationSettings())
					{
						referenceObjects = reference.Find(referenceObjectGuids);
					}
				}

				foreach (var objectInfo in oiGroup)
				{
					var foundRO = referenceObjects.FirstOrDefault(ro => ro.Guid == objectInfo.ObjectGuid);

					// Objects missing from the result keep their current names and cache.
					if (foundRO == null)
						continue;

					objectInfo.ReferenceName = reference.Name;
					objectInfo.ObjectName = XmlCleaner.RemoveInvalidXMLChars(foundRO.ToString());
					objectInfo.ReferenceObject = foundRO;
				}
			}
		}

		internal void ClearDataCache()
		{
			ReferenceObject = null;
		}

		public override Int32 GetHashCode()
		{
			// Both Guids feed the hash, the same two fields Equals compares.
			return ObjectGuid.GetHashCode() ^ (ReferenceGuid.GetHashCode() * 397);
		}

		/// <summary>
		/// Equality compares both Guids only, so the name and IsEngaged are ignored.
		/// </summary>
		public override Boolean Equals(Object obj)
		{
			var other = obj as ObjectInfo;
			return other != null && other.ObjectGuid == ObjectGuid && other.ReferenceGuid == ReferenceGuid;
		}

		/// <summary>
		/// Only ObjectGuid is compared. The object's reference is not checked.
		/// </summary>
		public Boolean Equals(ReferenceObject obj)
		{
			return obj != null && obj.Guid == ObjectGuid;
		}

		public override String ToString()
		{
			// Gives, for example, "Report / IsEngaged:True".
			return $"{ObjectName}{" / IsEngaged:" + IsEngaged}";
		}

		public static IEnumerable<ObjectInfo> GetActualCopy(IEnumerable<ObjectInfo> objectInfos,
			ServerConnection connection, ReferencesStorage storage = null)
		{
			RefreshData(objectInfos, connection, false, storage);

			// The input is enumerated a second time, so it must yield the same instances that
			// RefreshData updated. The copies are produced lazily.
			return objectInfos
				.Where(oi => oi.ReferenceObject != null)
				.Select(Create);
		}

		public static ReferenceObject[] GetReferenceObjects(IEnumerable<ObjectInfo> objectInfos,
			ServerConnection connection, ReferencesStorage storage = null)
		{
			RefreshData(objectInfos, connection, false, storage);

			return objectInfos
				.Select(oi => oi.ReferenceObject)
				.Where(ro => ro != null).ToArray();
		}

		public static ObjectInfo[] Convert(IEnumerable<ReferenceObject> referenceObjects)
		{
			// A null or empty input gives an empty array. Otherwise objects failing Create's state
			// checks are dropped.
			if (referenceObjects.IsNullOrEmpty())
				return Array.Empty<ObjectInfo>();

			return referenceObjects
				.Select(ro => Create(ro, checkState: true))
				.Where(oi => oi != null)
				.ToArray();
		}

		public static IEnumerable<ObjectInfo> Convert(IEnumerable<ProcessObjectAttachment> attachments)
		{
			// Unlike the ReferenceObject overload, a null input throws rather than returning
			// empty.
			if (attachments == null)
				throw new ArgumentNullException(nameof(attachments));

			return attachments
				.Select(a => Create(a))
				.Where(oi => oi != null);
		}

		public static ProcessObjectAttachment[] GetAttachments(IEnumerable<ObjectInfo> objectInfos,
			ServerConnection connection, ReferencesStorage storage = null)
		{
			RefreshData(objectInfos, connection, false, storage);

			// Each new attachment is built from the refreshed object and keeps the entry's
			// IsEngaged value.
			return objectInfos
				.Where(oi => oi.ReferenceObject != null)
				.Select(oi => new ProcessObjectAttachment(oi.ReferenceObject, oi.IsEngaged))
				.ToArray();
		}
	}
}
