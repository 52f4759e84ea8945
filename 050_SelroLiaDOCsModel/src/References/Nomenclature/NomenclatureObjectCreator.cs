/*
 * Drives creating or editing a nomenclature object that is tied to an object in another reference
 * through its class rules. A creator is built either for a new object under a parent or around an
 * existing one, which decides whether it is in creating or editing mode and opens the needed
 * edits. CreateObject then checks uniqueness, optionally looks for similar objects, finds or
 * creates the linked source object, and commits; where an existing object is chosen it takes the
 * place of the one being built. Subclasses make the choices through the abstract and virtual
 * hooks, and Dispose cancels whatever is still open.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.Structure;
using SelroLia.DOCs.Model.Internal;
using SelroLia.DOCs.Model.Search;
using SelroLia.DOCs.Resources.Strings;

namespace SelroLia.DOCs.Model.References.Nomenclature
{
	using Messages = SelroLia.DOCs.Resources.Strings.Messages;
    /// <summary>
    /// Holds the object, its hierarchy link and the mode between construction and CreateObject;
    /// CancelCreation clears the held properties.
    /// </summary>
    [Obsolete("Will be removed in next version")]
    public abstract class NomenclatureObjectCreator : IDisposable
    {
        /// <summary>
        /// Both checks on the class are preconditions: objects must link to another reference's
        /// class and have a unique index, otherwise NotSupportedException is thrown.
        /// </summary>
        public NomenclatureObjectCreator(NomenclatureReference reference, NomenclatureType type, NomenclatureReferenceObject parentObject)
        {
            if (reference == null)
                throw new ArgumentNullException(nameof(reference));
            if (type == null)
                throw new ArgumentNullException(nameof(type));
            if (!type.HasLinkedClass)
                throw new NotSupportedException(string.Format(Messages.ObjectsNotLinkedToOtherReference, type));
            if (type.UniqueIndex == null)
                throw new NotSupportedException(string.Format(Messages.ClassHasNotUniqueRule, type));

            Reference = reference;
            Object = (NomenclatureObject)Reference.CreateReferenceObject(parentObject, type);

            // Without a parent no hierarchy link is captured; with one, the first hierarchy link
            // of the new object is kept.
            if (parentObject != null)
            {
                HierarchyLink = (NomenclatureHierarchyLink)Object.Parents.GetHierarchyLinks().FirstOrDefault();
            }

            Creating = true;
        }

        public NomenclatureObjectCreator(NomenclatureObject nomenclatureObject, NomenclatureHierarchyLink link)
        {
            if (nomenclatureObject == null)
                throw new ArgumentNullException(nameof(nomenclatureObject));
            if (!nomenclatureObject.Class.HasLinkedClass)
                throw new NotSupportedException(string.Format(Messages.ObjectsNotLinkedToOtherReference, nomenclatureObject.Class));
            if (nomenclatureObject.Class.UniqueIndex == null)
                throw new NotSupportedException(string.Format(Messages.ClassHasNotUniqueRule, nomenclatureObject.Class));

            // An object that is added but not yet saved is treated as a creation; otherwise edits
            // are opened on the object and link unless already open, and the creator runs in
            // editing mode.
            if (nomenclatureObject.IsAdded)
            {
                Creating = true;
            }
            else
            {
                if (!nomenclatureObject.Changing)
                    nomenclatureObject.BeginChanges(true);
                if (link != null && !link.Changing)
                    link.BeginChanges();
                Editing = true;
            }

            Reference = nomenclatureObject.Reference;
            Object = nomenclatureObject;
            HierarchyLink = link;
        }

        /// <summary>
        /// Runs CancelCreation, which cancels only edits still in progress and then clears the held
        /// references.
        /// </summary>
        public void Dispose()
        {
            CancelCreation();
        }

        public bool Creating { get; private set; }

        public bool Editing { get; private set; }

        public NomenclatureReference Reference { get; private set; }

        public NomenclatureObject Object { get; private set; }

        public NomenclatureHierarchyLink HierarchyLink { get; private set; }

        public virtual bool CreateObject()
        {
            // Nothing to do when the object is gone or no edit is open, which counts as success.
            if (Object == null || !Object.Changing)
                return true;

            bool exists = false;

            // CheckUnique reports a clash through a non-null result and sets exists; exists later
            // selects the copy path for an object being edited.
            if (CheckUniqueObjects)
            {
                // «десь выполн€ем проверку уникальности создаваемого объекта.

                var checkResult = Object._baseObject.CheckUnique(false, false, out exists);
                if (checkResult != null)
                {
                    // ќбъект уже существует, запрашиваем его (он может оказатьс€ и удаленным).

                    NomenclatureObject existingNomenclatureReferenceObject = null;

                    // A deleted duplicate is not fetched, so it ends in InvalidOperationException
                    // just like one that cannot be read.
                    if (!checkResult.IsObjectDeleted)
                        existingNomenclatureReferenceObject = (NomenclatureObject)checkResult.GetObject();

                    if (existingNomenclatureReferenceObject == null)
                        throw new InvalidOperationException(string.Format(Messages.AccessToExistingObjectError, Object.Name, Object.Denotation));

                    // The subclass decides: true swaps in the existing object, false returns
                    // without committing or cancelling anything.
                    if (OnExisingObjectFound(existingNomenclatureReferenceObject))
                    {
                        AddExistingObject(existingNomenclatureReferenceObject);
                        return true;
                    }

                    return false;
                }
            }

            // An edited object with exists false skips this block and is simply committed below.
            if (exists || Creating)
            {
                // ѕоиск похожих объектов.

                if (SearchSimilarObjects)
                {
                    var similarObjects = GetSimilarObjects();
                    if (similarObjects.Count > 0)
                    {
                        NomenclatureObject exisingObject;

                        // The base hook throws NotSupportedException, so a subclass that turns on
                        // SearchSimilarObjects must override it; false aborts, while a null choice
                        // goes on past the search.
                        if (!OnSimilarObjectsFound(similarObjects, out exisingObject))
                            return false;

                        if (exisingObject != null)
                        {
                            // The chosen object must be one of those offered.
                            if (!similarObjects.Contains(exisingObject))
                                throw new ApplicationException();

                            AddExistingObject(exisingObject);
                            return true;
                        }
                    }
                }

                // «десь создаем новый объект (объект не существовал в принципе).

                if (Creating)
                {
                    // Builds a search in the linked class's reference: one term for the class and
                    // one per rule, each equating the reference parameter with the nomenclature
                    // value; two rules give three terms.
                    var classGroup = Object.Class.LinkedClass.Classes.Owner;
                    var references = classGroup.ReferenceInfo.CreateReference();
                    var filter = new Filter(classGroup.ReferenceInfo);
                    filter.Terms.AddTerm(classGroup.ClassParameterInfo, ComparisonOperator.Equal, Object.Class.LinkedClass);

                    foreach (var rule in Object.Class.Rules)
                    {
                        filter.Terms.AddTerm(rule.ReferenceParameter, ComparisonOperator.Equal, Object.ParameterValues[rule.NomenclatureParameter].Value);
                    }

                    ReferenceObject foundObj = null;
                    var foundRefObjects = references.Find(filter);
                    if (foundRefObjects.Count == 0)
                    {
                        // No source object matches, so a new one is made with the rule values
                        // copied in; a null from CreateNewObject aborts with false.
                        foundObj = CreateNewObject(Object.Class, references, Object.Class.LinkedClass, null);
                        if (foundObj == null)
                            return false;

                        try
                        {
                            if (foundObj.Class != Object.Class.LinkedClass)
                                throw new ApplicationException();
                            
                            foreach (var rule in Object.Class.Rules)
                            {
                                foundObj[rule.ReferenceParameter].Value = Object[rule.NomenclatureParameter].Value;
                            }
                        }
                        catch
                        {
                            // On any failure the new source object is cancelled before the
                            // exception is rethrown, so it is not left half-made.
                            SaveNewObject(foundObj, false);
                            throw;
                        }

                        SaveNewObject(foundObj, true);
                    }
                    else
                    {
                        // The subclass picks among the matches; a null pick or one outside the
                        // list returns false.
                        foundObj = OnSourceObjectsFound(foundRefObjects);
                        if (foundObj == null || !foundRefObjects.Contains(foundObj))
                        {
                            return false;
                        }

                        // A source object already backing a nomenclature object may not be linked
                        // again.
                        if (Reference.FindByLinkedObject(foundObj) != null)
                        {
                            throw new InvalidOperationException(string.Format(Messages.UnableToCreateNomenclatureObject, foundObj));
                        }
                    }

                    // For references with desktop support the source is checked out to the current
                    // user, failing when CheckOut does not return it.
                    if (foundObj.Reference.ParameterGroup.SupportsDesktop && !foundObj.IsCheckedOutByCurrentUser)
                    {
                        if (!foundObj.CheckOut(false).Contains(foundObj))
                        {
                            throw new InvalidOperationException(string.Format(Messages.CheckOutFailed, foundObj));
                        }
                    }

                    Object.LinkedObject = foundObj;
                }
                else
                {
                    // Editing path with exists set: instead of saving the edited object, a copy is
                    // made under the parent of the captured link, with a copy of its linked object
                    // that carries the current rule values.
                    var newNomenclatureObject = (NomenclatureObject)Object.CreateCopy((ClassObject)null, HierarchyLink == null ? null : HierarchyLink.ParentObject, null, true);

                    using (var newSession = new EditSession(newNomenclatureObject, true))
                    {
                        var linkedObjectCopy = Object.LinkedObject.CreateCopy();

                        using (var session = new EditSession(linkedObjectCopy, true))
                        {
                            foreach (var rule in Object.Class.Rules)
                                session.Object[rule.ReferenceParameter].Value = Object[rule.NomenclatureParameter].Value;
                            session.EndChanges();
                        }

                        newNomenclatureObject.LinkedObject = linkedObjectCopy;

                        // The new object's first hierarchy link takes the parameter values of the
                        // link being edited.
                        var newLink = (NomenclatureHierarchyLink)newSession.Object.Parents.GetHierarchyLinks().FirstOrDefault();
                        if (newLink != null)
                        {
                            newLink.BeginChanges();
                            newLink.ParameterValues.SetValues(HierarchyLink.ParameterValues);
                            newLink.EndChanges();
                        }

                        newSession.EndChanges();
                        OnNewNomenclatureObjectCreated(Object, newNomenclatureObject);

                        // Swaps the copy in; since the creator is editing, SetExistingObject
                        // cancels the original edits and deletes the old link, and the method
                        // returns without committing the original.
                        SetExistingObject(newNomenclatureObject, newLink);
                    }

                    return true;
                }
            }

            // ≈сли существующий объект

            Object.EndChanges();
            // The link is committed only if an edit on it is open; the completion hook gets the
            // same object as both arguments.
            if (HierarchyLink != null && HierarchyLink.Changing)
                HierarchyLink.EndChanges();
            OnNewNomenclatureObjectCreated(Object, Object);
            return true;
        }

        /// <summary>
        /// Cancelling runs in a try so that the references are cleared even if a cancel throws;
        /// once Object is null, further calls do nothing.
        /// </summary>
        public virtual void CancelCreation()
        {
            if (Object != null)
            {
                try
                {
                    if (Object.Changing)
                        Object.CancelChanges();
                    if (HierarchyLink != null && HierarchyLink.Changing)
                        HierarchyLink.CancelChanges();
                }
                finally
                {
                    Reference = null;
                    Object = null;
                    HierarchyLink = null;
                }
            }
        }

        /// <summary>
        /// ¬озвращает список объектов, наиболее похожих на создаваемый объект номенклатуры.
        /// </summary>
        /// <returns>—писок объектов номенклатуры.</returns>
        public List<NomenclatureObject> GetSimilarObjects()
        {
            // Fails after CancelCreation has cleared the state.
            if (Reference == null)
                throw new InvalidOperationException();

            return Object.GetSimilarObjects();
        }

        /// <summary>
        /// Returns the link joining exactly this parent and object, or null when the object is null
        /// or has none.
        /// </summary>
        internal NomenclatureHierarchyLink FindExistingLink(NomenclatureReferenceObject parentObject, NomenclatureObject exisingObject)
        {
            if (exisingObject == null)
                return null;
            var links = exisingObject.Parents.GetHierarchyLinks();
            if (links == null)
                return null;
            foreach (var hierarchyLink in links)
            {
                if (hierarchyLink != null && hierarchyLink.ParentObject == parentObject && hierarchyLink.ChildObject == exisingObject)
                {
                    return hierarchyLink as NomenclatureHierarchyLink;
                }
            }

            return null;
        }

        /// <summary>
        /// ѕодменить создаваемый объект номенклатуры существующим.
        /// </summary>
        /// <param name="exisingObject">»меющийс€ в наличии объект номенклатуры.</param>
        public void AddExistingObject(NomenclatureObject exisingObject)
        {
            if (exisingObject == null)
                throw new ArgumentNullException(nameof(exisingObject));

            NomenclatureHierarchyLink exisingHierarchyLink = null;
            // With a captured link, the existing object gets a link to the same parent, reusing
            // one that exists or creating it, and that link receives and commits the same
            // parameter values.
            if (HierarchyLink != null)
            {
                exisingHierarchyLink = FindExistingLink(HierarchyLink.ParentObject, exisingObject);

                if (exisingHierarchyLink != null)
                    exisingHierarchyLink.BeginChanges();
                else
                    exisingHierarchyLink = (NomenclatureHierarchyLink)exisingObject.CreateParentLink(HierarchyLink.ParentObject);

                exisingHierarchyLink.ParameterValues.SetValues(HierarchyLink.ParameterValues);
                exisingHierarchyLink.EndChanges();
            }

            SetExistingObject(exisingObject, exisingHierarchyLink);
        }

        /// <summary>
        /// ѕодмен€ет создаваемый объект номенклатуры существующими, сохран€€ св€зь объекта иерархии.
        /// </summary>
        private void SetExistingObject(NomenclatureObject exisingObject, NomenclatureHierarchyLink link)
        {
            // Each replacement sits in a finally, so Object and HierarchyLink are swapped even if
            // cancelling throws. In editing mode the old link is deleted rather than only
            // cancelled.
            try
            {
                if (Object.Changing)
                {
                    Object.CancelChanges();
                }
            }
            finally
            {
                Object = exisingObject;
            }

            try
            {
                if (HierarchyLink != null)
                {
                    if (HierarchyLink.Changing)
                    {
                        HierarchyLink.CancelChanges();
                    }
                    if (Editing)
                    {
                        HierarchyLink.Delete();
                    }
                }
            }
            finally
            {
                HierarchyLink = link;
            }
        }

        /// <summary>
        /// Uniqueness is checked by default; a subclass may switch it off.
        /// </summary>
        protected virtual bool CheckUniqueObjects => true;

        /// <summary>
        /// ќбъект создаетс€ из существующего, производитс€ стандартный поиск \ замена.
        /// </summary>
        protected virtual bool SearchSimilarObjects => false;

        /// <summary>
        /// Asked when a unique duplicate exists; returning true replaces the object being built
        /// with it.
        /// </summary>
        protected abstract bool OnExisingObjectFound(NomenclatureObject exisingObject);

        /// <summary>
        /// Asked to choose among matching source objects; the choice must be from the list, or null
        /// to abort.
        /// </summary>
        protected abstract ReferenceObject OnSourceObjectsFound(List<ReferenceObject> objects);

        protected virtual bool OnSimilarObjectsFound(List<NomenclatureObject> objects, out NomenclatureObject exisingObject)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// With no parent given, the parent comes from FindDefaultParnet, which may itself return
        /// null.
        /// </summary>
        protected virtual ReferenceObject CreateNewObject(NomenclatureType nomenclatureClass, Reference reference, ClassObject linkedClass, ReferenceObject parentObject)
        {
            ReferenceObject defaultParent = parentObject == null ? FindDefaultParnet(nomenclatureClass, reference, parentObject) : parentObject;
            return reference.CreateReferenceObject(defaultParent, linkedClass);
        }

        /// <summary>
        /// Starts from parentObject; a DefaultNewObjectFolder attribute with a non-empty key
        /// replaces it with the object of that key, which may be null, and with CreateUserSubfolder
        /// set a child folder named after the current user is found or created and used instead.
        /// </summary>
        protected virtual ReferenceObject FindDefaultParnet(NomenclatureType classObject, Reference reference, ReferenceObject parentObject)
        {
            // »щем атрибут DefaultNewObjectFolder.
            DefaultNewObjectFolderAttribute attribute = classObject.Attributes.DefaultNewObjectFolder;

            // ≈сли атрибут не задан, то возвращаем родительский объект.
            if (attribute == null)
            {
                return parentObject;
            }

            // ѕытаемс€ найти объект папки по id из атрибута.
            // ≈сли объект не найден или не был задан id папки, то заисваем в качестве родительского переданный в функцию
            ReferenceObject defaultParent = parentObject;
            if (attribute.DefaultFolderKey != Guid.Empty)
            {
                defaultParent = reference.Find(attribute.DefaultFolderKey);
            }

            // ≈сли дефолтный объект найден и включен параметр создани€ подпапки пользовател€, то провер€ем в родительской папке наличие подпапки
            if (defaultParent != null && attribute.CreateUserSubfolder)
            {
                // The name is trimmed, so leading or trailing spaces in the user name do not
                // create a second folder.
                string userName = ClientView.Current.UserName.Trim();
                ReferenceObject subFolder = FindChildFolderByUserName(defaultParent, userName);

                // ≈сли не найдена, то создаем
                // »м€ папки будет равно имени пользовател€
                ParameterInfo nameParam = reference.ParameterGroup.DefaultVisibleParameter;
                // A new subfolder has the same class as the default folder and its name in the
                // reference's default visible parameter; if that parameter is missing, no folder
                // is created and the default folder is kept.
                if (subFolder == null && nameParam != null)
                {
                    try
                    {
                        subFolder = reference.CreateReferenceObject(defaultParent, defaultParent.Class);
                        subFolder[nameParam].Value = userName;
                        subFolder.EndChanges();
                    }
                    catch
                    {
                        // A failed save cancels the half-made folder before rethrowing.
                        if (subFolder != null)
                            subFolder.CancelChanges();
                        throw;
                    }
                }

                // ≈сли на предыдущем этапе создали подпапку, то возвращаем ее
                // ≈сли не создали, то заисваем в качестве родительского объекта базовую папку
                if (subFolder != null)
                {
                    defaultParent = subFolder;
                }
            }

            return defaultParent;
        }

        /// <summary>
        /// Commits when saveChanges is true, otherwise cancels.
        /// </summary>
        protected virtual void SaveNewObject(ReferenceObject newReferenceObject, bool saveChanges)
        {
            if (saveChanges)
                newReferenceObject.EndChanges();
            else
                newReferenceObject.CancelChanges();
        }

        /// <summary>
        /// ¬ызываетс€ при создании после создани€ дубликата с основного объекта. Ёто выполн€етс€ во врем€ изменени€ (дочернего) ссылаемого объекта,
        /// поэтому необходимо объект клонировани€ не помечать, чтобы он не был сохранен!
        /// ≈сли на основе этого метода необходимо сохранить измененные дочерние объекты этого нового объекта, то это нужно делать вручную.
        /// </summary>
        /// <param name="exisingObject"></param>
        /// <param name="newObject"></param>
        protected virtual void OnNewNomenclatureObjectCreated(NomenclatureObject exisingObject, NomenclatureObject newObject)
        {
        }

        /// <summary>
        /// Returns null unless the parent can hold children and a name parameter exists; matches
        /// only children of the parent's own class whose name equals the user name exactly, so
        /// user1 does not match User1.
        /// </summary>
        private ReferenceObject FindChildFolderByUserName(ReferenceObject parentFolder, string userName)
        {
            if (parentFolder == null 
                || string.IsNullOrEmpty(userName) 
                || !parentFolder.Class.CanContainChildren)
            {
                return null;
            }

            ParameterInfo nameParam = parentFolder.Reference.ParameterGroup.DefaultVisibleParameter;
            if (nameParam == null)
            {
                return null;
            }

            foreach (var reference in parentFolder.Children)
            {
                if (reference.Class == parentFolder.Class 
                    && string.Compare(reference[nameParam].ToString(), userName) == 0)
                {
                    return reference;
                }
            }

            return null;
        }
    }
}
