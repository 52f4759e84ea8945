/*
 * Edits one class of a reference or object list: an existing ClassObject, or a new one that may
 * derive from a base class. Changes collect in a working data record and in state-tracking
 * collections until Save or SaveAsync. Each save builds a ClassObjectChanges set of added and
 * deleted identifiers and sends it with the record to the server. It then copies those changes
 * into the local record, creates or updates the model class, patches the child lists of parent
 * classes and resets the builder so it can be used again. Static Delete methods check a class and
 * then remove it.
 */
namespace SelroLia.DOCs.Model.Structure.Builders
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using System.Threading;
	using System.Threading.Tasks;
	using SelroLia.DOCs.Common;
	using SelroLia.DOCs.Data;
	using SelroLia.DOCs.Model.Classes;
	using SelroLia.DOCs.Model.References;
	using SelroLia.DOCs.Model.References.Revisions;
	using SelroLia.DOCs.Model.Search;
	using SelroLia.DOCs.Model.Stages;
	using SelroLia.DOCs.Resources;
	using GroupActivityStatus = SelroLia.DOCs.Model.Structure.GroupActivityStatus;
	using ParameterGroup = SelroLia.DOCs.Model.Structure.ParameterGroup;
	using PropertiesDisplayType = SelroLia.DOCs.Model.Classes.PropertiesDisplayType;
	using Strings = SelroLia.DOCs.Resources.Strings;
	
	/// <summary>
	/// When Class is null the builder describes an unsaved class (IsAdded is true). The first
	/// successful Save sets Class, so any later save takes the update path.
	/// </summary>
	public class ClassObjectBuilder
	{
		/// <summary>
		/// Working copy of the stored record. For a new class the constructor creates it at once.
		/// For an existing class it stays null until Data first clones Class.Source, and Reset sets
		/// it back to null after each save.
		/// </summary>
		private SelroLia.DOCs.Data.ClassObject _data;
		/// <summary>
		/// Covers scalar property edits only; collection and attribute edits are tracked by those
		/// objects and combined in IsModified.
		/// </summary>
		private bool _modified;
		/// <summary>
		/// Null means the class has no icon of its own, so Icon falls back to the class or base
		/// icon and Save writes an empty byte array.
		/// </summary>
		private IconImage _icon;
		private SelroLia.DOCs.Model.Stages.Scheme _scheme;
		private SelroLia.DOCs.Model.Stages.SchemeStage _defaultStage;
		private SelroLia.DOCs.Model.Classes.ClassObjectAttributes _attributes;
		/// <summary>
		/// Cache for the editable master-class list, used only while InheritMasterObjectClasses is
		/// false; Reset clears it.
		/// </summary>
		private ClassObjectCollection _masterObjectClasses;
		private SelroLia.DOCs.Model.References.ObjectFormat _objectFormat;
		
		public ClassObjectBuilder(SelroLia.DOCs.Model.Classes.ClassObject classObject)
			: this(classObject, true)
		{
		}
		
		/// <summary>
		/// With checkActivityStatus, editing is refused while the reference group's status is
		/// Normal. System classes are always refused. The record is not cloned here; Data clones it
		/// on first use.
		/// </summary>
		internal ClassObjectBuilder(SelroLia.DOCs.Model.Classes.ClassObject classObject, bool checkActivityStatus)
		{
			if (classObject == null)
				throw new ArgumentNullException(nameof(classObject));
			if (checkActivityStatus && classObject.Classes.Owner.ReferenceGroup.ActivityStatus == GroupActivityStatus.Normal)
				throw new InvalidOperationException(String.Format(Strings.Messages.ShouldDeactivateReference, classObject.Classes.Owner.ReferenceGroup));
			if (classObject.Source.SystemType == SelroLia.DOCs.Data.SystemObjectType.System)
				throw new InvalidOperationException(String.Format(Strings.Messages.CannotEditSystemObject, classObject));

			Classes = classObject.Classes;
			Class = classObject;
			Base = classObject.Base;
			// Leaving _icon null for a class that uses its base icon keeps Icon following
			// Class.Icon instead of pinning a copy.
			_icon = classObject.UseBaseClassIcon ? null : classObject.Icon;
			_scheme = classObject.Scheme;
			_defaultStage = classObject.DefaultStage;
			_objectFormat = classObject.ObjectFormat;
			
			ParameterGroups = new ParameterGroupCollection(this, classObject.ParameterGroups);
			SwappedToSelfParameterGroups = new SwappedToSelfCollection(this, classObject.SwappedToSelfParameterGroups);
			// The collections start from the current relations, so their added and deleted items
			// later give exactly the edits made through this builder.
			ChildObjectClasses = new ClassObjectCollection(Classes, classObject.ChildObjectClasses.ToArray(), false);
			ParentObjectClasses = new ClassObjectCollection(Classes, classObject.GetParentObjectClasses(), false);
		}
		
		/// <summary>
		/// A null base makes the new class a root class of the tree.
		/// </summary>
		public ClassObjectBuilder(ClassTree classes)
			: this(classes, null)
		{
		}
		
		public ClassObjectBuilder(ClassTree classes, SelroLia.DOCs.Model.Classes.ClassObject baseClass)
			: this(classes, baseClass, true)
		{
			Data.UseBaseClassIcon = true;
		}
		
		/// <summary>
		/// Builds an unsaved class. The record comes from CreateData, which is virtual so a derived
		/// builder can supply its own record type, and it is filled with defaults before any base
		/// is applied.
		/// </summary>
		internal ClassObjectBuilder(ClassTree classes, SelroLia.DOCs.Model.Classes.ClassObject baseClass, bool checkActivityStatus)
		{
			if (classes == null)
				throw new ArgumentNullException(nameof(classes));
			if (checkActivityStatus && classes.Owner.ReferenceGroup.ActivityStatus == GroupActivityStatus.Normal)
				throw new InvalidOperationException(String.Format(Strings.Messages.ShouldDeactivateReference, classes.Owner.ReferenceGroup));

			Classes = classes;
			_data = CreateData();
			Data.GroupId = Classes.Owner.Id;
			Data.UseBaseClassIcon = true;
			Data.Name = String.Empty;
			Data.Description = String.Empty;
			// Root creation is allowed unless the hierarchy is Complex; in a Simple hierarchy a
			// derived class copies the base's setting below.
			Data.CanCreateInRoot = classes.Owner.HierarchyType != ReferenceHierarchyType.Complex;
			if (baseClass != null)
			{
				// The base must belong to this same class tree.
				if (baseClass.Classes != classes)
					throw new ArgumentException();
				Base = baseClass;
				Data.BaseClassId = Base.Id;
				Data.UseBaseClassIcon = Base.UseBaseClassIcon;
				if (Classes.Owner.HierarchyType == ReferenceHierarchyType.Simple)
					Data.CanCreateInRoot = Base.Source.CanCreateInRoot;
				
				// Seeding from the base makes inherited groups part of the starting state.
				// GetClassObjectChanges then sends only groups added later, but it sends whole
				// child and parent lists for a new class.
				ParameterGroups = new ParameterGroupCollection(this, baseClass.ParameterGroups);
				SwappedToSelfParameterGroups = new SwappedToSelfCollection(this, baseClass.SwappedToSelfParameterGroups);
				ChildObjectClasses = new ClassObjectCollection(Classes, baseClass.ChildObjectClasses.ToArray(), false);
				ParentObjectClasses = new ClassObjectCollection(Classes, baseClass.GetParentObjectClasses(), false);
			}
			else
			{
				// For a root class of a one-to-many table, inheriting would mean every master
				// class. Turning inheritance off makes MasterObjectClasses start from the master
				// classes whose OneToManyTables list this table.
				if (Classes.Owner.IsTableOneToMany)
					Data.InheritMasterObjectClasses = false;
				
				ParameterGroups = new ParameterGroupCollection(this, new GroupCollection<ParameterGroup>(Classes.Owner));
				SwappedToSelfParameterGroups = new SwappedToSelfCollection(this, Array.Empty<ParameterGroup>());
				ChildObjectClasses = new ClassObjectCollection(Classes, Array.Empty<SelroLia.DOCs.Model.Classes.ClassObject>(), false);
				ParentObjectClasses = new ClassObjectCollection(Classes, Array.Empty<SelroLia.DOCs.Model.Classes.ClassObject>(), false);
			}
		}
		
		/// <summary>
		/// Throws only when no record exists and no Class exists to clone. After Reset the next
		/// access clones the freshly saved Class.Source.
		/// </summary>
		internal SelroLia.DOCs.Data.ClassObject Data
		{
			get
			{
				if (_data == null)
				{
					if (Class == null)
						throw new InvalidOperationException();
					_data = Class.Source.Clone();
				}
				return _data;
			}
		}

		internal virtual SelroLia.DOCs.Data.ClassObject CreateData() => new SelroLia.DOCs.Data.ClassObject();

		public ClassTree Classes
		{
			get;
			private set;
		}
		
		public SelroLia.DOCs.Model.Classes.ClassObject Class
		{
			get;
			private set;
		}
		
		public SelroLia.DOCs.Model.Classes.ClassObject Base
		{
			get;
			private set;
		}
		
		public ParameterGroupCollection ParameterGroups
		{
			get;
			private set;
		}
		
		public SwappedToSelfCollection SwappedToSelfParameterGroups
		{
			get;
			private set;
		}
		
		public ClassObjectCollection ChildObjectClasses
		{
			get;
			private set;
		}
		
		public ClassObjectCollection ParentObjectClasses
		{
			get;
			private set;
		}
		
		/// <summary>
		/// Returns null outside one-to-many tables. While inheriting, each call builds a new
		/// read-only list from the base's master classes, or from all master classes for a root
		/// class, so it cannot be edited. Otherwise an editable list is built once and cached. A
		/// new root class takes classes that list this table, a new derived class copies the base's
		/// list (read-only) and an existing class uses its current list.
		/// </summary>
		public ClassObjectCollection MasterObjectClasses
		{
			get
			{
				if (!Classes.Owner.IsTableOneToMany)
					return null;
				ClassTree parentClasses = Classes.Owner.MasterGroup.Classes;
				if (InheritMasterObjectClasses)
				{
					if (Base == null)
						return new ClassObjectCollection(parentClasses, parentClasses.AllClasses, true);
					return new ClassObjectCollection(parentClasses, Base.MasterObjectClasses, true);
				}
				if (_masterObjectClasses == null)
				{
					if (Class == null)
					{
						if (Base == null)
						{
							IEnumerable<SelroLia.DOCs.Model.Classes.ClassObject> source = parentClasses.AllClasses.Where(c => c.OneToManyTables.Contains(Classes.Owner));
							_masterObjectClasses = new ClassObjectCollection(parentClasses, source, false);
						}
						else
						{
							_masterObjectClasses = new ClassObjectCollection(parentClasses, Base.MasterObjectClasses, true);
						}
					}
					else
					{
						_masterObjectClasses = new ClassObjectCollection(parentClasses, Class.MasterObjectClasses, false);
					}
				}
				return _masterObjectClasses;
			}
		}

		/// <summary>
		/// Created on first use by the tree. Until then IsModified ignores attributes, so
		/// attributes that were never read never count as changed.
		/// </summary>
		public ClassObjectAttributes Attributes
		{
			get
			{
				if (_attributes == null)
				{
					_attributes = Classes.CreateClassObjectAttributes(this);
				}
				return _attributes;
			}
		}

		public bool IsAdded
		{
			get { return Class == null; }
		}
		
		/// <summary>
		/// True if any scalar setter changed a value or any tracked collection or attribute set
		/// reports edits.
		/// </summary>
		public virtual bool IsModified
		{
			get
			{
				return _modified ||
					ParameterGroups.IsModified ||
					SwappedToSelfParameterGroups.IsModified ||
					(_attributes != null && _attributes.IsModified) ||
					ParentObjectClasses.IsModified ||
					ChildObjectClasses.IsModified ||
					(_masterObjectClasses != null && _masterObjectClasses.IsModified)
				;
			}
		}
		
		protected void SetModified()
		{
			_modified = true;
		}
		
		/// <summary>
		/// A new class is always saved, even with no edits. An unchanged existing class returns at
		/// once.
		/// </summary>
		public virtual void Save()
		{
			if (!IsModified && !IsAdded)
				return;

			// The icon is written on every save. Null becomes an empty array, so clearing the icon
			// is sent like any other value.
			Data.Icon = _icon == null ? Array.Empty<byte>() : _icon.GetServerValue();
			// Otherwise the cloned record keeps its serialized attributes unchanged.
			if (IsAdded || (_attributes != null && _attributes.IsModified))
			{
				Data.Attributes = Attributes.Serialize();
			}

			// The change set is read from the collection states before anything is sent, so the
			// hooks and the server see the same lists.
			var changes = GetClassObjectChanges();

			// OnSaving can throw and stop the save before any server call.
			OnSaving(changes);
			// Data on the line above has already made sure _data is non-null. The key returned by
			// the server identifies the saved class from now on.
			_data.Key = Classes.Owner.Connection.Server.SaveClassObject(Data, changes, null);
			// The change set is copied into the local record, so it matches what the server stored
			// without being reloaded before it becomes Class.Source.
			_data.ParameterGroups.AddRange(changes.AddedParameterGroups);
			foreach (var g in changes.DeletedParameterGroups)
			{
				_data.ParameterGroups.Remove(g);
			}
			_data.SwappedToSelfParameterGroups.AddRange(changes.AddedSwappedToSelfParameterGroups);
			foreach (var g in changes.DeletedSwappedToSelfParameterGroups)
			{
				_data.SwappedToSelfParameterGroups.Remove(g);
			}
			_data.ChildObjectClasses.AddRange(changes.AddedChildObjectClasses);
			foreach (var c in changes.DeletedChildObjectClasses)
			{
				_data.ChildObjectClasses.Remove(c);
			}
			_data.MasterObjectClasses.AddRange(changes.AddedMasterObjectClasses);
			foreach (var g in changes.DeletedMasterObjectClasses)
			{
				_data.MasterObjectClasses.Remove(g);
			}
			OnSave(changes);
			
			// A new class is created from the record, linked to its base and added to the tree.
			// Each chosen parent then gets the new GUID in its child list, and its cached
			// ChildObjectClasses is set to null so it is rebuilt. Classes of related list tables
			// are updated last.
			if (IsAdded)
			{
				Class = Classes.CreateClassObject(_data);
				if (Class == null)
					throw new InvalidOperationException();
				Class.Base = Base;
				Class.Add();
				foreach (SelroLia.DOCs.Model.Classes.ClassObject parentClass in ParentObjectClasses)
				{
					parentClass.Source.ChildObjectClasses.Add(_data.Key.Guid);
					parentClass.ChildObjectClasses = null;
				}
				AddNewClassToListObjectsMasterObjectClasses();
			}
			else
			{
				// An existing class takes the updated record. Only parents added or removed in
				// this session get their child lists patched.
				Class.Source = _data;
			
				foreach (SelroLia.DOCs.Model.Classes.ClassObject parentClassObject in ParentObjectClasses.GetAddedItems())
				{
					parentClassObject.Source.ChildObjectClasses.Add(_data.Key.Guid);
					parentClassObject.ChildObjectClasses = null;
				}
				foreach (SelroLia.DOCs.Model.Classes.ClassObject c in ParentObjectClasses.GetDeletedItems())
				{
					c.Source.ChildObjectClasses.Remove(_data.Key.Guid);
					c.ChildObjectClasses = null;
				}
			}
			Class.Initialize(Base, null);
			// Rebases every tracked collection on the saved type, so the next Save sees no
			// leftover added or deleted items. _icon is reloaded from Class as in the constructor.
			Reset();
		}

		/// <summary>
		/// Follows the same steps as Save, but runs the hooks, the server call, initialization and
		/// the propagation step asynchronously. The local lists are updated in a different order,
		/// but each list is updated on its own.
		/// </summary>
		public virtual async Task SaveAsync(CancellationToken token = default)
		{
			if (!IsModified && !IsAdded)
				return;

			Data.Icon = _icon == null ? Array.Empty<byte>() : _icon.GetServerValue();
			if (IsAdded || (_attributes != null && _attributes.IsModified))
			{
				Data.Attributes = Attributes.Serialize();
			}

			var changes = GetClassObjectChanges();

			await OnSavingAsync(changes, token).ConfigureAwait(false);
			// The record is captured before the await so the returned key is written into the same
			// record that was sent.
			var data = _data;
			data.Key = await Classes.Owner.Connection.Server.SaveClassObjectAsync(Data, changes, token).ConfigureAwait(false);
			_data.ParameterGroups.AddRange(changes.AddedParameterGroups);
			foreach (var g in changes.DeletedParameterGroups)
			{
				_data.ParameterGroups.Remove(g);
			}
			_data.ChildObjectClasses.AddRange(changes.AddedChildObjectClasses);
			foreach (var c in changes.DeletedChildObjectClasses)
			{
				_data.ChildObjectClasses.Remove(c);
			}
			_data.MasterObjectClasses.AddRange(changes.AddedMasterObjectClasses);
			foreach (var g in changes.DeletedMasterObjectClasses)
			{
				_data.MasterObjectClasses.Remove(g);
			}
			_data.SwappedToSelfParameterGroups.AddRange(changes.AddedSwappedToSelfParameterGroups);
			foreach (var g in changes.DeletedSwappedToSelfParameterGroups)
			{
				_data.SwappedToSelfParameterGroups.Remove(g);
			}
			OnSave(changes);

			if (IsAdded)
			{
				Class = Classes.CreateClassObject(_data) ?? throw new InvalidOperationException();
				Class.Base = Base;
				Class.Add();
				foreach (SelroLia.DOCs.Model.Classes.ClassObject parentClass in ParentObjectClasses)
				{
					parentClass.Source.ChildObjectClasses.Add(_data.Key.Guid);
					parentClass.ChildObjectClasses = null;
				}
				await AddNewClassToListObjectsMasterObjectClassesAsync(token).ConfigureAwait(false);
			}
			else
			{
				Class.Source = _data;

				foreach (var parentClassObject in ParentObjectClasses.GetAddedItems())
				{
					parentClassObject.Source.ChildObjectClasses.Add(_data.Key.Guid);
					parentClassObject.ChildObjectClasses = null;
				}
				foreach (var parentClassObject in ParentObjectClasses.GetDeletedItems())
				{
					parentClassObject.Source.ChildObjectClasses.Remove(_data.Key.Guid);
					parentClassObject.ChildObjectClasses = null;
				}
			}
			await Class.InitializeAsync(Base, null, token).ConfigureAwait(false);
			Reset();
		}

		/// <summary>
		/// Added groups are sent as GUIDs, and groups with IsReference are left out; deletions
		/// include every removed group. Parents are sent by Id, children and masters by GUID.
		/// Example: an existing class has children A and B; removing B and adding C gives
		/// AddedChildObjectClasses [C] and DeletedChildObjectClasses [B].
		/// </summary>
		private ClassObjectChanges GetClassObjectChanges()
		{
			ClassObjectChanges changes = new ClassObjectChanges();

			changes.AddedParameterGroups.AddRange(ParameterGroups.GetAddedItems().Where(g => !g.IsReference).Select(g => g.Guid));
			changes.AddedSwappedToSelfParameterGroups.AddRange(SwappedToSelfParameterGroups.GetAddedItems().Where(g => !g.IsReference).Select(g => g.Guid));
			// A new class has no stored relations, so whole child, parent and master lists count
			// as added.
			if (IsAdded)
			{
				changes.AddedChildObjectClasses.AddRange(ChildObjectClasses.Select(c => c.Guid));
				changes.AddedParentObjectClasses.AddRange(ParentObjectClasses.Select(c => c.Id));
				if (!InheritMasterObjectClasses)
					changes.AddedMasterObjectClasses.AddRange(MasterObjectClasses.Select(c => c.Guid));
			}
			else
			{
				changes.DeletedParameterGroups.AddRange(ParameterGroups.GetDeletedItems().Select(g => g.Guid));
				changes.DeletedSwappedToSelfParameterGroups.AddRange(SwappedToSelfParameterGroups.GetDeletedItems().Select(g => g.Guid));
				changes.AddedChildObjectClasses.AddRange(ChildObjectClasses.GetAddedItems().Select(c => c.Guid));
				changes.DeletedChildObjectClasses.AddRange(ChildObjectClasses.GetDeletedItems().Select(c => c.Guid));
				changes.AddedParentObjectClasses.AddRange(ParentObjectClasses.GetAddedItems().Select(c => c.Id));
				changes.DeletedParentObjectClasses.AddRange(ParentObjectClasses.GetDeletedItems().Select(c => c.Id));
				if (!InheritMasterObjectClasses)
					AddMasterObjectClassesChanges(changes);
			}

			return changes;
		}

		/// <summary>
		/// Called only when the builder does not inherit. If the stored class did inherit, the
		/// collection was not tracked against the stored list, so the full lists are compared as
		/// sets. Example: Data.MasterObjectClasses {X} and current {X, Y} give added [Y] and
		/// deleted [].
		/// </summary>
		private void AddMasterObjectClassesChanges(ClassObjectChanges changes)
		{
			IEnumerable<Guid> added;
			IEnumerable<Guid> deleted;
			if (Class.InheritMasterObjectClasses)
			{
				added = MasterObjectClasses.Select(c => c.Guid).Except(this.Data.MasterObjectClasses);
				deleted = this.Data.MasterObjectClasses.Except(MasterObjectClasses.Select(c => c.Guid));
			}
			else
			{
				added = MasterObjectClasses.GetAddedItems().Select(c => c.Guid);
				deleted = MasterObjectClasses.GetDeletedItems().Select(c => c.Guid);
			}

			changes.AddedMasterObjectClasses.AddRange(added);
			changes.DeletedMasterObjectClasses.AddRange(deleted);
		}

		/// <summary>
		/// Rebases the builder on the saved Class. Clearing _data makes the next Data access clone
		/// the new source. Touching Attributes here creates the attribute set if it did not exist
		/// yet.
		/// </summary>
		private void Reset()
		{
			_data = null;
			_modified = false;
			_icon = Class.UseBaseClassIcon ? null : Class.Icon;
			_masterObjectClasses = null;
			ParameterGroups.Reset(Class.ParameterGroups);
			SwappedToSelfParameterGroups.Reset(Class.SwappedToSelfParameterGroups);
			ParentObjectClasses.Reset(Class.GetParentObjectClasses());
			ChildObjectClasses.Reset(Class.ChildObjectClasses);
			Attributes.IsModified = false;
		}

		/// <summary>
		/// Runs only for a new class that has a base; with no base, tables is null and nothing
		/// happens. In each to-many table of the base, every root class and every class that does
		/// not inherit masters gets the new class added to its master list. Each one is saved by
		/// its own builder, which repeats the activity-status check and makes a separate server
		/// call.
		/// </summary>
		private void AddNewClassToListObjectsMasterObjectClasses()
		{
			var tables = Base?.GetToManyTables().ToArray();
			if (!tables.IsNullOrEmpty())
			{
				foreach (ParameterGroup parameterGroup in tables)
				{
					foreach (var classObject in parameterGroup.Classes.AllClasses
						.Where(c => c.Base == null || !c.InheritMasterObjectClasses))
					{
						ClassObjectBuilder classObjectBuilder = new ClassObjectBuilder(classObject);
						classObjectBuilder.MasterObjectClasses.Add(Class);
						classObjectBuilder.Save();
					}
				}
			}
		}
		private async ValueTask AddNewClassToListObjectsMasterObjectClassesAsync(CancellationToken token = default)
		{
			var tables = Base?.GetToManyTables().ToArray();
			if (!tables.IsNullOrEmpty())
			{
				foreach (ParameterGroup parameterGroup in tables)
				{
					foreach (var classObject in (await parameterGroup.GetClassesAsync(token).ConfigureAwait(false)).AllClasses
						.Where(c => c.Base == null || !c.InheritMasterObjectClasses))
					{
						ClassObjectBuilder classObjectBuilder = new ClassObjectBuilder(classObject);
						classObjectBuilder.MasterObjectClasses.Add(Class);
						await classObjectBuilder.SaveAsync(token).ConfigureAwait(false);
					}
				}
			}
		}

		/// <summary>
		/// Only a naming rule set on this class is checked. A null rule passes, because the
		/// comparison with false is false for null; a resolved rule that reports unavailable stops
		/// the save.
		/// </summary>
		internal virtual void OnSaving(ClassObjectChanges changes)
		{
			if (!InheritRevisionNamingRule)
			{
				if (RevisionNamingRule?.IsAvailable() == false)
					throw new InvalidOperationException(Strings.Messages.RevisionNamingRuleUnavailableError);
			}
		}

		/// <summary>
		/// Async form of OnSaving, resolving the rule through GetRevisionNamingRuleAsync.
		/// </summary>
		internal virtual async ValueTask OnSavingAsync(ClassObjectChanges changes, CancellationToken token = default)
		{
			if (InheritRevisionNamingRule)
				return;

			var revisionNamingRuleObject = await GetRevisionNamingRuleAsync(token).ConfigureAwait(false);
			if (revisionNamingRuleObject == null)
				return;

			if (!await revisionNamingRuleObject.IsAvaliableAsync(token).ConfigureAwait(false))
				throw new InvalidOperationException(Strings.Messages.RevisionNamingRuleUnavailableError);
		}

		/// <summary>
		/// Hook called after the local record is updated and before the model class is created or
		/// updated; it does nothing here.
		/// </summary>
		internal virtual void OnSave(ClassObjectChanges changes)
		{
		}

		public static void Delete(SelroLia.DOCs.Model.Classes.ClassObject classObject)
		{
			Delete(classObject, true);
		}

		public static Task DeleteAsync(SelroLia.DOCs.Model.Classes.ClassObject classObject, CancellationToken token = default)
		{
			return DeleteAsync(classObject, true, token);
		}

		/// <summary>
		/// The server deletes first, and the model class is removed only if that call returns
		/// without throwing.
		/// </summary>
		internal static void Delete(SelroLia.DOCs.Model.Classes.ClassObject classObject, bool checkActivityStatus)
		{
			ValidateDelete(classObject, checkActivityStatus);
			classObject.MainGroup.Connection.Server.DeleteClassObject(classObject.Source.Key, null);
			classObject.Remove();
		}

		internal static async Task DeleteAsync(SelroLia.DOCs.Model.Classes.ClassObject classObject, bool checkActivityStatus, CancellationToken token = default)
		{
			ValidateDelete(classObject, checkActivityStatus);
			await classObject.MainGroup.Connection.Server.DeleteClassObjectAsync(classObject.Source.Key, token).ConfigureAwait(false);
			classObject.Remove();
		}

		/// <summary>
		/// Refuses to delete a class that has child classes, any class other than NotSystem, or the
		/// only class in its tree. The activity check here reads the status of Classes.Owner.
		/// </summary>
		private static void ValidateDelete(SelroLia.DOCs.Model.Classes.ClassObject classObject, bool checkActivityStatus)
		{
			if (classObject == null)
				throw new ArgumentNullException(nameof(classObject));
			if (checkActivityStatus && classObject.Classes.Owner.ActivityStatus == GroupActivityStatus.Normal)
				throw new InvalidOperationException(String.Format(Strings.Messages.ShouldDeactivateReference, classObject.Classes.Owner));
			if (classObject.ChildClasses.Count > 0)
				throw new ArgumentException(Strings.Messages.CannotDeleteType, nameof(classObject));
			if (classObject.Source.SystemType != SelroLia.DOCs.Data.SystemObjectType.NotSystem)
				throw new InvalidOperationException(String.Format(Strings.Messages.CannotDeleteSystemObject, classObject));
			if (classObject.Classes.AllClasses.Count == 1)
				throw new InvalidOperationException(classObject.Classes.Owner.IsReference ? Strings.Messages.NoTypesInReference : Strings.Messages.NoTypesInObjectList);
		}
		
		/// <summary>
		/// Fallback order: the builder's own icon, then the existing class's icon, then the icon
		/// worked out from base, owner and UseBaseClassIcon.
		/// </summary>
		public IconImage Icon
		{
			get
			{
				return _icon ?? (Class != null ? Class.Icon : SelroLia.DOCs.Model.Classes.ClassObject.GetClassIcon(Base, Classes.Owner, UseBaseClassIcon));
			}
			// Changes are ignored without an error when CanChangeIcon is false. Setting an icon
			// equal to the current effective one does nothing and keeps the base-icon flag.
			set
			{
				if (!CanChangeIcon)
					return;

				if (Icon != value)
				{
					_icon = value;
					UseBaseClassIcon = false;
					SetModified();
				}
			}
		}

		/// <summary>
		/// Always true for a new class. An existing class is locked when its main group reports
		/// IsObjectsInstancesImpl.
		/// </summary>
		public bool CanChangeIcon
		{
			get { return !(Class?.MainGroup.IsObjectsInstancesImpl ?? false); }
		}

		/// <summary>
		/// Like the simple setters after it, assigning an equal value leaves the builder
		/// unmodified.
		/// </summary>
		public string Name
		{
			get
			{
				return Data.Name;
			}
			set
			{
				if (Name != value)
				{
					Data.Name = value;
					SetModified();
				}
			}
		}
		
		public string Comment
		{
			get { return Data.Description; }
			set
			{
				if (Comment != value)
				{
					Data.Description = value;
					SetModified();
				}
			}
		}
		
		public bool IsAbstract
		{
			get { return Data.Abstract; }
			set
			{
				if (IsAbstract != value)
				{
					Data.Abstract = value;
					SetModified();
				}
			}
		}
		
		public bool IsSealed
		{
			get { return Data.Sealed; }
			set
			{
				if (IsSealed != value)
				{
					Data.Sealed = value;
					SetModified();
				}
			}
		}
		
		/// <summary>
		/// Turning it on drops the own icon so Icon falls back. Turning it off leaves _icon null,
		/// and Icon still shows the fallback until an icon is set.
		/// </summary>
		public bool UseBaseClassIcon
		{
			get { return Data.UseBaseClassIcon; }
			set
			{
				if (UseBaseClassIcon != value)
				{
					if (value)
						_icon = null;
					Data.UseBaseClassIcon = value;
					SetModified();
				}
			}
		}
		
		/// <summary>
		/// Editable only in a Simple hierarchy; other hierarchies throw only when the value would
		/// really change.
		/// </summary>
		public bool CanCreateInRoot
		{
			get { return Data.CanCreateInRoot; }
			set
			{
				if (CanCreateInRoot != value)
				{
					if (Classes.Owner.HierarchyType != ReferenceHierarchyType.Simple)
						throw new NotSupportedException();
					Data.CanCreateInRoot = value;
					SetModified();
				}
			}
		}

		public bool SupportsSaveAndCreate
		{
			get { return Data.SupportsSaveAndCreate; }
			set
			{
				if (SupportsSaveAndCreate != value)
				{
					Data.SupportsSaveAndCreate = value;
					SetModified();
				}
			}
		}

		public bool? ShowChangeCommandInObjectProperties
		{
			get
			{
				return Data.ShowChangeCommandInObjectProperties;
			}
			set
			{
				if (ShowChangeCommandInObjectProperties != value)
				{
					Data.ShowChangeCommandInObjectProperties = value;
					SetModified();
				}
			}
		}

		/// <summary>
		/// Converts between the model and data enums by their underlying value.
		/// </summary>
		public PropertiesDisplayType PropertiesDisplayType
		{
			get
			{
				return (PropertiesDisplayType)Data.PropertiesDisplayType;
			}
			set
			{
				if (PropertiesDisplayType != value)
				{
					Data.PropertiesDisplayType = (SelroLia.DOCs.Data.PropertiesDisplayType)value;
					SetModified();
				}
			}
		}

		public bool CreateFromPrototype
		{
			get { return Data.CreateFromPrototype; }
			set
			{
				if (CreateFromPrototype != value)
				{
					Data.CreateFromPrototype = value;
					SetModified();
				}
			}
		}

		public bool Hidden
		{
			get { return Data.Hidden; }
			set
			{
				if (Hidden != value)
				{
					Data.Hidden = value;
					SetModified();
				}
			}
		}
		
		/// <summary>
		/// Without a scheme the class counts as inheriting. With one, it counts as inheriting only
		/// if the scheme equals the base's scheme, or the owner's for a root class.
		/// </summary>
		public bool IsSchemeInherit
		{
			get
			{
				if (_scheme != null)
					return _scheme == (Base == null ? Classes.Owner.Scheme : Base.Scheme);
				return true;
			}
		}
		
		/// <summary>
		/// Inherits only when the scheme is inherited and the default stage equals the base's or
		/// owner's default stage.
		/// </summary>
		public bool IsDefaultStageInherit
		{
			get
			{
				if (_scheme != null)
					return IsSchemeInherit && (_defaultStage == (Base == null ? Classes.Owner.DefaultStage : Base.DefaultStage));
				return true;
			}
		}
		
		/// <summary>
		/// Only references and one-to-many tables have a unique index. Id 0 means none, and an id
		/// missing from Owner.Indexes also gives null.
		/// </summary>
		public UniqueIndex UniqueIndex
		{
			get
			{
				if (!Classes.Owner.IsReference && !Classes.Owner.IsTableOneToMany)
					return null;
				if (Data.UniqueIndexId > 0)
					return Classes.Owner.Indexes.FirstOrDefault(i => i.Id == Data.UniqueIndexId);
				return null;
			}
			// The index must be one of the owner's indexes; clearing it stores 0.
			set
			{
				if (UniqueIndex == value)
					return;
				if (!Classes.Owner.IsReference && !Classes.Owner.IsTableOneToMany)
					throw new NotSupportedException();
				if (value == null)
				{
					Data.UniqueIndexId = 0;
				}
				else
				{
					if (!Classes.Owner.Indexes.Contains(value))
						throw new ArgumentException();
					Data.UniqueIndexId = value.Id;
				}
				SetModified();
			}
		}
		
		/// <summary>
		/// A deleted scheme is treated as null. SchemeId is 0 when the scheme is null or equals the
		/// inherited one, so the class keeps following inheritance; for example, choosing the
		/// base's scheme S stores 0. Any change also clears the default stage.
		/// </summary>
		public virtual SelroLia.DOCs.Model.Stages.Scheme Scheme
		{
			get { return _scheme; }
			set
			{
				if (value?.IsDeleted == true)
					value = null;

				if (_scheme == value)
					return;
				if (!Classes.Owner.SupportsStages)
					throw new InvalidOperationException(string.Format(Strings.Messages.ReferenceDoesNotSupportStages, Classes.Owner));
				_scheme = value;
				Data.SchemeId = _scheme == null || IsSchemeInherit ? 0 : _scheme.Id;
				_defaultStage = null;
				Data.DefaultStageId = 0;
				SetModified();
			}
		}
		
		/// <summary>
		/// Requires a scheme. The stage must belong to it and must not be deleted, and the stored
		/// id is the underlying Stage's id.
		/// </summary>
		public virtual SchemeStage DefaultStage
		{
			get { return _defaultStage; }
			set
			{
				if (Scheme == null)
					throw new InvalidOperationException(Strings.Messages.CanNotSetDefaultStageWithoutSchemeError);
				if (_defaultStage == value)
					return;

				if (value != null && (value.Scheme != Scheme || value.IsDeleted))
					throw new ArgumentException(string.Format(Strings.Messages.StageIsNotInSchemeError, value, Scheme), nameof(value));

				_defaultStage = value;
				Data.DefaultStageId = _defaultStage == null ? 0 : _defaultStage.Stage.Id;
				SetModified();
			}
		}
		
		/// <summary>
		/// Default means the value comes from the base, or the owner for a root class. Turning
		/// inheritance off freezes the current effective value; for example, a base that allows
		/// change gives Allowed.
		/// </summary>
		public bool InheritCanChange
		{
			get { return Data.CanChange == ChangeClassType.Default; }
			set
			{
				if (value == InheritCanChange)
					return;
				if (value)
					Data.CanChange = ChangeClassType.Default;
				else
					Data.CanChange = CanChange ? ChangeClassType.Allowed : ChangeClassType.Forbidden;
				SetModified();
			}
		}

		/// <summary>
		/// While inheriting, the setter always writes an explicit value, even one equal to the
		/// inherited value, which ends inheritance.
		/// </summary>
		public bool CanChange
		{
			get
			{
				if (InheritCanChange)
				{
					if (Base != null)
						return Base.CanChange;
					return Classes.Owner.CanChangeClass;
				}
				return Data.CanChange == ChangeClassType.Allowed;
			}
			set
			{
				if (!InheritCanChange && CanChange == value)
					return;
				Data.CanChange = value ? ChangeClassType.Allowed : ChangeClassType.Forbidden;
				SetModified();
			}
		}
		
		/// <summary>
		/// Only one-to-many tables support this. Toggling it leaves the cached editable list in
		/// place.
		/// </summary>
		public bool InheritMasterObjectClasses
		{
			get { return Data.InheritMasterObjectClasses; }
			set
			{
				if (InheritMasterObjectClasses == value)
					return;
				if (!Classes.Owner.IsTableOneToMany)
					throw new InvalidOperationException();
				Data.InheritMasterObjectClasses = value;
				SetModified();
			}
		}

		/// <summary>
		/// Sets only the cached scheme and stage; it does not touch Data ids or the modified flag.
		/// </summary>
		internal void CopyScheme(SelroLia.DOCs.Model.Classes.ClassObject classObject)
		{
			_scheme = classObject?.Scheme;
			_defaultStage = classObject?.DefaultStage;
		}
		
		/// <summary>
		/// For an existing class the format must belong to the class's main group. The record holds
		/// the serialized format, or null when cleared.
		/// </summary>
		public SelroLia.DOCs.Model.References.ObjectFormat ObjectFormat
		{
			get { return _objectFormat; }
			set
			{
				if (value != null && Class != null && value.MasterGroup != Class.MainGroup)
				{
					throw new ArgumentException(Strings.Messages.ParameterGroupNotFoundExceptionMessage);
				}
				if(_objectFormat != value)
				{
					_objectFormat = value;
					Data.ObjectFormat = _objectFormat?.SerializeData();
					SetModified();
				}
			}
		}

		/// <summary>
		/// Always false outside a Complex hierarchy and always true when the owner supports
		/// activity dates. Otherwise it is true if the class's own flag or its base's value is set.
		/// </summary>
		public bool SupportMultiAttachment
		{
			get
			{
				if (Classes.Owner.HierarchyType != ReferenceHierarchyType.Complex)
					return false;
				if (Classes.Owner.SupportsActivityDates)
					return true;
				return Data.SupportMultiAttachment || IsSupportMultiAttachmentInherit;
			}
			// The setter does nothing while the base already supports multiple attachment, since
			// the getter would stay true.
			set
			{
				if (SupportMultiAttachment == value || IsSupportMultiAttachmentInherit)
					return;
				if (Classes.Owner.HierarchyType != ReferenceHierarchyType.Complex)
					throw new InvalidOperationException();
				Data.SupportMultiAttachment = value;
				SetModified();
			}
		}

		public bool IsSupportMultiAttachmentInherit => Base != null && Base.SupportMultiAttachment;

		/// <summary>
		/// With no rule attribute the rule counts as inherited. The setter creates the attribute on
		/// demand and does nothing when revisions are unsupported.
		/// </summary>
		public bool InheritRevisionNamingRule
		{
			get => Attributes.RevisionNamingRule?.IsInherit ?? true;
			set
			{
				if (Classes.Owner.SupportsRevisions)
				{
					if (Attributes.RevisionNamingRule == null)
						Attributes.AddAttribute(nameof(ClassObjectAttributes.RevisionNamingRule), new RevisionNamingRuleAttribute());
					Attributes.RevisionNamingRule.IsInherit = value;
				}
			}
		}

		/// <summary>
		/// Resolves the GUID stored in the attribute through the connection's naming-rule registry;
		/// the setter stores null as Guid.Empty.
		/// </summary>
		public RevisionNamingRuleObject RevisionNamingRule
		{
			get
			{
				if (Classes.Owner.SupportsRevisions)
				{
					var attr = Attributes.RevisionNamingRule;
					if (attr != null)
					{
						var guid = (Guid)attr.Value;
						return Classes.Owner.Connection.References.RevisionNamingRules.GetRevisionNamingRule(guid);
					}
				}
				return null;
			}
			set
			{
				if (Classes.Owner.SupportsRevisions)
				{
					Attributes.RevisionNamingRule.Value = value == null ? Guid.Empty : value.Guid;
				}
			}
		}

		/// <summary>
		/// Async form of IsDefaultStageInherit that loads the base's or owner's default stage.
		/// </summary>
		public async ValueTask<bool> GetIsDefaultStageInheritAsync(CancellationToken token = default)
		{
			if (_scheme == null)
				return true;
			var defaultStage = Base == null
				? await Classes.Owner.GetDefaultStageAsync(token).ConfigureAwait(false)
				: await Base.GetDefaultStageAsync(token).ConfigureAwait(false);

			return IsSchemeInherit && _defaultStage == defaultStage;
		}

		/// <summary>
		/// Async form of the RevisionNamingRule getter; it first loads the rule registry, then
		/// looks up the GUID.
		/// </summary>
		public async Task<RevisionNamingRuleObject> GetRevisionNamingRuleAsync(CancellationToken token = default)
		{
			if (Classes.Owner.SupportsRevisions)
			{
				var attr = Attributes.RevisionNamingRule;
				if (attr != null)
				{
					var ruleGuid = (Guid)attr.Value;
					return await (await Classes.Owner.Connection.References.GetRevisionNamingRulesAsync(token).ConfigureAwait(false)).GetRevisionNamingRuleAsync(ruleGuid, token).ConfigureAwait(false);
				}
			}
			return null;
		}

		/// <summary>
		/// Same fallback order as Icon, with the class or base icon loaded asynchronously.
		/// </summary>
		public async Task<IconImage> GetIconAsync(CancellationToken token = default)
		{
			if (_icon != null)
				return _icon;

			return Class == null
				? await SelroLia.DOCs.Model.Classes.ClassObject.GetClassIconAsync(Base, Classes.Owner, UseBaseClassIcon, token).ConfigureAwait(false)
				: await Class.GetIconAsync(token).ConfigureAwait(false);
		}

		/// <summary>
		/// When the base collection accepts an item, a class from another tree throws instead of
		/// being quietly rejected. A read-only instance reports this through IsReadOnly.
		/// </summary>
		public class ClassObjectCollection : StateCollection<SelroLia.DOCs.Model.Classes.ClassObject>
		{
			internal ClassObjectCollection(ClassTree classes, IEnumerable<SelroLia.DOCs.Model.Classes.ClassObject> source, bool readOnly = false)
				: base(source)
			{
				Classes = classes;
				IsReadOnly = readOnly;
			}

			private ClassTree Classes { get; set; }

			protected override bool CanAddItem(SelroLia.DOCs.Model.Classes.ClassObject item)
			{
				if (base.CanAddItem(item))
				{
					if (!Classes.AllClasses.Contains(item))
						throw new ArgumentException(String.Format(Strings.Messages.ClassIsNotClassOfReferenceError, item, Classes.Owner), nameof(item));
					return true;
				}
				return false;
			}
		}
		
		/// <summary>
		/// Parameter groups must belong to the owning reference or list to be added.
		/// </summary>
		public class ParameterGroupCollection : StateCollection<ParameterGroup>
		{
			internal ParameterGroupCollection(ClassObjectBuilder owner, IEnumerable<ParameterGroup> source)
				: base(source)
			{
				Owner = owner;
			}

			protected ClassObjectBuilder Owner { get; }

			protected override bool CanAddItem(ParameterGroup item)
			{
				if (base.CanAddItem(item))
				{
					if (!Owner.Classes.Owner.Contains(item))
						throw new ArgumentException(String.Format(Strings.Messages.ItemDoesNotContainItemError, item.Type, item, Owner.Classes.Owner.Type, Owner.Classes.Owner), nameof(item));
					return true;
				}
				return false;
			}

			protected override bool CanRemoveItem(ParameterGroup item)
			{
				return
					base.CanRemoveItem(item) &&
					CanRemoveItemCore(item);
			}

			/// <summary>
			/// Refuses to remove the owner's own group or a group inherited from the base. In a
			/// reference it also refuses a one-to-one table that holds parameters of the current
			/// unique index.
			/// </summary>
			protected virtual bool CanRemoveItemCore(ParameterGroup item)
			{
				if (item == Owner.Classes.Owner)
					throw new ArgumentException(SelroLia.DOCs.Resources.Strings.Messages.CannotDeleteMasterTableGroup, nameof(item));
				if (Owner.Class == null && Owner.Base != null && Owner.Base.ParameterGroups.Contains(item) ||
					Owner.Class != null && Owner.Class.IsInherit(item))
					throw new ArgumentException(SelroLia.DOCs.Resources.Strings.Messages.CannotDeleteDerivedGroup, nameof(item));
				if (Owner.Classes.Owner.IsReference && item.IsTableOneToOne && 
					Owner.UniqueIndex?.Parameters.FirstOrDefault(p => p.Info.Group == item) != null)
					throw new InvalidOperationException(string.Format(SelroLia.DOCs.Resources.Strings.Messages.CanNotRemoveUniqueIndexParameterGroupError, item, Owner.UniqueIndex));
				return true;
			}
		}

		/// <summary>
		/// The rules match the parent class, except that inheritance is checked through the base
		/// chain's swapped lists. The walk starts at Class.Base, so groups the class added itself
		/// can still be removed.
		/// </summary>
		public class SwappedToSelfCollection : ParameterGroupCollection
		{
			internal SwappedToSelfCollection(ClassObjectBuilder owner, IEnumerable<ParameterGroup> source)
				: base(owner, source)
			{
			}

			protected override bool CanRemoveItemCore(ParameterGroup item)
			{
				if (item == Owner.Classes.Owner)
					throw new ArgumentException(SelroLia.DOCs.Resources.Strings.Messages.CannotDeleteMasterTableGroup, nameof(item));
				if (Owner.Class == null && Owner.Base != null && Owner.Base.SwappedToSelfParameterGroups.Contains(item) ||
					Owner.Class != null && IsInherit(Owner.Class.Base, item))
					throw new ArgumentException(SelroLia.DOCs.Resources.Strings.Messages.CannotDeleteDerivedGroup, nameof(item));
				if (Owner.Classes.Owner.IsReference && item.IsTableOneToOne && 
					Owner.UniqueIndex?.Parameters.FirstOrDefault(p => p.Info.Group == item) != null)
					throw new InvalidOperationException(string.Format(SelroLia.DOCs.Resources.Strings.Messages.CanNotRemoveUniqueIndexParameterGroupError, item, Owner.UniqueIndex));
				return true;
			}

			/// <summary>
			/// Walks up the base chain. Example: for C deriving from B deriving from A, a group in
			/// A's swapped list makes IsInherit(B, group) true; a null class gives false.
			/// </summary>
			private static bool IsInherit(SelroLia.DOCs.Model.Classes.ClassObject classObject, ParameterGroup group)
			{
				if (group == null)
					throw new ArgumentNullException(nameof(group));
				while (classObject != null)
				{
					if (classObject.SwappedToSelfParameterGroups.Contains(group))
						return true;
					classObject = classObject.Base;
				}
				return false;
			}
		}

	}
}
