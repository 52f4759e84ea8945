/*
 * Builds and holds the classes of one parameter group. Load or LoadAsync fetches the class
 * descriptions from the server. InitializeCore then sorts them into all classes, base classes with
 * no parent, and a map from base class id to child classes. Initialize stores the two collections
 * and starts each base class's initialization with that map. One of the load methods must run
 * before the collections are set. AddClass and RemoveClass then keep both collections in step.
 * Virtual factory methods create class objects and attribute sets, and SpecialClassTree overrides
 * them for typed classes. PropertiesDisplayTypeExtensions maps display types to localized names.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Collections.Generic;

using SelroLia.DOCs.Data;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.RPC.Client;
using SelroLia.DOCs.Model.Structure;
using SelroLia.DOCs.Model.Internal;
using SelroLia.DOCs.Model.Structure.Builders;

using SelroLia.DOCs.Resources.Strings;
using ParameterGroup = SelroLia.DOCs.Model.Structure.ParameterGroup;

namespace SelroLia.DOCs.Model.Classes
{
	public class ClassTree
	{
		/// <summary>
		/// The group must be non-null and support classes. The runtime type must also equal
		/// ReferenceManager.GetClassTreeType for the group's Guid, or InvalidOperationException is
		/// thrown.
		/// </summary>
		internal ClassTree(ParameterGroup group)
		{
			if (group == null)
				throw new ArgumentNullException(nameof(group));
			if (!group.SupportsClasses)
				throw new ArgumentException(string.Format(Messages.ParameterGroupDoesNotSupportClassesError, group), nameof(group));
			if (GetType() != ReferenceManager.GetClassTreeType(group.Guid))
				throw new InvalidOperationException(string.Format(Messages.ReferenceClassTreeAlreadyRegisteredError,
					GetType(), group, ReferenceManager.GetClassTreeType(group.Guid)));

			Owner = group;
		}

		internal void Load()
		{
			var classesInfo = Owner.Connection.Server.GetReferenceClasses(Owner.Id);

			var (classes, baseClasses, childClassMap) = InitializeCore(classesInfo);

			// Load and LoadAsync share InitializeCore and differ only in the server call and in
			// how the base classes are initialized.
			Initialize(classes, baseClasses, childClassMap);
		}

		internal async Task LoadAsync(CancellationToken token)
		{
			var classesInfo = await Owner.Connection.Server.GetReferenceClassesAsync(Owner.Id, token).ConfigureAwait(false);

			var (classes, baseClasses, childClassMap) = InitializeCore(classesInfo);

			await InitializeAsync(classes, baseClasses, childClassMap, token).ConfigureAwait(false);
		}

		(DomainObjectCollection<ClassObject>.CreationHelper, DomainObjectCollection<ClassObject>.CreationHelper, SortedDictionary<int, List<ClassObject>>) InitializeCore(ReferenceClassesInfo classesInfo)
		{
			var classes = new DomainObjectCollection<ClassObject>.CreationHelper(0);
			var baseClasses = new DomainObjectCollection<ClassObject>.CreationHelper(0);
			var childClassMap = new SortedDictionary<int, List<ClassObject>>();

			foreach (var classInfo in classesInfo.Classes)
			{
				// In any hierarchy other than Simple, every class can be created at the root,
				// which GetRootClasses relies on.
				if (Owner.HierarchyType != ReferenceHierarchyType.Simple)
				{
					classInfo.CanCreateInRoot = true;
				}

				// Classes whose Guid fails the check are skipped. So are classes for which the
				// factory returns null, which a SpecialClassTree can do.
				if (LocalizationExceptionsHelper.IsValidGuid(classInfo.Key.Guid))
				{
					var classObject = CreateClassObject(classInfo);

					if (classObject != null)
					{
						classes.Add(classObject);

						// For example, A (id 1, base 0), B (id 2, base 1) and C (id 3, base 1)
						// give base classes [A] and the map {1: [B, C]}. The map is sorted by base
						// id.
						if (classInfo.BaseClassId == 0)
							baseClasses.Add(classObject);
						else
						{
							if (!childClassMap.TryGetValue(classInfo.BaseClassId, out var list))
								childClassMap.Add(classInfo.BaseClassId, list = new List<ClassObject>());
							list.Add(classObject);
						}
					}
				}
			}

			return (classes, baseClasses, childClassMap);
		}

		internal virtual void Initialize(DomainObjectCollection<ClassObject>.CreationHelper classes, DomainObjectCollection<ClassObject>.CreationHelper baseClasses, SortedDictionary<int, List<ClassObject>> childClassMap)
		{
			BaseClasses = new ClassObjectCollection(Owner.Connection, baseClasses);
			AllClasses = new ClassObjectCollection(Owner.Connection, classes);

			// Each base class starts with a null parent and receives the child map built by
			// InitializeCore.
			foreach (var baseClass in BaseClasses)
			{
				baseClass.Initialize(null, childClassMap);
			}
		}

		internal virtual async ValueTask InitializeAsync(DomainObjectCollection<ClassObject>.CreationHelper classes, DomainObjectCollection<ClassObject>.CreationHelper baseClasses, SortedDictionary<int, List<ClassObject>> childClassMap, CancellationToken token)
		{
			BaseClasses = new ClassObjectCollection(Owner.Connection, baseClasses);
			AllClasses = new ClassObjectCollection(Owner.Connection, classes);

			foreach (var baseClass in BaseClasses)
			{
				// Base classes are initialized one at a time, in collection order, each awaited
				// before the next.
				await baseClass.InitializeAsync(null, childClassMap, token).ConfigureAwait(false);
			}
		}

		public ClassObjectCollection AllClasses { get; private set; }

		public ClassObject Find(int classId)
		{
			return AllClasses.Find(classId);
		}

		public ClassObject Find(Guid classGuid)
		{
			return AllClasses.Find(classGuid);
		}

		public ClassObject Find(string className)
		{
			return AllClasses.Find(className);
		}

		public ParameterGroup Owner { get; private set; }

		public ClassObjectCollection BaseClasses { get; private set; }

		public bool ContainsFolderClasses
		{
			get
			{
				return AllClasses.Any(c => c.CanContainChildren);
			}
		}

		public ClassObjectCollection GetRootClasses()
		{
			// Each call returns a new collection. Only a Simple hierarchy filters on
			// CanCreateInRoot.
			if (Owner.HierarchyType != ReferenceHierarchyType.Simple)
				return new ClassObjectCollection(Owner.Connection, AllClasses);

			return new ClassObjectCollection(Owner.Connection, AllClasses.Where(c => c.CanCreateInRoot));
		}

		public ClassObjectCollection GetRootBaseClasses()
		{
			if (Owner.HierarchyType != ReferenceHierarchyType.Simple)
				return new ClassObjectCollection(Owner.Connection, BaseClasses);

			return new ClassObjectCollection(Owner.Connection, BaseClasses.Where(c => c.CanCreateInRoot));
		}

		public ClassObjectCollection GetNotAbstractClasses()
		{
			return new ClassObjectCollection(Owner.Connection, AllClasses.Where(c => !c.IsAbstract));
		}

		public ClassObjectCollection GetFolderClasses()
		{
			return new ClassObjectCollection(Owner.Connection, AllClasses.Where(c => c.CanContainChildren));
		}

		public ClassObjectCollection GetParameterGroupClasses(ParameterGroup parameterGroup, bool includeInherit)
		{
			// With includeInherit false, classes where IsInherit reports the group are left out.
			return new ClassObjectCollection(Owner.Connection, AllClasses.Where(c => c.ParameterGroups.Contains(parameterGroup) && (includeInherit || !c.IsInherit(parameterGroup))));
		}

		public IEnumerable<ClassObject> GetIndexClasses(UniqueIndex index)
		{
			// The result is lazy, so it reflects AllClasses at the time it is enumerated.
			return AllClasses.Where(c => c.UniqueIndex == index);
		}

		internal void AddClass(ClassObject classObject)
		{
			AllClasses.Add(classObject);

			// A class with no base also counts as a base class. RemoveClass uses the same rule, so
			// both collections stay consistent.
			if (classObject.Base == null)
				BaseClasses.Add(classObject);
		}

		internal void RemoveClass(ClassObject classObject)
		{
			AllClasses.Remove(classObject);

			if (classObject.Base == null)
				BaseClasses.Remove(classObject);

			// The deletion event fires only after the class has left both collections.
			Owner.EventHandlers.OnClassDeleted(classObject);
		}

		internal void RemoveParameterGroup(ParameterGroup group)
		{
			foreach (var classObject in AllClasses)
				classObject.RemoveParameterGroup(group, null);
		}

		/// <summary>
		/// Rebuilds the base-id-to-children map from each class's current Source. Root classes are
		/// left out, as in InitializeCore.
		/// </summary>
		internal IDictionary<int, List<ClassObject>> GroupByBaseClass()
		{
			var result = new SortedDictionary<int, List<ClassObject>>();

			foreach (var item in AllClasses)
			{
				if (item.Source.BaseClassId == 0)
					continue;

				if (!result.TryGetValue(item.Source.BaseClassId, out var list))
					result.Add(item.Source.BaseClassId, list = new List<ClassObject>());
				list.Add(item);
			}

			return result;
		}

		/// <summary>
		/// Default factory. A SpecialClassTree replaces it with a typed, Guid-based one.
		/// </summary>
		internal virtual ClassObject CreateClassObject(Data.ClassObject source)
		{
			return new ClassObject(this, source);
		}

		internal virtual ClassObjectAttributes CreateClassObjectAttributes(ClassObject classObject)
		{
			var result = ClassObjectAttributes.CreateInstance(classObject);
			// The attribute set constructor may add the revision naming rule, which sets
			// IsModified. Clearing it here makes a newly created set count as unmodified.
			result.IsModified = false;
			return result;
		}

		internal virtual ClassObjectAttributes CreateClassObjectAttributes(ClassObjectBuilder builder)
		{
			var result = ClassObjectAttributes.CreateInstance(builder);
			result.IsModified = false;
			return result;
		}
	}

	/// <summary>
	/// Any value other than the four listed throws NotSupportedException, carrying the value's
	/// text.
	/// </summary>
	public static class PropertiesDisplayTypeExtensions
	{
		public static string GetName(this PropertiesDisplayType type)
		{
			switch (type)
			{
				case PropertiesDisplayType.ModalDialog:
					return Texts.PropertiesDisplayTypeModalDialog;
				case PropertiesDisplayType.Window:
					return Texts.PropertiesDisplayTypeWindow;
				case PropertiesDisplayType.NewWindow:
					return Texts.PropertiesDisplayTypeNewWindow;
				case PropertiesDisplayType.NewSimpleWindow:
					return Texts.PropertiesDisplayTypeNewSimpleWindow;
				default:
					throw new NotSupportedException(type.EnumToString());
			}
		}
	}

	/// <summary>
	/// Every class it loads comes from the Guid-based factory, so Find and enumeration can cast to
	/// TClass.
	/// </summary>
	public abstract class SpecialClassTree<TClass> : ClassTree, IEnumerable<TClass>
		where TClass : ClassObject
	{
		protected SpecialClassTree(ParameterGroup group)
			: base(group)
		{
		}

		protected abstract TClass CreateClassObject(Guid classGuid);

		/// <summary>
		/// A null result passes through the cast, but a class that is not a TClass throws
		/// InvalidCastException.
		/// </summary>
		public new TClass Find(int classId) => (TClass)base.Find(classId);

		public new TClass Find(Guid classGuid) => (TClass)base.Find(classGuid);

		public new TClass Find(string className) => (TClass)base.Find(className);

		internal override ClassObject CreateClassObject(Data.ClassObject source)
		{
			// A null from the Guid factory excludes the class, because InitializeCore skips null
			// results. Otherwise Source is attached afterwards.
			var result = CreateClassObject(source.Key.Guid);

			if (result == null)
				return null;

			result.Source = source;
			return result;
		}

		internal override ClassObjectAttributes CreateClassObjectAttributes(ClassObject classObject)
		{
			// A set from CreateAttributes is used as it is, without the IsModified reset. The
			// default path applies that reset when CreateAttributes returns null.
			return CreateAttributes((TClass)classObject) ?? base.CreateClassObjectAttributes(classObject);
		}

		internal override ClassObjectAttributes CreateClassObjectAttributes(ClassObjectBuilder builder)
		{
			return CreateAttributes(builder) ?? base.CreateClassObjectAttributes(builder);
		}

		protected virtual ClassObjectAttributes CreateAttributes(TClass classObject) => null;

		protected virtual ClassObjectAttributes CreateAttributes(ClassObjectBuilder builder) => null;

		public IEnumerator<TClass> GetEnumerator()
		{
			// Cast checks each element as enumeration proceeds, so a class that is not a TClass
			// throws only when reached.
			return AllClasses.Cast<TClass>().GetEnumerator();
		}

		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}
	}
}
