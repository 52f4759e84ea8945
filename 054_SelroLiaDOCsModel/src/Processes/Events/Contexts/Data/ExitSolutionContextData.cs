/*
 * Keeps a comment, a description and a list of object entries for a state exit, each entry flagged
 * as engaged or appendant. The entries come from merges, from IncludeObjects, or from the Objects
 * setter. They are resolved to reference objects on request through the connection and the active
 * action's storage. The list is also propagated by Copy and cleared by DetachAllObjects.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Model.Macros.ObjectModel;
using SelroLia.DOCs.Model.Processes.Objects;
using SelroLia.DOCs.Model.Processes.Objects.Interfaces;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.References.ActiveAction;
using SelroLia.DOCs.Model.References.Procedures;
using SelroLia.DOCs.Model.References.Users;

namespace SelroLia.DOCs.Model.Processes.Events.Contexts.Data
{
	public abstract class ExitSolutionContextData : ExitUserStateContextData
	{
		#region Конструкторы

		public ExitSolutionContextData()
		{
		}

		public ExitSolutionContextData(StateObject state) : base(state)
		{
		}

		public ExitSolutionContextData(StateObject state, ActiveActionReferenceObject activeAction)
			: base(state, activeAction)
		{
		}

		protected ExitSolutionContextData(ExitSolutionContextData data) : base(data)
		{
		}
		#endregion

		public string Comment { get; set; }

		public string Description { get; set; }

		public List<ObjectInfo> Objects
		{
			get => this._objects ?? (this._objects = new List<ObjectInfo>());
			// Null entries are dropped and the value is copied into a new list; assigning null
			// leaves the field null, and the getter then creates an empty list.
			set => this._objects = value?.Where(oi => oi != null).ToList();
		}

		protected override void MergeObjects(List<ObjectInfo> objects, ISupportTask task)
		{
			base.MergeObjects(objects, task);
			// After the base merge, the merged list itself replaces this list by reference.
			this._objects = objects;
		}

		internal override ReferenceObject[] GetAttachedObjects() => this.GetReferenceObjects(getEngaged: true, getAppendant: false);

		internal override ReferenceObject[] GetAppendantObjects() => this.GetReferenceObjects(getEngaged: false, getAppendant: true);

		/// <summary>
		/// Attached objects are the engaged entries and appendant objects the rest; an empty or
		/// missing list gives an empty array without touching storage.
		/// </summary>
		private ReferenceObject[] GetReferenceObjects(bool getEngaged, bool getAppendant)
		{
			if (this._objects.IsNullOrEmpty())
				return Array.Empty<ReferenceObject>();

			ObjectInfo[] objects = this._objects
				.Where(info => info != null && (info.IsEngaged && getEngaged || !info.IsEngaged && getAppendant)).ToArray();

			ReferencesStorage storage = this.ActiveAction?.Reference.Storage;

			return ObjectInfo.GetReferenceObjects(objects, this.Connection, storage);
		}

		internal override void DetachAllObjects() => this.Objects.Clear();

		protected override void IncludeObjects(IEnumerable<ObjectAccessor> objects, bool isEngaged)
        {
			if (objects == null)
				throw new ArgumentNullException(nameof(objects));

			ReferenceObject[] filteredObjects = objects.Select(obj => (ReferenceObject)obj).Where(obj => obj != null).ToArray();

			if (filteredObjects.Length == 0)
				return;

			// Only entries with the same flag are checked, so one object can appear once as
			// engaged and once as appendant.
			Guid[] existingObjectGuids = this.Objects.Where(oi => oi.IsEngaged == isEngaged).Select(obj => obj.ObjectGuid).ToArray();

			ReferenceObject[] filteredObjects2 = filteredObjects
				.Where(obj => obj != null && !existingObjectGuids.Contains(obj.Guid)).ToArray();

			if (filteredObjects2.Length == 0)
				return;

			this.Objects.AddRange(filteredObjects2.Select(obj => ObjectInfo.Create(obj, isEngaged, true)));
		}

		protected internal override void ClearDataCache(bool unregisterData)
		{
			base.ClearDataCache(unregisterData);

			if (this._objects == null)
				return;

			foreach (ObjectInfo info in this._objects)
			{
				info.ClearDataCache();
			}
        }

		protected override void Copy(EventContextData data)
		{
			// Own fields are copied only from an ExitSolutionContextData; the list is a new list
			// holding the same ObjectInfo entries.
			if (data is ExitSolutionContextData exitSolutionData)
            {
				this.Comment = exitSolutionData.Comment;
				this.Description = exitSolutionData.Description;
				this._objects = exitSolutionData._objects?.ToList();
            }

			base.Copy(data);
		}

		private List<ObjectInfo> _objects;
	}
}
