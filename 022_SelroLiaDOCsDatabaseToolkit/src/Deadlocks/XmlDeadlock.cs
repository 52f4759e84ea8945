/*
 * Maps the process and lock elements of a deadlock report into objects that both XmlSerializer and
 * DataContractSerializer can read and write. Each lock lists, by process Id, the processes that
 * own it and the processes that wait on it. ItemLock.AnalyzeProcess matches one process against
 * those lists, stores it in the lock's owner or waiter dictionary and calls
 * DeadlockProcess.AddLockedResource, so the process also points back to the lock. Neither
 * serializer writes these links, so after loading they exist only once AnalyzeProcess has been
 * called for each lock and process pair. Each lock subclass fixes its own ItemLockType and formats
 * Details.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using SelroLia.DOCs.DatabaseObjects;
namespace SelroLia.DOCs.DatabaseToolkit.Deadlocks
{
	/// <summary>
	/// One process in the deadlock, read from the attributes of a process element. Sql is the only
	/// member that is part of the data contract but not read from XML.
	/// </summary>
	[Serializable]
	[DataContract]
	[XmlRoot("process")]
	public class DeadlockProcess
	{
		[DataMember(Order = 1, EmitDefaultValue = false)]
		[XmlAttribute("id")]
		public virtual string Id { get; set; }
		[DataMember(Order = 2, EmitDefaultValue = false)]
		[XmlAttribute("waitresource")]
		public virtual string WaitResource { get; set; }
		/// <summary>
		/// With EmitDefaultValue false, a WaitTime of 0 is left out of data contract output, as are
		/// zero counts and DateTime.MinValue dates.
		/// </summary>
		[DataMember(Order = 3, EmitDefaultValue = false)]
		[XmlAttribute("waittime")]
		public virtual long WaitTime { get; set; }
		[DataMember(Order = 4, EmitDefaultValue = false)]
		[XmlAttribute("transactionname")]
		public virtual string TransactionName { get; set; }
		[DataMember(Order = 5, EmitDefaultValue = false)]
		[XmlAttribute("lasttranstarted")]
		public virtual DateTime LastTranStarted { get; set; }
		[DataMember(Order = 6, EmitDefaultValue = false)]
		[XmlAttribute("lockMode")]
		public virtual string LockMode { get; set; }
		[DataMember(Order = 7, EmitDefaultValue = false)]
		[XmlAttribute("status")]
		public virtual string Status { get; set; }
		[DataMember(Order = 8, EmitDefaultValue = false)]
		[XmlAttribute("trancount")]
		public virtual int TranCount { get; set; }
		[DataMember(Order = 9, EmitDefaultValue = false)]
		[XmlAttribute("lastbatchstarted")]
		public virtual DateTime LastBatchStarted { get; set; }
		[DataMember(Order = 10, EmitDefaultValue = false)]
		[XmlAttribute("lastbatchcompleted")]
		public virtual DateTime LastBatchCompleted { get; set; }
		[DataMember(Order = 11, EmitDefaultValue = false)]
		[XmlAttribute("clientapp")]
		public virtual string ClientApp { get; set; }
		[DataMember(Order = 12, EmitDefaultValue = false)]
		[XmlAttribute("hostname")]
		public virtual string HostName { get; set; }
		[DataMember(Order = 13, EmitDefaultValue = false)]
		[XmlAttribute("loginname")]
		public virtual string LoginName { get; set; }
		[DataMember(Order = 14, EmitDefaultValue = false)]
		[XmlAttribute("currentdb")]
		public virtual long CurrentDbId { get; set; }
		[DataMember(Order = 15, EmitDefaultValue = false)]
		[XmlAttribute("lockTimeout")]
		public virtual long LockTimeout { get; set; }
		[DataMember(Order = 16, EmitDefaultValue = false)]
		[XmlAttribute("isolationlevel")]
		public virtual string Isolationlevel { get; set; }
		[DataMember(Order = 17, EmitDefaultValue = false)]
		[XmlAttribute("xactid")]
		public virtual long XactId { get; set; }
		[DataMember(Order = 18, EmitDefaultValue = false)]
		[XmlIgnore]
		public virtual string Sql { get; set; }
		/// <summary>
		/// The lists are filled only through AddLockedResource and stay null until the first lock
		/// is added.
		/// </summary>
		[IgnoreDataMember]
		[XmlIgnore]
		public virtual List<ItemLock> OwnerForResources { get; set; }
		[IgnoreDataMember]
		[XmlIgnore]
		public virtual List<ItemLock> WaiterForResources { get; set; }
		/// <summary>
		/// Creates the target list on first use and ignores a lock whose Id is already present,
		/// even if it is a different object. A null lock throws.
		/// </summary>
		public void AddLockedResource(ItemLock lockedResource, bool asOwnerProcess)
		{
			if (lockedResource == null) {
				throw new ArgumentNullException("lockedResource");
			}
			if (asOwnerProcess) {
				if (OwnerForResources == null) {
					OwnerForResources = new List<ItemLock>();
				}
				// Id values are compared as strings, so two locks that both have a null Id count
				// as duplicates.
				if (!OwnerForResources.Exists((ItemLock item) => {
					return item.Id == lockedResource.Id;
				})) {
					OwnerForResources.Add(lockedResource);
				}
			} else {
				if (WaiterForResources == null) {
					WaiterForResources = new List<ItemLock>();
				}
				if (!WaiterForResources.Exists((ItemLock item) => {
					return item.Id == lockedResource.Id;
				})) {
					WaiterForResources.Add(lockedResource);
				}
			}
		}
	}
	/// <summary>
	/// One entry of an owner-list, whose Id refers to a DeadlockProcess.Id. The KnownType for the
	/// waiter subclass lets the data contract carry waiter instances where the owner type is
	/// declared.
	/// </summary>
	[Serializable]
	[DataContract]
	[XmlRoot("owner")]
	[KnownType(typeof(DeadlockResourceOwner))]
	[KnownType(typeof(DeadlockResourceWaiter))]
	public class DeadlockResourceOwner
	{
		[DataMember(Order = 1, EmitDefaultValue = false)]
		[XmlAttribute("id")]
		public virtual string Id { get; set; }
		[DataMember(Order = 2, EmitDefaultValue = false)]
		[XmlAttribute("mode")]
		public virtual string Mode { get; set; }
	}
	/// <summary>
	/// It adds no members. It differs from the owner only by its XML element name and its type.
	/// </summary>
	[Serializable]
	[DataContract]
	[XmlRoot("waiter")]
	public class DeadlockResourceWaiter : DeadlockResourceOwner
	{
	}
	[Serializable]
	[DataContract]
	[XmlRoot("filelock")]
	public class FileLock : ItemLock
	{
		/// <summary>
		/// The getter returns a constant and the empty setter throws away whatever value
		/// deserialization supplies. The class alone decides the lock type.
		/// </summary>
		[DataMember(Order = 100, EmitDefaultValue = false)]
		[XmlIgnore]
		public override ItemLockType ItemLockType {
			get {
				return ItemLockType.FileLock;
			}
			set {
			}
		}
		[DataMember(Order = 101, EmitDefaultValue = false)]
		[XmlAttribute("fileid")]
		public virtual string FileId { get; set; }
		[DataMember(Order = 102, EmitDefaultValue = false)]
		[XmlAttribute("subresource")]
		public virtual string Subresource { get; set; }
		/// <summary>
		/// For example, FileId "1" with no Subresource gives "1/-", and with no FileId either it
		/// gives "0/-".
		/// </summary>
		[XmlIgnore]
		public override string Details {
			get {
				var fileId = FileId;
				if (fileId == null)
					fileId = "0";
				var subresource = Subresource ?? "-";
				return fileId + "/" + subresource;
			}
		}
	}
	/// <summary>
	/// The KnownType list lets the data contract serializer rebuild the concrete lock class behind
	/// an ItemLock reference.
	/// </summary>
	[Serializable]
	[DataContract]
	[KnownType(typeof(KeyLock))]
	[KnownType(typeof(RidLock))]
	[KnownType(typeof(PageLock))]
	[KnownType(typeof(FileLock))]
	public abstract class ItemLock : IDeadlockObjectInfo
	{
		[DataMember(Order = 1, EmitDefaultValue = false)]
		[XmlIgnore]
		public abstract ItemLockType ItemLockType { get; set; }
		[DataMember(Order = 2, EmitDefaultValue = false)]
		[XmlAttribute("id")]
		public virtual string Id { get; set; }
		[DataMember(Order = 3, EmitDefaultValue = false)]
		[XmlAttribute("dbid")]
		public virtual string DbId { get; set; }
		[DataMember(Order = 4, EmitDefaultValue = false)]
		[XmlAttribute("objectname")]
		public virtual string ObjectName { get; set; }
		[DataMember(Order = 5, EmitDefaultValue = false)]
		[XmlAttribute("mode")]
		public virtual string Mode { get; set; }
		[DataMember(Order = 6, EmitDefaultValue = false)]
		[XmlAttribute("associatedObjectId")]
		public virtual string AssociatedObjectId { get; set; }
		[DataMember(Order = 7, EmitDefaultValue = false)]
		[XmlArray("owner-list")]
		[XmlArrayItem("owner")]
		public virtual DeadlockResourceOwner[] Owners { get; set; }
		[DataMember(Order = 8, EmitDefaultValue = false)]
		[XmlArray("waiter-list")]
		[XmlArrayItem("waiter")]
		public virtual DeadlockResourceWaiter[] Waiters { get; set; }
		/// <summary>
		/// Keyed by process Id and filled only by AnalyzeProcess. Neither serializer writes them.
		/// </summary>
		[IgnoreDataMember]
		[XmlIgnore]
		public virtual Dictionary<string, DeadlockProcess> OwnerProcesses { get; set; }
		[IgnoreDataMember]
		[XmlIgnore]
		public virtual Dictionary<string, DeadlockProcess> WaiterProcesses { get; set; }
		[XmlIgnore]
		public virtual string Name {
			get	{
				return ObjectName ?? string.Empty;
			}
		}
		[XmlIgnore]
		public abstract string Details { get; }
		/// <summary>
		/// Drops both maps, and the next AnalyzeProcess call recreates them empty. The
		/// back-references already added to processes are left in place.
		/// </summary>
		public void ClearProcesses()
		{
			OwnerProcesses = null;
			WaiterProcesses = null;
		}
		/// <summary>
		/// For example, with Owners ["p1"] and Waiters ["p2"], analyzing process p1 sets
		/// OwnerProcesses["p1"] and adds this lock to p1's owner list. Analyzing p2 sets
		/// WaiterProcesses["p2"] and adds this lock to p2's waiter list. A null process throws.
		/// </summary>
		public void AnalyzeProcess(DeadlockProcess process)
		{
			if (process == null) {
				throw new ArgumentNullException("process");
			}
			if (OwnerProcesses == null) {
				OwnerProcesses = new Dictionary<string, DeadlockProcess>();
			}
			if (WaiterProcesses == null) {
				WaiterProcesses = new Dictionary<string, DeadlockProcess>();
			}
			// A process found in both lists goes into both dictionaries, but asOwner stays true,
			// so on the process side it is recorded only as an owner.
			var anyUse = false;
			var asOwner = false;
			if ((Owners != null) && (Owners.Length > 0)) {
				var owner = Array.Find(Owners, (DeadlockResourceOwner item) => {
					return item.Id == process.Id;
				});
				if (owner != null) {
					// Assigning through the indexer replaces an earlier entry for the same Id, so
					// analyzing the same process again does not throw.
					OwnerProcesses[owner.Id] = process;
					anyUse = true;
					asOwner = true;
				}
			}
			if ((Waiters != null) && (Waiters.Length > 0)) {
				var waiter = Array.Find(Waiters, (DeadlockResourceWaiter item) => {
					return item.Id == process.Id;
				});
				if (waiter != null) {
					WaiterProcesses[waiter.Id] = process;
					anyUse = true;
				}
			}
			// A process found in neither list is left unchanged, although both dictionaries have
			// still been created.
			if (anyUse) {
				process.AddLockedResource(this, asOwner);
			}
		}
	}
	[Serializable]
	[DataContract]
	[XmlRoot("keylock")]
	public class KeyLock : ItemLock
	{
		[DataMember(Order = 100, EmitDefaultValue = false)]
		[XmlIgnore]
		public override ItemLockType ItemLockType {
			get {
				return ItemLockType.KeyLock;
			}
			set {
			}
		}
		[DataMember(Order = 101, EmitDefaultValue = false)]
		[XmlAttribute("hobtid")]
		public virtual string HoBtId { get; set; }
		[DataMember(Order = 102, EmitDefaultValue = false)]
		[XmlAttribute("indexname")]
		public virtual string IndexName { get; set; }
		/// <summary>
		/// Shows the index name, or an empty string if there is none.
		/// </summary>
		[XmlIgnore]
		public override string Details {
			get {
				return IndexName ?? string.Empty;
			}
		}
	}
	/// <summary>
	/// PageLock inherits FileId and PageId from RidLock. Its member orders start at 200 so that
	/// they follow RidLock's 100 to 102.
	/// </summary>
	[Serializable]
	[DataContract]
	[XmlRoot("pagelock")]
	public class PageLock : RidLock
	{
		[DataMember(Order = 200, EmitDefaultValue = false)]
		[XmlIgnore]
		public override ItemLockType ItemLockType {
			get {
				return ItemLockType.PageLock;
			}
			set {
			}
		}
		[DataMember(Order = 201, EmitDefaultValue = false)]
		[XmlAttribute("subresource")]
		public virtual string Subresource { get; set; }
		[XmlIgnore]
		public override string Details {
			// For example, FileId "1", PageId "42" and no Subresource give "1.42/-".
			get {
				var str = Subresource ?? "-";
				return base.Details + "/" + str;
			}
		}
	}
	[Serializable]
	[DataContract]
	[XmlRoot("ridlock")]
	public class RidLock : ItemLock
	{
		[DataMember(Order = 100, EmitDefaultValue = false)]
		[XmlIgnore]
		public override ItemLockType ItemLockType {
			get {
				return ItemLockType.RidLock;
			}
			set {
			}
		}
		[DataMember(Order = 101, EmitDefaultValue = false)]
		[XmlAttribute("fileid")]
		public virtual string FileId { get; set; }
		[DataMember(Order = 102, EmitDefaultValue = false)]
		[XmlAttribute("pageid")]
		public virtual string PageId { get; set; }
		/// <summary>
		/// Joins the file and page as "file.page" and uses "0" for a missing part, so a lock with
		/// neither gives "0.0".
		/// </summary>
		[XmlIgnore]
		public override string Details {
			get {
				var fileId = FileId;
				if (fileId == null)
					fileId = "0";
				var pageId = PageId ?? "0";
				return fileId + "." + pageId;
			}
		}
	}
}
