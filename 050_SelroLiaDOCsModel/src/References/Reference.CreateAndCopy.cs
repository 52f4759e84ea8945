/*
 * Counts deleted objects, loads object hierarchies recursively, picks the loader behind an object
 * collection, creates new objects and revisions containers, and copies objects. Deleted objects
 * are counted in the main root and, when prototypes are supported, in the prototypes root as well,
 * with the total summed. Recursive loading and collection creation both branch on the hierarchy
 * type of the parameter group, and collection creation also branches on the link settings of a
 * slave reference. The object-creation overloads all end in GenerateNewReferenceObject, and the
 * copy overloads build a CopyReferenceObjectsContext and hand a list of prototypes to
 * CopyReferenceObjects.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.Internal.Loaders;
using SelroLia.DOCs.Model.Internal.Loaders.Links;
using SelroLia.DOCs.Model.Search;
using SelroLia.DOCs.Model.Structure;
using SelroLia.DOCs.Resources;
using DataAccess = SelroLia.DOCs.Data.Search;
using Strings = SelroLia.DOCs.Resources.Strings;

namespace SelroLia.DOCs.Model.References
{
	public partial class Reference
	{
		/// <summary>
		/// Counts deleted objects matching the filter: the main root is always counted and the
		/// prototypes root is added when the parameter group supports prototypes. Slave references
		/// and prototype mode are rejected up front with InvalidOperationException.
		/// </summary>
		public async ValueTask<int> GetDeletedObjectsCountAsync(Filter filter, CancellationToken token = default)
		{
            if (IsSlave || PrototypeMode)
                throw new InvalidOperationException(Strings.Messages.DeletedObjectsError);
            
            LoadSettings loadSettings = CreateSettingsForDeletedObjects(false);
			
			// The server filter is built once and reused by both count passes, so the filter
			// conversion runs a single time even when prototypes are also counted.
			DataAccess.LoadSettingsFilter serverFilter = await CreateServerFilterAsync(filter, null, null, token).ConfigureAwait(false);
			ObjectLoader loader = new ObjectLoader(Root, serverFilter, false);
            int sum = await loader.GetCountAsync(loadSettings, token).ConfigureAwait(false);
            if (ParameterGroup.SupportsPrototypes)
            {
                // The prototype pass needs its own settings, built with the flag set to true, but
                // it keeps the same server filter.
                loadSettings = CreateSettingsForDeletedObjects(true);
                loader = new ObjectLoader(Prototypes.Root, serverFilter, false);
                sum += await loader.GetCountAsync(loadSettings, token).ConfigureAwait(false);
            }
			
			return sum;
		}
		
        #region Объекты

        /// <summary>
        /// Loads the hierarchy around the given objects in the requested direction and returns the
        /// loaded objects. It returns an empty list when the direction is None or when no stored
        /// (non-new) objects remain, and a null loadSettings falls back to this reference's
        /// LoadSettings.
        /// </summary>
        public List<ReferenceObject> RecursiveLoad(
            IEnumerable<ReferenceObject> objects, 
            RelationLoadSettings.RecursiveLoadDirection loadDirection, 
            LoadSettings loadSettings = null)
        {
            if (objects == null)
                throw new ArgumentNullException(nameof(objects));
            if (loadDirection == RelationLoadSettings.RecursiveLoadDirection.None)
                return new List<ReferenceObject>();
            
            ReferenceObject[] rootObjects = objects.TakeArray();
            // The Any check avoids allocating a second array in the usual case where no object is
            // new.
            if (rootObjects.Any(obj => obj.IsNew))
                rootObjects = rootObjects.Where(obj => !obj.IsNew).ToArray();
            if (rootObjects.Length == 0)
                return new List<ReferenceObject>();
            
            if (loadSettings == null)
                loadSettings = LoadSettings;
            
            switch (ParameterGroup.HierarchyType)
            {
                case ReferenceHierarchyType.Simple:
                {
                    var loader = new MultipleObjectSimpleHierarchyLoader(rootObjects);
                    // This uses exact equality rather than HasFlag, so parents are loaded only
                    // when the direction is Parents alone, and any other value makes the simple
                    // loader load children.
                    loader.LoadParents = loadDirection == RelationLoadSettings.RecursiveLoadDirection.Parents;
                    SetLoaderInheritanceLevel(loadDirection, loader);
                    return loader.RecursiveLoad(-1, loadSettings);
                }
                case ReferenceHierarchyType.Complex:
                {
                    // For a complex hierarchy the children pass runs first and the parents pass
                    // second, and both append to one list without removing duplicates.
                    var result = new List<ReferenceObject>(rootObjects.Length);
                    bool childrenParents = loadDirection.HasFlag(RelationLoadSettings.RecursiveLoadDirection.ChildrenParents);
                    bool childrenOneLevel = loadDirection.HasFlag(RelationLoadSettings.RecursiveLoadDirection.ChildrenOneLevel);
                    bool parentsOneLevel = loadDirection.HasFlag(RelationLoadSettings.RecursiveLoadDirection.ParentsOneLevel);
                    
                    if (loadDirection.HasFlag(RelationLoadSettings.RecursiveLoadDirection.Children) || childrenParents || childrenOneLevel)
                    {
                        var loader = new MultipleObjectComplexHierarchyLoader(rootObjects);
                        SetLoaderInheritanceLevel(loadDirection, loader, false);
                        result.AddRange(loader.RecursiveLoad(-1, loadSettings));
                    }
                    // With ChildrenParents, the parents pass starts from the children just loaded
                    // and is skipped if none were found, unless Parents or ParentsOneLevel is also
                    // set. For example, roots [A] with children [C1, C2] give a parents pass over
                    // [C1, C2], and the result holds the children followed by their parents.
                    if (loadDirection.HasFlag(RelationLoadSettings.RecursiveLoadDirection.Parents) || (childrenParents && result.Count > 0) || parentsOneLevel)
                    {
                        var loader = new MultipleObjectComplexHierarchyLoader(childrenParents ? result.ToArray() : rootObjects);
                        SetLoaderInheritanceLevel(loadDirection, loader, true);
                        result.AddRange(loader.RecursiveLoad(-1, loadSettings));
                    }
                    
                    return result;
                }
                default: throw new NotSupportedException(ParameterGroup.HierarchyType.EnumToString());
            }
        }
        
        /// <summary>
        /// Asynchronous counterpart of RecursiveLoad, with the same filtering of new objects, the
        /// same fallback to LoadSettings and the same pass order. The token is passed only to the
        /// loader calls.
        /// </summary>
        public async ValueTask<List<ReferenceObject>> RecursiveLoadAsync(
            IEnumerable<ReferenceObject> objects, 
            RelationLoadSettings.RecursiveLoadDirection loadDirection, 
            LoadSettings loadSettings = null,
            CancellationToken token = default)
        {
            if (objects == null)
                throw new ArgumentNullException(nameof(objects));
            if (loadDirection == RelationLoadSettings.RecursiveLoadDirection.None)
                return new List<ReferenceObject>();
            
            ReferenceObject[] rootObjects = objects.TakeArray();
            if (rootObjects.Any(obj => obj.IsNew))
                rootObjects = rootObjects.Where(obj => !obj.IsNew).ToArray();
            if (rootObjects.Length == 0)
                return new List<ReferenceObject>();
            
            if (loadSettings == null)
                loadSettings = LoadSettings;
            
            switch (ParameterGroup.HierarchyType)
            {
                case ReferenceHierarchyType.Simple:
                {
                    var loader = new MultipleObjectSimpleHierarchyLoader(rootObjects);
                    // As in the synchronous version, only the exact value Parents switches the
                    // simple loader to parents.
                    loader.LoadParents = loadDirection == RelationLoadSettings.RecursiveLoadDirection.Parents;
                    SetLoaderInheritanceLevel(loadDirection, loader);
                    return await loader.RecursiveLoadAsync(-1, loadSettings, token).ConfigureAwait(false);
                }
                case ReferenceHierarchyType.Complex:
                {
                    var result = new List<ReferenceObject>(rootObjects.Length);
                    bool childrenParents = loadDirection.HasFlag(RelationLoadSettings.RecursiveLoadDirection.ChildrenParents);
                    bool childrenOneLevel = loadDirection.HasFlag(RelationLoadSettings.RecursiveLoadDirection.ChildrenOneLevel);
                    bool parentsOneLevel = loadDirection.HasFlag(RelationLoadSettings.RecursiveLoadDirection.ParentsOneLevel);
                    
                    if (loadDirection.HasFlag(RelationLoadSettings.RecursiveLoadDirection.Children) || childrenParents || childrenOneLevel)
                    {
                        var loader = new MultipleObjectComplexHierarchyLoader(rootObjects);
                        SetLoaderInheritanceLevel(loadDirection, loader, false);
                        result.AddRange(await loader.RecursiveLoadAsync(-1, loadSettings, token).ConfigureAwait(false));
                    }
                    // The parents pass runs after the awaited children pass because with
                    // ChildrenParents it takes the children in result as its starting objects.
                    if (loadDirection.HasFlag(RelationLoadSettings.RecursiveLoadDirection.Parents) || (childrenParents && result.Count > 0) || parentsOneLevel)
                    {
                        var loader = new MultipleObjectComplexHierarchyLoader(childrenParents ? result.ToArray() : rootObjects);
                        SetLoaderInheritanceLevel(loadDirection, loader, true);
                        result.AddRange(await loader.RecursiveLoadAsync(-1, loadSettings, token).ConfigureAwait(false));
                    }
                    
                    return result;
                }
                default: throw new NotSupportedException(ParameterGroup.HierarchyType.EnumToString());
            }
        }
        
        /// <summary>
        /// For the simple loader, ChildrenOneLevel sets InheritanceLevel to -1 and ParentsOneLevel
        /// sets it to 1. ChildrenOneLevel is checked first and wins when both are set, and with
        /// neither flag the loader keeps its own value.
        /// </summary>
        private static void SetLoaderInheritanceLevel(RelationLoadSettings.RecursiveLoadDirection loadDirection, MultipleObjectSimpleHierarchyLoader loader)
        {
            if (loadDirection.HasFlag(RelationLoadSettings.RecursiveLoadDirection.ChildrenOneLevel))
                loader.InheritanceLevel = -1;
            else if (loadDirection.HasFlag(RelationLoadSettings.RecursiveLoadDirection.ParentsOneLevel))
                loader.InheritanceLevel = 1;
        }
        /// <summary>
        /// Checks run in priority order: Parents, or ChildrenParents on the parents pass, gives
        /// int.MinValue; Children, or ChildrenParents on the children pass, gives 0;
        /// ChildrenOneLevel gives 1; ParentsOneLevel gives -1. These signs are the opposite of the
        /// simple-loader overload. Because &amp;&amp; binds tighter than ||, a set Parents flag
        /// selects int.MinValue on either pass, whatever loadParents is.
        /// </summary>
        private static void SetLoaderInheritanceLevel(RelationLoadSettings.RecursiveLoadDirection loadDirection, MultipleObjectComplexHierarchyLoader loader, bool loadParents)
        {
            if (loadDirection.HasFlag(RelationLoadSettings.RecursiveLoadDirection.Parents) || 
                loadDirection.HasFlag(RelationLoadSettings.RecursiveLoadDirection.ChildrenParents) && loadParents)
                loader.RecursiveInheritanceLevel = int.MinValue;
            else if (loadDirection.HasFlag(RelationLoadSettings.RecursiveLoadDirection.Children) || 
                loadDirection.HasFlag(RelationLoadSettings.RecursiveLoadDirection.ChildrenParents) && !loadParents)
                loader.RecursiveInheritanceLevel = 0;
            else if (loadDirection.HasFlag(RelationLoadSettings.RecursiveLoadDirection.ChildrenOneLevel))
                loader.RecursiveInheritanceLevel = 1;
            else if (loadDirection.HasFlag(RelationLoadSettings.RecursiveLoadDirection.ParentsOneLevel))
                loader.RecursiveInheritanceLevel = -1;

        }
        
        /// <summary>
        /// Chooses the loader behind a new collection and returns null when no loader applies; a
        /// null root falls back to Root. The link branch runs only for a slave reference whose root
        /// really is the root object and when ignoreLink is false. Otherwise the hierarchy type of
        /// the parameter group decides.
        /// </summary>
        internal ReferenceObjectCollection CreateReferenceObjectCollection(ReferenceObject root, DataAccess.LoadSettingsFilter filter = null, bool ignoreLink = false)
        {
            if (root == null)
                root = Root;
            
            ObjectLoaderBase loader;
            if (IsSlave && root.IsRoot && !ignoreLink)
            {
                // Any-reference links produce no collection, so callers must handle a null result.
                if (LinkInfo.IsAnyReference)
                    return null;
                
                bool swapped = LinkInfo.Swapped;
                
                // The order of these checks matters because the first match wins: one-to-many
                // table, search query, desktop support, hierarchy slave table, then a plain link.
                // Only the desktop and plain link loaders receive Swapped, and the branches that
                // cast root to RootReferenceObject throw InvalidCastException for any other root
                // type.
                if (LinkInfo.IsTableOneToMany)
                    loader = new ObjectListLoader((RootReferenceObject)root, filter);
                else if (LinkInfo.IsSearchQueryLink)
                    loader = new SearchQueryLinkLoader(root, filter, true);
                else if (LinkInfo.LinkGroup.SupportsDesktop)
                    loader = new DesktopLinkLoader((RootReferenceObject)root, filter) { Swapped = swapped };
                else if (LinkInfo.LinkGroup.SlaveGroup.IsHierarchyTable)
                    loader = new LinkToComplexHierarchyLoader(root, filter);
                else
                    loader = new LinkLoader((RootReferenceObject)root, filter) { Swapped = swapped };
            }
            else
            {
                switch (ParameterGroup.HierarchyType)
                {
                    case ReferenceHierarchyType.Simple:
                        {
                            loader = new ObjectSimpleHierarchyLoader(root, filter);
                        }
                        break;
                    case ReferenceHierarchyType.Complex:
                        {
                            loader = GetComplexHierarchyLoader(root, filter);
                        }
                        break;
                    default:
                        {
                            // For hierarchy types other than Simple and Complex, only the root can
                            // own a collection, so a non-root object gets null.
                            if (!root.IsRoot)
                                return null;
                            loader = new ObjectLoader(root, filter, true);
                        }
                        break;
                }
            }
            
            return CreateReferenceObjectCollection(loader);
        }

        /// <summary>
        /// Picks one of four complex-hierarchy loaders from two questions: whether the object is
        /// the root, and whether the parameter group supports object instances.
        /// </summary>
        private ObjectComplexHierarchyLoaderBase GetComplexHierarchyLoader(ReferenceObject referenceObject, DataAccess.LoadSettingsFilter filter)
        {
            if (referenceObject.IsRoot)
            {
                if (!ParameterGroup.SupportsObjectsInstances)
                    return new RootObjectComplexHierarchyLoader(referenceObject, filter);
                return new RootObjectComplexHierarchyWithInstancesLoader(referenceObject, filter);
            }
            if (!ParameterGroup.SupportsObjectsInstances)
                return new ObjectComplexHierarchyLoader(referenceObject, filter);
            return new ObjectComplexHierarchyWithInstancesLoader(referenceObject, filter);
        }
        
        /// <summary>
        /// Virtual factory, so a derived reference can return its own collection type around the
        /// chosen loader.
        /// </summary>
        internal virtual ReferenceObjectCollection CreateReferenceObjectCollection(ObjectLoaderBase loader)
        {
            return new ReferenceObjectCollection(loader);
        }
        
        internal virtual Type GetReferenceObjectType() => typeof(ReferenceObject);
        
        /// <summary>
        /// Base factory that rejects link groups with InvalidOperationException. It ignores
        /// classObject, and the class is set afterwards by the classId overload.
        /// </summary>
        protected internal virtual ReferenceObject CreateInstanceOfReferenceObject(ClassObject classObject)
        {
            if (ParameterGroup.IsLinkGroup)
                throw new InvalidOperationException();
            return new ReferenceObject(this);
        }
        
        /// <summary>
        /// Base validation hooks do nothing and accept every type and object, so checks exist only
        /// where a derived reference overrides them.
        /// </summary>
        internal virtual void ValidateReferenceObjectType(Type type)
        {
        }

        internal virtual void ValidateReferenceObjectType(ReferenceObject referenceObject)
        {
        }
        
        /// <summary>
        /// The base accepts any set of objects for deletion.
        /// </summary>
        internal virtual void ValidateDeleteObjects(IReadOnlyCollection<ReferenceObject> referenceObjects)
        {
        }
        
        /// <summary>
        /// Returns null when classId is zero or negative, when no class with that id is found, or
        /// when the factory returns null. The class is assigned only to a non-null instance.
        /// </summary>
        internal virtual ReferenceObject CreateInstanceOfReferenceObject(int classId)
        {
            if (classId <= 0)
                return null;
            
            ClassObject _class = Classes.Find(classId);
            if (_class == null)
                return null;

            ReferenceObject referenceObject = CreateInstanceOfReferenceObject(_class);
            if (referenceObject != null)
                referenceObject.Class = _class;
            return referenceObject;
        }
        
		/// <summary>
		/// Uses the first non-abstract class in the order GetNotAbstractClasses returns them. When
		/// Classes is null or holds no non-abstract class, null is passed as the class.
		/// </summary>
		public ReferenceObject CreateReferenceObject()
		{
			ClassObject classObject = null;
			if (Classes is { } classTree)
			{
				var classes = classTree.GetNotAbstractClasses();
				if (classes.Count > 0)
					classObject = classes[0];
			}
			return CreateReferenceObject(null, classObject);
		}
		
		/// <summary>
		/// Same default-class choice as the parameterless overload, but the new object is created
		/// under parentObject.
		/// </summary>
		public ReferenceObject CreateReferenceObject(ReferenceObject parentObject)
		{
			ClassObject classObject = null;
			if (Classes is { } classTree)
			{
				var classes = classTree.GetNotAbstractClasses();
				if (classes.Count > 0)
					classObject = classes[0];
			}
			return CreateReferenceObject(parentObject, classObject);
		}

		public ReferenceObject CreateReferenceObject(ClassObject classObject)
		{
			return CreateReferenceObject(null, classObject);
		}

        /// <summary>
        /// Every CreateReferenceObject overload ends here, so any change to how new objects are
        /// generated belongs in GenerateNewReferenceObject.
        /// </summary>
        public ReferenceObject CreateReferenceObject(ReferenceObject parentObject, ClassObject classObject)
        {
            return GenerateNewReferenceObject(parentObject, classObject);
        }
        
        [Obsolete("Use CreateRevisionsContainer(ReferenceObject parentObject, ClassObject classObject, ReferenceObject sourceObject) instead")]
        public ReferenceObject CreateRevisionsContainer(ReferenceObject parentObject, ClassObject classObject, Guid revisionsContainerGuid)
        {
            // Both revisions-container methods refuse references whose parameter group does not
            // support revisions.
            if (!ParameterGroup.SupportsRevisions)
                throw new InvalidOperationException(string.Format(Strings.Messages.ReferenceNotSupportRevisionsError, Name));
            
            ReferenceObject result;
            
            // An empty guid skips the duplicate check entirely and creates an ordinary object that
            // is then marked as a container.
            if (revisionsContainerGuid == Guid.Empty)
            {
                result = CreateReferenceObject(parentObject, classObject);
            }
            else
            {
                using (var filter = new Filter(ParameterGroup))
                {
                    filter.Terms.AddTerm(ParameterGroup.SystemParameters.Find(SystemParameterType.Guid), ComparisonOperator.Equal, revisionsContainerGuid);
                    var subGroup = filter.Terms.AddGroup(LogicalOperator.Or, TermGroupItemType.Default);
                    subGroup.AddTerm(ParameterGroup.SystemParameters.Find(SystemParameterType.LogicalObjectGuid), ComparisonOperator.Equal, revisionsContainerGuid);
                    subGroup.AddTerm(ParameterGroup.SystemParameters.Find(SystemParameterType.IsRevisionsContainer), ComparisonOperator.Equal, true);
                    
                    // Find runs the query synchronously. Only objects flagged IsRevisionsContainer
                    // count as a conflict, so matches that are plain revisions do not block
                    // creation.
                    List<ReferenceObject> checkRevisionsContainer = Find(filter);
                    var container = checkRevisionsContainer.FirstOrDefault(obj => obj.SystemFields.IsRevisionsContainer);
                    if (container != null)
                        throw new InvalidOperationException(string.Format(Strings.Messages.RevisionsContainerExistsError, container));
                
                    result = CreateReferenceObject(parentObject, classObject);
                    result._baseObject.RevisionInfo.LogicalObjectGuid = revisionsContainerGuid;
                    // The container takes revisionsContainerGuid as its own Guid only when no
                    // found object already has that Guid, which keeps object Guids unique.
                    if (checkRevisionsContainer.FirstOrDefault(obj => obj.Guid == revisionsContainerGuid) == null)
                        result._baseObject.ObjectInfo.Guid = revisionsContainerGuid;
                }
            }
            
            // Container marking happens after either branch, so every result is flagged as a
            // container and carries an empty revision name.
            result._baseObject.RevisionInfo.IsRevisionsContainer = true;
            result._baseObject.RevisionInfo.RevisionName = string.Empty;
            
            return result;
        }
        
        /// <summary>
        /// With a null sourceObject this creates an ordinary object and marks it as a container.
        /// Otherwise the overridable CreateRevisionsContainerFromObject builds it from the source's
        /// logical guid, and there is no Guid.Empty shortcut here, unlike the obsolete overload.
        /// </summary>
        public ReferenceObject CreateRevisionsContainer(ReferenceObject parentObject, ClassObject classObject, ReferenceObject sourceObject)
        {
            if (!ParameterGroup.SupportsRevisions)
                throw new InvalidOperationException(string.Format(Strings.Messages.ReferenceNotSupportRevisionsError, Name));
            
            ReferenceObject result = sourceObject == null ? CreateReferenceObject(parentObject, classObject) : CreateRevisionsContainerFromObject(parentObject, classObject, sourceObject);
            
            result._baseObject.RevisionInfo.IsRevisionsContainer = true;
            result._baseObject.RevisionInfo.RevisionName = string.Empty;
            
            return result;
        }

        /// <summary>
        /// Takes the source's LogicalObjectGuid as the guid of the new container and throws if the
        /// query finds an existing container. For example, if the source has logical guid G and the
        /// query returns a non-container object whose Guid is G, the new container gets
        /// LogicalObjectGuid G and keeps its own generated Guid. If no object has Guid G, the
        /// container's Guid also becomes G.
        /// </summary>
        protected virtual ReferenceObject CreateRevisionsContainerFromObject(ReferenceObject parentObject, ClassObject classObject, ReferenceObject sourceObject)
        {
            Guid revisionsContainerGuid = sourceObject.SystemFields.LogicalObjectGuid;
            
            // The filter is disposed by the using block once the query and creation are done.
            using (var filter = new Filter(ParameterGroup))
            {
                filter.Terms.AddTerm(ParameterGroup.SystemParameters.Find(SystemParameterType.Guid), ComparisonOperator.Equal, revisionsContainerGuid);
                var subGroup = filter.Terms.AddGroup(LogicalOperator.Or, TermGroupItemType.Default);
                subGroup.AddTerm(ParameterGroup.SystemParameters.Find(SystemParameterType.LogicalObjectGuid), ComparisonOperator.Equal,
                    revisionsContainerGuid);
                subGroup.AddTerm(ParameterGroup.SystemParameters.Find(SystemParameterType.IsRevisionsContainer),
                    ComparisonOperator.Equal, true);

                List<ReferenceObject> checkRevisionsContainer = Find(filter);
                var container = checkRevisionsContainer.FirstOrDefault(obj => obj.SystemFields.IsRevisionsContainer);
                if (container != null)
                    throw new InvalidOperationException(string.Format(Strings.Messages.RevisionsContainerExistsError, container));

                ReferenceObject result = CreateReferenceObject(parentObject, classObject);
                result._baseObject.RevisionInfo.LogicalObjectGuid = revisionsContainerGuid;
                if (checkRevisionsContainer.FirstOrDefault(obj => obj.Guid == revisionsContainerGuid) is null)
                    result._baseObject.ObjectInfo.Guid = revisionsContainerGuid;
                return result;
            }
        }
        
        /// <summary>
        /// Copies one object with no parent, no class change, no children and no skip list.
        /// </summary>
        public ReferenceObjectCopySet CopyReferenceObject(ReferenceObject prototype)
		{
            return CopyReferenceObject(prototype, null, null, false, null);
		}
		
		/// <summary>
		/// Copies one object under parentObject with the prototype's class and without children.
		/// </summary>
		public ReferenceObjectCopySet CopyReferenceObject(ReferenceObject prototype, ReferenceObject parentObject)
		{
			return CopyReferenceObject(prototype, parentObject, null, false, null);
		}
		
		/// <summary>
		/// Copies one object as classObject when that class differs from the prototype's class.
		/// </summary>
		public ReferenceObjectCopySet CopyReferenceObject(ReferenceObject prototype, ClassObject classObject)
		{
			return CopyReferenceObject(prototype, null, classObject, false, null);
		}
		
		/// <summary>
		/// Like the class overload, but it can also copy the prototype's children.
		/// </summary>
		public ReferenceObjectCopySet CopyReferenceObject(ReferenceObject prototype, ClassObject classObject, bool copyChildren)
		{
			return CopyReferenceObject(prototype, null, classObject, copyChildren, null);
		}
		
		/// <summary>
		/// Builds a context from the skip guids, parent and children flag and copies a one-element
		/// list. The class change is wired only when classObject is non-null, the prototype has a
		/// class and the two differ.
		/// </summary>
		public ReferenceObjectCopySet CopyReferenceObject(ReferenceObject prototype, ReferenceObject parentObject, ClassObject classObject, bool copyChildren, IEnumerable<Guid> skip = null)
		{
            List<ReferenceObject> sourceList = new List<ReferenceObject>() { prototype };
            var context = new CopyReferenceObjectsContext(skip)
            {
                ParentObject = parentObject,
                CopyChildren = copyChildren,
            };
            if (classObject != null && prototype.Class != null && prototype.Class != classObject)
            {
                // The CopyObject handler compares by reference, so only the prototype itself takes
                // the new class, while copied children keep their own classes.
                context.CopyObject += (sender, e) =>
                {
                    if (ReferenceEquals(prototype, e.Prototype))
                        e.ClassObject = classObject;
                };
            }
            return CopyReferenceObjects(sourceList, context);
		}

        /// <summary>
        /// copyLinkedObjects is mapped to CopyLinkedPrototypes, and no skip list or class override
        /// is set.
        /// </summary>
        public ReferenceObjectCopySet CopyReferenceObject(ReferenceObject prototype, ReferenceObject parentObject, bool copyChildren, bool copyLinkedObjects)
        {
            CopyReferenceObjectsContext context = new CopyReferenceObjectsContext
            {
                ParentObject = parentObject,
                CopyChildren = copyChildren,
                CopyLinkedPrototypes = copyLinkedObjects,
            };
            return CopyReferenceObject(prototype, context);
        }

        /// <summary>
        /// Wraps the single prototype in a list so that single and multiple copies share one path
        /// through CopyReferenceObjects.
        /// </summary>
        public ReferenceObjectCopySet CopyReferenceObject(ReferenceObject prototype, CopyReferenceObjectsContext context)
        {
            List<ReferenceObject> sourceList = new List<ReferenceObject> { prototype };
            return CopyReferenceObjects(sourceList, context);
        }
        
        /// <summary>
        /// Multi-object form of the context-building overload. Every source object shares the same
        /// parent and the same children and linked-object flags.
        /// </summary>
        public ReferenceObjectCopySet CopyReferenceObjects(IEnumerable<ReferenceObject> sourceObjects, ReferenceObject parentObject, bool copyChildren, bool copyLinkedObjects)
        {
            CopyReferenceObjectsContext context = new CopyReferenceObjectsContext
            {
                ParentObject = parentObject,
                CopyChildren = copyChildren,
                CopyLinkedPrototypes = copyLinkedObjects,
            };
            return CopyReferenceObjects(sourceObjects, context);
        }
        
        #endregion
    }
}
