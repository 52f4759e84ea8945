/*
 * Wraps a ComplexHierarchyLink and a MacroContext in objects that macros can use, exposing each
 * member under an English name and a Russian name, with the Russian members forwarding to the
 * English ones. Concrete accessors are built by static CreateInstance factories, which call
 * Initialize to store the link and context and register the accessor with the context.
 * Link-editing members call OnChanging to open edit mode on demand, and Save then commits the
 * edits. Copy and FullCopy turn names or GUID strings into GUID sets, let the wrapped link make
 * the copy, and wrap the result with the same context. The list classes wrap a sequence of links
 * into accessors, and their Remove falls back to matching by GUID.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlTypes;
using System.Linq;

using SelroLia.DOCs.Model.Macros.ObjectModel.Collections;
using SelroLia.DOCs.Model.Macros.ObjectModel.Types;
using SelroLia.DOCs.Model.Parameters;
using SelroLia.DOCs.Model.Permissions;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.DOCs.Model.Macros.ObjectModel
{
    /// <summary>
    /// Base accessor whose every member dereferences HierarchyLink, so an instance is usable only
    /// after Initialize has run. Deriving from MarshalByRefObject lets callers in another
    /// application domain reach it through a proxy rather than a copy.
    /// </summary>
    public class HierarchyLinkAccessor : MarshalByRefObject, IProxyValue
    {
        #region Конструкторы

        internal HierarchyLinkAccessor()
        {
        }

        #endregion

        #region Свойства

        internal ComplexHierarchyLink HierarchyLink { get; private set; }

        internal MacroContext Context { get; private set; }

        #endregion

        #region Методы

        /// <summary>
        /// Sets both properties before calling Register, so the context receives a fully set-up
        /// accessor.
        /// </summary>
        internal void Initialize(ComplexHierarchyLink hierarchyLink, MacroContext context)
        {
            HierarchyLink = hierarchyLink;
            Context = context;
            Context.Register(this);
        }

        /// <summary>
        /// A null lease under .NET remoting means the proxy never expires while a caller holds it.
        /// </summary>
        public override object InitializeLifetimeService()
        {
            return null;
        }

        /// <summary>
        /// Opens edit mode only when the link is not already changing, so several edits in a row
        /// start one editing session and not one per call.
        /// </summary>
        protected internal void OnChanging()
        {
            if (HierarchyLink.Changing == false)
            {
                BeginChanges();
            }
        }

        /// <summary>
        /// Looks the name up among the relations of the hierarchy group of the link's reference. If
        /// that reference has no hierarchy group, the null-conditional yields null, and this gives
        /// the same ArgumentException as an unknown name.
        /// </summary>
        private SelroLia.DOCs.Model.Structure.ParameterGroup GetLinkGroup(string linkName)
        {
            if (linkName == null)
            {
                throw new ArgumentNullException("linkName");
            }

            var hierarchyGroup = HierarchyLink.Reference.ParameterGroup.HierarchyGroup;
            var relationGroup = hierarchyGroup?.GetRelations().Find(linkName);
            if (relationGroup == null)
            {
                throw new ArgumentException(string.Format(SelroLia.DOCs.Resources.Strings.Messages.HierarchyGroupDoesNotContainLinkError, HierarchyLink.Reference.Name, linkName), "linkName");
            }

            return relationGroup;
        }

        public override string ToString()
        {
            return HierarchyLink.ToString();
        }

        /// <summary>
        /// Each get or set goes through Parameter, which builds a fresh ParameterAccessor on every
        /// access.
        /// </summary>
        public DynamicType this[string parameter]
        {
            get
            {
                return Parameter[parameter];
            }
            set
            {
                Parameter[parameter] = value;
            }
        }

        /// <summary>
        /// Unwraps to the underlying link, and a null accessor gives null instead of throwing.
        /// </summary>
        public static explicit operator ComplexHierarchyLink(HierarchyLinkAccessor accessor)
        {
            return accessor == null ? null : accessor.HierarchyLink;
        }

        #endregion

        #region Внутренние делегаты

        /// <summary>
        /// Factory passed to the copy helpers so that the copy is wrapped in the concrete type the
        /// caller asked for, HierarchyLink or Подключение.
        /// </summary>
        internal delegate T CreateInstanceDelegate<T>(ComplexHierarchyLink hierarchyLink, MacroContext context)
            where T : HierarchyLinkAccessor;

        #endregion

        #region Внутренние методы

        /// <summary>
        /// Resolves each entry of skipParameters in turn: first as a GUID string, then as the name
        /// of a parameter value of this link, then as the name of any group under the main group.
        /// The first match found is used. An entry that matches nothing throws before anything is
        /// copied, and duplicates collapse in the HashSet.
        /// </summary>
        private T CreateCopy<T>(CreateInstanceDelegate<T> linkCreator, bool copyApplicability, string[] skipParameters)
            where T : HierarchyLinkAccessor
        {
            var skipGuids = new HashSet<Guid>();
            foreach (string paramName in skipParameters)
            {
                Guid guid;
                // On a parse failure TryParse sets guid to Guid.Empty, and the name lookups below
                // take that as their signal to try; for example "Qty" fails to parse, so the
                // parameter named "Qty" supplies its GUID.
                Guid.TryParse(paramName, out guid);

                // как например GUID-а не передали
                if (guid == Guid.Empty)
                {
                    // смотрим, не имя ли параметра передали
                    var findParam = HierarchyLink.ParameterValues.FirstOrDefault(p => p.ParameterInfo.Name == paramName);
                    if (findParam != null)
                    {
                        guid = findParam.ParameterInfo.Guid;
                    }
                }
                // Runs only if neither the GUID parse nor the parameter-name lookup gave a GUID,
                // so a parameter name takes precedence over a group with the same name.
                if (guid == Guid.Empty)
                {
                    // имя связи может быть
                    var foundGroup = HierarchyLink.MainGroup.GetAllGroups().FirstOrDefault(pg => pg.Name == paramName);
                    if (foundGroup != null)
                    {
                        guid = foundGroup.Guid;
                    }
                }
                if (guid == Guid.Empty)
                {
                    throw new ArgumentException(string.Format(SelroLia.DOCs.Resources.Strings.Messages.ParameterOrGroupNotFoundError, paramName), "skipParameters");
                }

                skipGuids.Add(guid);
            }

            // skipGuids and copyApplicability go straight to the link's own copy routine; the
            // returned link is new and is not yet wrapped.
            var copy = HierarchyLink.CreateCopyInternal(skipGuids, copyApplicability, null, null);

            // оборачиваем в MacroContext-based объект
            return linkCreator(copy, Context);
        }

        /// <summary>
        /// Like CreateCopy, except that names are matched only against the links of the main group,
        /// not against parameters or all groups. The resolved GUIDs say which links go with the
        /// full copy, and omitted parent or child accessors pass through as null.
        /// </summary>
        private T CreateFullCopy<T>(CreateInstanceDelegate<T> linkCreator, ObjectAccessor newParent = null, ObjectAccessor newChild = null, params string[] copyLinks)
            where T : HierarchyLinkAccessor
        {
            var copiedGuids = new HashSet<Guid>();
            foreach (string linkName in copyLinks)
            {
                Guid guid;
                Guid.TryParse(linkName, out guid);

                // как например GUID-а не передали
                if (guid == Guid.Empty)
                {
                    // имя связи может быть
                    var foundLink = HierarchyLink.MainGroup.GetLinks().FirstOrDefault(pg => pg.Name == linkName);
                    if (foundLink != null)
                    {
                        guid = foundLink.Guid;
                    }
                }
                if (guid == Guid.Empty)
                {
                    // An entry that is neither a GUID nor the name of a link aborts the whole
                    // copy.
                    throw new ArgumentException(string.Format(SelroLia.DOCs.Resources.Strings.Messages.LinkNotFoundByNameError, linkName), "copyLinks");
                }

                copiedGuids.Add(guid);
            }

            // The null-conditional passes null when no new parent or child accessor was given.
            var copy = HierarchyLink.CreateFullCopy(copiedGuids, newParent?.Object, newChild?.Object);

            return linkCreator(copy, Context);
        }

        #endregion
        #region EN

        [Info(Language.EN)]
        public Boolean Changing
        {
            get { return HierarchyLink.Changing; }
        }

        [Info(Language.EN)]
        public Boolean IsDeleted
        {
            get { return HierarchyLink.IsDeleted; }
        }

        [Info(Language.EN, "Parameter", "Parameter[\"parameterName\"]")]
        public ParameterAccessor Parameter
        {
            // Parameters are read through a new wrapper of the child object paired with this
            // accessor, built again on each access.
            get { return new ParameterAccessor(RefObj.CreateInstance(HierarchyLink.ChildObject, Context), this, true); }
        }

        [Info(Language.EN, "Parent Object")]
        public RefObj ParentObject
        {
            // Wraps the parent object without the link, unlike ChildObject, which also passes the
            // link.
            get { return RefObj.CreateInstance(HierarchyLink.ParentObject, Context); }
        }

        [Info(Language.EN, "Child Object")]
        public RefObj ChildObject
        {
            // Also hands the wrapper the link itself, which ParentObject does not.
            get { return RefObj.CreateInstance(HierarchyLink.ChildObject, Context, HierarchyLink); }
        }

        [Info(Language.EN, "Linked Object", "LinkedObject[\"linkName\"]")]
        public LinkedObjectAccessor<RefObj> LinkedObject
        {
            // Passes RefObj.CreateInstance so that linked objects come back as English-named
            // wrappers.
            get { return new LinkedObjectAccessor<RefObj>(this, RefObj.CreateInstance); }
        }

        [Info(Language.EN, "Linked Objects", "LinkedObjects[\"linkName\"]")]
        public LinkedObjectsAccessor<RefObj, RefObjList> LinkedObjects
        {
            get { return new LinkedObjectsAccessor<RefObj, RefObjList>(this); }
        }

        [Info(Language.EN)]
        public ReferenceAccessor Reference
        {
            // Reaches the reference description through the reference group of the link's
            // reference, and builds a new accessor each time.
            get { return new ReferenceAccessor(HierarchyLink.Reference.ParameterGroup.ReferenceGroup.ReferenceInfo, Context); }
        }

        /// <summary>
        /// Does nothing for a null object, and then does not even enter edit mode. A to-one link
        /// has its object replaced, while a to-many link has the object added to those already
        /// linked.
        /// </summary>
        [Info(Language.EN, "Add Link")]
        public void AddLink(string linkName, ObjectAccessor refObj)
        {
            if (refObj == null)
            {
                return;
            }

            // Edit mode is opened before the name is resolved, so an unknown name throws with the
            // link already in edit mode.
            OnChanging();
            SelroLia.DOCs.Model.Structure.ParameterGroup linkGroup = GetLinkGroup(linkName);
            if (linkGroup.IsLinkToOne)
            {
                HierarchyLink.SetLinkedObject(linkGroup, refObj.Object);
            }
            else
            {
                HierarchyLink.AddLinkedObject(GetLinkGroup(linkName), refObj.Object);
            }
        }

        /// <summary>
        /// Ignores a null object, and otherwise removes that one object from the named link after
        /// opening edit mode.
        /// </summary>
        [Info(Language.EN, "Remove Link")]
        public void RemoveLink(string linkName, ObjectAccessor refObj)
        {
            // RefObj невозможно сравнить, см. RefObj.Equals
            if (refObj == null)
            {
                return;
            }

            OnChanging();
            HierarchyLink.RemoveLinkedObject(GetLinkGroup(linkName), refObj.Object);
        }

        /// <summary>
        /// Clears the named link by setting its object to null; the cast picks the ReferenceObject
        /// overload of SetLinkedObject.
        /// </summary>
        [Info(Language.EN, "Remove Link")]
        public void RemoveLink(string linkName)
        {
            OnChanging();
            HierarchyLink.SetLinkedObject(GetLinkGroup(linkName), (ReferenceObject)null);
        }

        /// <summary>
        /// Commits the changes opened by BeginChanges, or opened implicitly by the link-editing
        /// methods.
        /// </summary>
        [Info(Language.EN)]
        public void Save()
        {
            HierarchyLink.EndChanges();
        }

        [Info(Language.EN, "Begin Changes")]
        public void BeginChanges()
        {
            HierarchyLink.BeginChanges();
        }

        [Info(Language.EN, "Cancel Changes")]
        public void CancelChanges()
        {
            HierarchyLink.CancelChanges();
        }

        /// <summary>
        /// Deletion goes through the child object, which removes this link, and its result is
        /// returned unchanged.
        /// </summary>
        [Info(Language.EN)]
        public Boolean Delete()
        {
            return HierarchyLink.ChildObject.DeleteLink(HierarchyLink);
        }

        /// <summary>
        /// skipParameters takes GUID strings, parameter names or group names; see CreateCopy for
        /// the order in which they are tried.
        /// </summary>
        [Info(Language.EN)]
        public HierarchyLink Copy(Boolean copyApplicability = false, params string[] skipParameters)
        {
            return CreateCopy<HierarchyLink>(ObjectModel.HierarchyLink.CreateInstance, copyApplicability, skipParameters);
        }

        [Info(Language.EN, "Full Copy")]
        public HierarchyLink FullCopy(params string[] copyLinks)
        {
            return CreateFullCopy<HierarchyLink>(ObjectModel.HierarchyLink.CreateInstance, copyLinks: copyLinks);
        }

        /// <summary>
        /// The new parent and child are unwrapped to their objects; either one may be null.
        /// </summary>
        [Info(Language.EN, "Full Copy")]
        public HierarchyLink FullCopy(ObjectAccessor newParent, ObjectAccessor newChild, params string[] copyLinks)
        {
            return CreateFullCopy<HierarchyLink>(ObjectModel.HierarchyLink.CreateInstance, newParent, newChild, copyLinks);
        }

        #endregion
        #region RU

        /// <summary>
        /// Each Russian member carries the Key of its English counterpart and mostly forwards to
        /// it. The members that return wrappers build the Russian wrapper types, Объект and
        /// Подключение, instead of RefObj and HierarchyLink.
        /// </summary>
        [Info(Language.RU, Key = "Changing")]
        public Boolean Редактируется
        {
            get { return Changing; }
        }

        [Info(Language.RU, Key = "IsDeleted")]
        public Boolean Удален
        {
            get { return IsDeleted; }
        }

        [Info(Language.RU, "Параметр", "Параметр[\"имяПараметра\"]", Key = "Parameter")]
        public ParameterAccessor Параметр
        {
            // Builds its own ParameterAccessor over an Объект wrapper rather than forwarding to
            // Parameter.
            get { return new ParameterAccessor(Объект.CreateInstance(HierarchyLink.ChildObject, Context), this, true); }
        }

        [Info(Language.RU, "Родительский объект", Key = "ParentObject")]
        public Объект РодительскийОбъект
        {
            get { return Объект.CreateInstance(HierarchyLink.ParentObject, Context); }
        }

        [Info(Language.RU, "Дочерний объект", Key = "ChildObject")]
        public Объект ДочернийОбъект
        {
            get { return Объект.CreateInstance(HierarchyLink.ChildObject, Context, HierarchyLink); }
        }

        [Info(Language.RU, "Связанный объект", "СвязанныйОбъект[\"имяСвязи\"]", Key = "LinkedObject")]
        public LinkedObjectAccessor<Объект> СвязанныйОбъект
        {
            get { return new LinkedObjectAccessor<Объект>(this, Объект.CreateInstance); }
        }

        [Info(Language.RU, "Связанные объекты", "СвязанныеОбъекты[\"имяСвязи\"]", Key = "LinkedObjects")]
        public LinkedObjectsAccessor<Объект, Объекты> СвязанныеОбъекты
        {
            get { return new LinkedObjectsAccessor<Объект, Объекты>(this); }
        }

        [Info(Language.RU, Key = "Reference")]
        public ReferenceAccessor Справочник
        {
            get { return Reference; }
        }

        [Info(Language.RU, "Подключить (имя связи, объект)", Key = "AddLink")]
        public void Подключить(String имяСвязи, ObjectAccessor объект)
        {
            AddLink(имяСвязи, объект);
        }

        [Info(Language.RU, "Отключить (имя связи, объект)", Key = "RemoveLink")]
        public void Отключить(String имяСвязи, ObjectAccessor объект)
        {
            RemoveLink(имяСвязи, объект);
        }

        [Info(Language.RU, "Отключить (имя связи)", Key = "RemoveLink")]
        public void Отключить(String имяСвязи)
        {
            RemoveLink(имяСвязи);
        }

        [Info(Language.RU, Key = "Save")]
        public void Сохранить()
        {
            Save();
        }

        [Info(Language.RU, Key = "BeginChanges")]
        public void Изменить()
        {
            BeginChanges();
        }

        [Info(Language.RU, "Отменить изменения", Key = "CancelChanges")]
        public void ОтменитьИзменения()
        {
            CancelChanges();
        }

        [Info(Language.RU, Key = "Delete")]
        public Boolean Удалить()
        {
            return Delete();
        }

        /// <summary>
        /// Same resolution rules as Copy, but the result is wrapped as Подключение.
        /// </summary>
        [Info(Language.RU, Key = "Copy")]
        public Подключение Копия(Boolean копироватьПрименяемость = false, params string[] пропущенныеПараметры)
        {
            return CreateCopy<Подключение>(Подключение.CreateInstance, копироватьПрименяемость, пропущенныеПараметры);
        }

        [Info(Language.RU, "Полная копия", Key = "FullCopy")]
        public Подключение ПолнаяКопия(params string[] копируемыеСвязи)
        {
            return CreateFullCopy<Подключение>(Подключение.CreateInstance, copyLinks: копируемыеСвязи);
        }

        [Info(Language.RU, "Полная копия", Key = "FullCopy")]
        public Подключение ПолнаяКопия(ObjectAccessor новыйРодительскийОбъект, ObjectAccessor новыйДочернийОбъект, params string[] копируемыеСвязи)
        {
            return CreateFullCopy<Подключение>(Подключение.CreateInstance, новыйРодительскийОбъект, новыйДочернийОбъект, копируемыеСвязи);
        }

        #endregion

        #region IProxyValue Members

        /// <summary>
        /// Lets code that receives the proxy get back the wrapped link itself.
        /// </summary>
        object IProxyValue.GetRealValue()
        {
            return HierarchyLink;
        }

        #endregion
    }

    /// <summary>
    /// English-named concrete accessor, returned by the English members.
    /// </summary>
    [TypeInfo(Language.EN, "Hierarchy Link")]
    public class HierarchyLink : HierarchyLinkAccessor
    {
        internal HierarchyLink()
        {
        }

        /// <summary>
        /// Returns null for a null link, so callers can wrap a link that may be absent without
        /// checking it first.
        /// </summary>
        public static HierarchyLink CreateInstance(ComplexHierarchyLink hierarchyLink, MacroContext context)
        {
            if (hierarchyLink == null)
            {
                return null;
            }

            var instance = new HierarchyLink();
            instance.Initialize(hierarchyLink, context);
            return instance;
        }
    }

    /// <summary>
    /// Russian-named concrete accessor, created in the same way as HierarchyLink.
    /// </summary>
    [TypeInfo(Language.RU, Key = "HierarchyLink")]
    public class Подключение : HierarchyLinkAccessor
    {
        internal Подключение()
        {
        }

        public static Подключение CreateInstance(ComplexHierarchyLink hierarchyLink, MacroContext context)
        {
            if (hierarchyLink == null)
            {
                return null;
            }

            var instance = new Подключение();
            instance.Initialize(hierarchyLink, context);
            return instance;
        }
    }

    /// <summary>
    /// Mutable list of accessors. Subclasses supply CreateAccessor, which Initialize applies to
    /// every source link, so a null source link becomes a null entry. The list is registered with
    /// the context after it is filled.
    /// </summary>
    public abstract class HierarchyLinkAccessorList<T> : MarshalByRefObject, IList<T>
        where T : HierarchyLinkAccessor
    {
        #region Приватные поля

        private List<T> _hierarchyLinks;
        /// <summary>
        /// Created on first use, so a list made by a parameterless constructor works without
        /// Initialize.
        /// </summary>
        private List<T> HierarchyLinks
        {
            get { return _hierarchyLinks ?? (_hierarchyLinks = new List<T>()); }
        }

        #endregion

        protected HierarchyLinkAccessorList()
        {
        }

        internal void Initialize(IEnumerable<ComplexHierarchyLink> sourceLinks, MacroContext context)
        {
            // ToList evaluates the Select at once, so the source is enumerated here and later
            // changes to it are not seen; a null sourceLinks throws.
            _hierarchyLinks = sourceLinks.Select(o => CreateAccessor(o, context)).ToList();

            context.Register(this);
        }

        internal abstract T CreateAccessor(ComplexHierarchyLink hierarchyLink, MacroContext context);

        public override object InitializeLifetimeService()
        {
            return null;
        }

        #region IList<T> Members

        public int IndexOf(T item)
        {
            return HierarchyLinks.IndexOf(item);
        }

        public void Insert(int index, T item)
        {
            HierarchyLinks.Insert(index, item);
        }

        public void RemoveAt(int index)
        {
            HierarchyLinks.RemoveAt(index);
        }

        public T this[int index]
        {
            get
            {
                return HierarchyLinks[index];
            }
            set
            {
                HierarchyLinks[index] = value;
            }
        }

        public void Add(T item)
        {
            HierarchyLinks.Add(item);
        }

        public void Clear()
        {
            HierarchyLinks.Clear();
        }

        public bool Contains(T item)
        {
            return HierarchyLinks.Contains(item);
        }

        public void CopyTo(T[] array, int arrayIndex)
        {
            HierarchyLinks.CopyTo(array, arrayIndex);
        }

        public int Count
        {
            get { return HierarchyLinks.Count; }
        }

        public bool IsReadOnly
        {
            get { return false; }
        }

        /// <summary>
        /// Tries the list's own equality first. Two accessors built separately over the same link
        /// are different objects, so a second pass removes the first entry whose underlying link
        /// has the same Guid, skipping null entries.
        /// </summary>
        public bool Remove(T item)
        {
            if (HierarchyLinks.Remove(item))
            {
                return true;
            }
            // RefObj невозможно сравнить, см. RefObj.Equals
            if (item != null)
            {
                // The explicit operator unwraps the accessor to read its link's Guid.
                var guid = ((ComplexHierarchyLink)item).Guid;
                int findIndex = HierarchyLinks.FindIndex(obj => obj != null && ((ComplexHierarchyLink)obj).Guid == guid);
                if (findIndex > -1)
                {
                    HierarchyLinks.RemoveAt(findIndex);
                    return true;
                }
            }

            return false;
        }

        public IEnumerator<T> GetEnumerator()
        {
            return HierarchyLinks.GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        #endregion
    }

    /// <summary>
    /// English list; the parameterless constructor gives an empty list that has not been registered
    /// with any context.
    /// </summary>
    public class HierarchyLinkList : HierarchyLinkAccessorList<HierarchyLink>
    {
        public HierarchyLinkList() { }

        public HierarchyLinkList(IEnumerable<ComplexHierarchyLink> links, MacroContext context)
        {
            Initialize(links, context);
        }

        public static HierarchyLinkList CreateInstance(IEnumerable<ComplexHierarchyLink> links, MacroContext context)
        {
            return new HierarchyLinkList(links, context);
        }

        internal override HierarchyLink CreateAccessor(ComplexHierarchyLink hierarchyLink, MacroContext context)
        {
            return HierarchyLink.CreateInstance(hierarchyLink, context);
        }
    }

    /// <summary>
    /// Russian list, built the same way but with Подключение entries.
    /// </summary>
    public class Подключения : HierarchyLinkAccessorList<Подключение>
    {
        public Подключения() { }

        public Подключения(IEnumerable<ComplexHierarchyLink> links, MacroContext context)
        {
            Initialize(links, context);
        }

        public static Подключения CreateInstance(IEnumerable<ComplexHierarchyLink> links, MacroContext context)
        {
            return new Подключения(links, context);
        }

        internal override Подключение CreateAccessor(ComplexHierarchyLink hierarchyLink, MacroContext context)
        {
            return Подключение.CreateInstance(hierarchyLink, context);
        }
    }
}
