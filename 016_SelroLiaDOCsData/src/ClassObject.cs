/*
 * Holds the definition of a class object (name, icon, base class, scheme and stage, unique index,
 * parameter groups, child and master class lists) and serializes it both as a data contract and as
 * XML. Nine boolean settings are packed into the Options flag field through GetOptionValue and
 * SetOptionValue. XML writes them as separate attributes, while the data contract carries the one
 * combined Options value. ReplaceImported rewrites the class's integer and GUID references through
 * an IImportContext, with rules that depend on its merge, clone, setup, convert and by-settings
 * modes. ClassObjectChanges records added and deleted list memberships, and ReferenceClassesInfo
 * holds a class list that SortClassesByDepthLevel reorders by a per-class depth value.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.Serialization;
using System.Text.RegularExpressions;
using System.Xml;
using System.Xml.Serialization;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Exceptions;
using SelroLia.DOCs.ServerResources.Strings;

#endregion

namespace SelroLia.DOCs.Data
{
    #region ClassObject

    /// <summary>
    /// Instances order by Name through CompareTo and copy through Clone. Both serializers must be
    /// told about NomenclatureClassObject so that a list typed as ClassObject can carry it.
    /// </summary>
    [DataContract]
    [KnownType(typeof(NomenclatureClassObject))]
    [XmlInclude(typeof(NomenclatureClassObject))]
    public class ClassObject : IComparable<ClassObject>, ICloneable
    {
        #region Constructor(s)

        /// <summary>
        /// The boolean defaults go through the option setters, so a new instance starts with
        /// Options = 0x01 | 0x02 | 0x80 = 0x83. DataContractSerializer does not run this
        /// constructor, so members it leaves out on deserialization stay null or zero.
        /// </summary>
        public ClassObject()
        {
            Key = new GuidKey();
            CanCreateInRoot = true;
            UseBaseClassIcon = true;
            CanChange = ChangeClassType.Default;
            InheritMasterObjectClasses = true;
            ObjectFormat = string.Empty;
            SigningParametersData = string.Empty;
            ParameterGroups = new List<Guid>();
            SwappedToSelfParameterGroups = new List<Guid>();
            ChildObjectClasses = new List<Guid>();
            MasterObjectClasses = new List<Guid>();
        }

        /// <summary>
        /// Copies each list into a new List, so changing the clone's lists never touches the
        /// source. Icon and the string members are assigned directly, so the clone shares the same
        /// byte array. The flag properties are copied one by one, and together they rebuild
        /// Options.
        /// </summary>
        protected ClassObject(ClassObject source) // Для CloneMethod'a
        {
            Key = new GuidKey(source.Key);
            Name = source.Name;
            Description = source.Description;
            BaseClassId = source.BaseClassId;
            CanCreateInRoot = source.CanCreateInRoot;
            Icon = source.Icon;
            UseBaseClassIcon = source.UseBaseClassIcon;
            Sealed = source.Sealed;
            Abstract = source.Abstract;
            GroupId = source.GroupId;
            SystemType = source.SystemType;
            PropertiesDisplayType = source.PropertiesDisplayType;
            CreateFromPrototype = source.CreateFromPrototype;
            SupportsSaveAndCreate = source.SupportsSaveAndCreate;
            ShowChangeCommandInObjectProperties = source.ShowChangeCommandInObjectProperties;
            UniqueIndexId = source.UniqueIndexId;
            SchemeId = source.SchemeId;
            DefaultStageId = source.DefaultStageId;
            Attributes = source.Attributes;
            CanChange = source.CanChange;
            InheritMasterObjectClasses = source.InheritMasterObjectClasses;
            Hidden = source.Hidden;
            ObjectFormat = source.ObjectFormat;

            SupportMultiAttachment = source.SupportMultiAttachment;

            SigningParametersData = source.SigningParametersData;

            ParameterGroups = source.ParameterGroups.ToList();
            SwappedToSelfParameterGroups = source.SwappedToSelfParameterGroups.ToList();
            ChildObjectClasses = source.ChildObjectClasses.ToList();
            MasterObjectClasses = source.MasterObjectClasses.ToList();
            // A null dictionary in the source stays null in the copy; otherwise the entries go
            // into a new dictionary.
            EventHandlersInheritance = source.EventHandlersInheritance?.ToDictionary(x => x.Key, x => x.Value);
        }

        #endregion

        #region Properties

        /// <summary>
        /// Key carries both an integer Id and a Guid. ReplaceImported replaces it, and
        /// SortClassesByDepthLevel reads Key.Id.
        /// </summary>
        [DataMember(Order = 1, EmitDefaultValue = false)]
        public virtual GuidKey Key { get; set; }

        [DataMember(Order = 2, EmitDefaultValue = false)]
        [XmlAttribute]
        public virtual string Name { get; set; }

        [DataMember(Order = 3, EmitDefaultValue = false)]
        [DefaultValue("")]
        [XmlAttribute]
        public virtual string Description { get; set; }

        [DataMember(Order = 4, EmitDefaultValue = false)]
        [DefaultValue(0)]
        [XmlAttribute]
        public virtual int BaseClassId { get; set; }

        /// <summary>
        /// Bit field behind the nine boolean properties further down; it is ignored in XML because
        /// those properties are written as separate attributes there.
        /// </summary>
        [DataMember(Order = 5, EmitDefaultValue = false)]
        [XmlIgnore]
        public virtual ClassObjectOptions Options { get; set; }

        [DataMember(Order = 6, EmitDefaultValue = false)]
        [DefaultValue(null)]
        public virtual byte[] Icon { get; set; }

        [DataMember(Order = 7, EmitDefaultValue = false)]
        [XmlAttribute]
        public virtual int GroupId { get; set; }

        [DataMember(Order = 8, EmitDefaultValue = false)]
        [DefaultValue(SystemObjectType.NotSystem)]
        [XmlAttribute]
        public virtual SystemObjectType SystemType { get; set; }

        [DataMember(Order = 9, EmitDefaultValue = false)]
        [DefaultValue(PropertiesDisplayType.ModalDialog)]
        [XmlAttribute]
        public virtual PropertiesDisplayType PropertiesDisplayType { get; set; }

        [DataMember(Order = 10, EmitDefaultValue = false)]
        [DefaultValue(0)]
        [XmlAttribute]
        public virtual int UniqueIndexId { get; set; }

        [DataMember(Order = 11, EmitDefaultValue = false)]
        [DefaultValue(0)]
        [XmlAttribute]
        public virtual int SchemeId { get; set; }

        [DataMember(Order = 12, EmitDefaultValue = false)]
        [DefaultValue(0)]
        [XmlAttribute]
        public virtual int DefaultStageId { get; set; }

        [DataMember(Order = 13, EmitDefaultValue = false)]
        [XmlIgnore]
        [Obsolete]
        public virtual int LinkedClassId { get; set; }

        /// <summary>
        /// Free XML text. GetFileExtension reads it and SetFileExtension overwrites all of it.
        /// </summary>
        [DataMember(Order = 14, EmitDefaultValue = false)]
        [XmlIgnore]
        public virtual string Attributes { get; set; }

        [DataMember(Order = 15, EmitDefaultValue = false)]
        [DefaultValue(ChangeClassType.Default)]
        [XmlAttribute]
        public virtual ChangeClassType CanChange { get; set; }

        [DataMember(Order = 16, EmitDefaultValue = false)]
        public virtual List<Guid> ParameterGroups { get; set; }

        [DataMember(Order = 17, EmitDefaultValue = false)]
        public virtual List<Guid> ChildObjectClasses { get; set; }

        [DataMember(Order = 18, EmitDefaultValue = false)]
        public virtual List<Guid> MasterObjectClasses { get; set; }

        [DataMember(Order = 19, EmitDefaultValue = false)]
        [XmlIgnore]
        [DefaultValue("")]
        public virtual string ObjectFormat { get; set; }

        /// <summary>
        /// May be null; the copy constructor keeps null as null.
        /// </summary>
        [DataMember(Order = 20, EmitDefaultValue = false)]
        [XmlIgnore]
        public virtual Dictionary<int, bool> EventHandlersInheritance { get; set; }

        [DataMember(Order = 21, EmitDefaultValue = false)]
        [DefaultValue(null)]
        public virtual bool? ShowChangeCommandInObjectProperties { get; set; }
        
        [DataMember(Order = 22, EmitDefaultValue = false)]
        public virtual List<Guid> SwappedToSelfParameterGroups { get; set; }

        /// <summary>
        /// Stored in the flag named ClassObjectOptions (0x01). XmlSerializer omits the attribute
        /// when it equals the declared default of true.
        /// </summary>
        [DefaultValue(true)]
        [XmlAttribute]
        public bool CanCreateInRoot
        {
            get { return GetOptionValue(ClassObjectOptions.ClassObjectOptions); }
            set { SetOptionValue(ClassObjectOptions.ClassObjectOptions, value); }
        }

        [DefaultValue(true)]
        [XmlAttribute]
        public bool UseBaseClassIcon
        {
            get { return GetOptionValue(ClassObjectOptions.UseBaseClassIcon); }
            set { SetOptionValue(ClassObjectOptions.UseBaseClassIcon, value); }
        }

        [DefaultValue(false)]
        [XmlAttribute]
        public bool Sealed
        {
            get { return GetOptionValue(ClassObjectOptions.Sealed); }
            set { SetOptionValue(ClassObjectOptions.Sealed, value); }
        }

        [DefaultValue(false)]
        [XmlAttribute]
        public bool Abstract
        {
            get { return GetOptionValue(ClassObjectOptions.Abstract); }
            set { SetOptionValue(ClassObjectOptions.Abstract, value); }
        }

        [DefaultValue(false)]
        [XmlAttribute]
        public bool CreateFromPrototype
        {
            get { return GetOptionValue(ClassObjectOptions.CreateFromPrototype); }
            set { SetOptionValue(ClassObjectOptions.CreateFromPrototype, value); }
        }

        [DefaultValue(false)]
        [XmlAttribute]
        public bool SupportsSaveAndCreate
        {
            get { return GetOptionValue(ClassObjectOptions.SupportsSaveAndCreate); }
            set { SetOptionValue(ClassObjectOptions.SupportsSaveAndCreate, value); }
        }

        /// <summary>
        /// Carries Attributes into XML as an element, converting between string and XmlString on
        /// each get and set.
        /// </summary>
        [XmlElement(ElementName = "Attributes")]
        public XmlString SerializableAttributes
        {
            get { return Attributes; }
            set { Attributes = value; }
        }

        [DefaultValue(false)]
        [XmlAttribute]
        public bool SupportMultiAttachment
        {
            get { return GetOptionValue(ClassObjectOptions.SupportMultiAttachment); }
            set { SetOptionValue(ClassObjectOptions.SupportMultiAttachment, value); }
        }

        [DefaultValue(true)]
        [XmlAttribute]
        public bool InheritMasterObjectClasses
        {
            get { return GetOptionValue(ClassObjectOptions.InheritMasterObjectClasses); }
            set { SetOptionValue(ClassObjectOptions.InheritMasterObjectClasses, value); }
        }

        [DefaultValue(false)]
        [XmlAttribute]
        public bool Hidden
        {
            get { return GetOptionValue(ClassObjectOptions.Hidden); }
            set { SetOptionValue(ClassObjectOptions.Hidden, value); }
        }

        /// <summary>
        /// On XML deserialization, collects any elements that match no other member, so they can be
        /// written out again.
        /// </summary>
        [XmlAnyElement]
        public XmlElement[] XElements { get; set; }

        [XmlElement("ObjectFormat")]
        public XmlString SerializableObjectFormat
        {
            get { return ObjectFormat; }
            set { ObjectFormat = value; }
        }

        [XmlElement("AdditionalParameters")] 
        public ReferenceDataObject UnusedAdditionalParameters { get; set; }

        [XmlElement]
        [DefaultValue("")]
        public string SigningParametersData { get; set; }

        #endregion

        #region Object Overrides

        public override string ToString()
        {
            return Name;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Call after deserializing an imported class and before saving it. Ids from the import
        /// source are mapped to local ids through the context. A missing mapping throws
        /// InvalidStructureException, except where by-settings mode allows a zero to be stored.
        /// existingClassObject is the matching local class, or null.
        /// </summary>
        public virtual void ReplaceImported(IImportContext context, IDictionary<int, int>[] external, ClassObject existingClassObject)
        {
            // The returned key replaces the imported one, so every later lookup that uses Key.Guid
            // sees the registered identity.
            Key = context.RegisterExistingImportedObject(Key, GroupId, ImportedObjectType.Class);
            context.SetReplaceImportedStage(Key.Guid, ImportStage.Setup);

            // When merging into an existing class that has a scheme, the scheme and stage come
            // from that existing class, not from the imported values. Example: the existing
            // SchemeId is 5 and the context maps 5 to 9, so SchemeId becomes 9; if the context
            // returns 0, SchemeId stays 5.
            if (context.IsMergeMode && existingClassObject != null && existingClassObject.SchemeId != 0)
            {
                int schemeId = context.FindNewObject(existingClassObject.SchemeId, ImportedObjectType.Scheme);
                SchemeId = schemeId > 0 ? schemeId : existingClassObject.SchemeId;
                if (existingClassObject.DefaultStageId > 0)
                {
                    int stageId = context.FindNewObject(existingClassObject.DefaultStageId, ImportedObjectType.Stage);
                    DefaultStageId = stageId > 0 ? stageId : existingClassObject.DefaultStageId;
                }
            }
            else
            {
                // Without a merge target, a non-zero scheme or stage that cannot be mapped aborts
                // the import; a zero is left as it is.
                if (SchemeId != 0)
                {
                    int schemeId = context.FindNewObject(SchemeId, ImportedObjectType.Scheme);
                    if (schemeId == 0)
                        throw new InvalidStructureException(string.Format(Texts.ImportedSchemeStageNotFound, SchemeId));

                    SchemeId = schemeId;
                }

                if (DefaultStageId != 0)
                {
                    int stageId = context.FindNewObject(DefaultStageId, ImportedObjectType.Stage);
                    if (stageId == 0)
                        throw new InvalidStructureException(string.Format(Texts.ImportedStageNotFound, DefaultStageId));

                    DefaultStageId = stageId;
                }
            }

            // The base class is looked up together with GroupId. In by-settings mode, an unmapped
            // base class is stored as 0 instead of throwing.
            if (BaseClassId != 0)
            {
                int classId = context.FindNewObject(BaseClassId, GroupId, ImportedObjectType.Class);
                if (classId == 0 && !context.IsBySettingsMode)
                    throw new InvalidStructureException(String.Format(Texts.ImportedClassNotFound, BaseClassId));

                BaseClassId = classId;
            }

            // GroupId is remapped after the base-class lookup, so that lookup above still uses the
            // imported group id.
            if (GroupId != 0)
            {
                int groupId = context.FindNewObject(GroupId, ImportedObjectType.ParameterGroup);
                if (groupId == 0 && !context.IsBySettingsMode)
                    throw new InvalidStructureException(string.Format(Texts.ImportedParameterGroupNotFound, GroupId));

                GroupId = groupId;
            }

            #region Clone Mode

            // In clone mode, each GUID list is rewritten in place with the new GUIDs from the
            // context.
            if (context.IsCloneMode)
            {
                for (int i = 0; i < ChildObjectClasses.Count; i++)
                {
                    Guid childId = ChildObjectClasses[i];
                    Guid newChildId = context.FindNewGuid(childId);

                    // A GUID that comes back unchanged from FindNewGuid means no new object was
                    // found for it, and the import stops.
                    if (childId == newChildId)
                        throw new InvalidStructureException(String.Format(Texts.ImportedClassNotFound, childId));
                    
                    ChildObjectClasses[i] = newChildId;
                }

                for (int i = 0; i < MasterObjectClasses.Count; i++)
                {
                    Guid parentId = MasterObjectClasses[i];
                    Guid newParentId = context.FindNewGuid(parentId);

                    if (parentId == newParentId)
                        throw new InvalidStructureException(String.Format(Texts.ImportedClassNotFound, parentId));

                    MasterObjectClasses[i] = newParentId;
                }

                // Parameter-group GUIDs are replaced without the unchanged-GUID check that applies
                // to the class lists.
                for (int i = 0; i < ParameterGroups.Count; i++)
                {
                    Guid oldGroupId = ParameterGroups[i];
                    Guid newChildId = context.FindNewGuid(oldGroupId);
                    ParameterGroups[i] = newChildId;
                }

                for (var i = 0; i < SwappedToSelfParameterGroups.Count; i++)
                {
                    Guid oldGroupId = SwappedToSelfParameterGroups[i];
                    Guid newChildId = context.FindNewGuid(oldGroupId);
                    SwappedToSelfParameterGroups[i] = newChildId;
                }

            }
            #endregion

            // Merge mode with a zero index keeps the existing class's index, for example 0 becomes
            // 7 when the existing class has 7. Only a positive index is remapped; a negative one
            // stays as it is.
            if (UniqueIndexId == 0 && context.IsMergeMode && existingClassObject != null)
            {
                UniqueIndexId = existingClassObject.UniqueIndexId;
            }
            else if (UniqueIndexId > 0)
            {
                int uniqueIndexId = context.GetNewIndexId(UniqueIndexId);
                if (uniqueIndexId == 0 && !context.IsBySettingsMode)
                    throw new InvalidStructureException(String.Format(Texts.ImportedUniqueIndexNotFound, UniqueIndexId));

                UniqueIndexId = uniqueIndexId;
            }

            // Outside setup and convert modes, only the groups the context can resolve are kept.
            // They keep their original GUIDs and their order.
            if (!(context.IsSetupMode || context.IsConvertMode))
            {
                var addedParameterGroups = new List<Guid>(ParameterGroups.Count);
                for (int i = 0; i < ParameterGroups.Count; i++)
                {
                    // A zero from FindNewObject drops the group. An empty source list gives an
                    // empty list.
                    if (context.FindNewObject(ParameterGroups[i]) != 0)
                        addedParameterGroups.Add(ParameterGroups[i]);
                }

                ParameterGroups = addedParameterGroups;


                var addedSwappedToSelfParameterGroups = new List<Guid>(SwappedToSelfParameterGroups.Count);

                for (var i = 0; i < SwappedToSelfParameterGroups.Count; i++)
                {
                    if (context.FindNewObject(SwappedToSelfParameterGroups[i]) != 0)
                        addedSwappedToSelfParameterGroups.Add(SwappedToSelfParameterGroups[i]);
                }

                SwappedToSelfParameterGroups = addedSwappedToSelfParameterGroups;
            }

            if (context.IsSetupMode && existingClassObject != null)
            {
                #region Импорт в режиме Setup'а

                // Setup import can switch multi-attachment on when the existing class already has
                // it, but never switches it off.
                SupportMultiAttachment |= existingClassObject.SupportMultiAttachment;

                #endregion
            }
        }

        /// <summary>
        /// XmlSerializer calls ShouldSerialize followed by the property name, so a null value
        /// leaves that element out.
        /// </summary>
        public bool ShouldSerializeShowChangeCommandInObjectProperties()
        {
            return ShowChangeCommandInObjectProperties.HasValue;
        }

        public virtual void GetExternalIdentifiers(List<int>[] external)
        {
        }

        #region Additional

        /// <summary>
        /// Поставляет расширение файла (из атрибутов)
        /// </summary>
        public string GetFileExtension()
        {
            // Null or empty Attributes give an empty string instead of a regex call.
            if (String.IsNullOrEmpty(Attributes))
                return string.Empty;

            // The greedy group runs from the first opening tag to the last closing tag on the same
            // line, because "." does not match a newline. For
            // "<Attributes><Extension>docx</Extension></Attributes>" it returns "docx".
            Regex extensionRegex = new Regex("<Extension>(.*)</Extension>");
            Match match = extensionRegex.Match(Attributes);
            // A match always has two groups here (the whole match plus the one capture), so in
            // practice the check reduces to match.Success.
            if (match.Success && match.Groups.Count == 2)
                return match.Groups[1].Value;
            else
                return string.Empty;
        }

        /// <summary>
        /// Устанавливает расширение для классового объекта (с помощью атрибутов).
        /// </summary>
        public void SetFileExtension(string extension)
        {
            // Null or empty input leaves Attributes unchanged, so this method cannot clear an
            // extension.
            if (String.IsNullOrEmpty(extension))
                return;

            // Replaces the whole Attributes text, so any other content in it is dropped.
            Attributes = String.Format("<Attributes><Extension>{0}</Extension></Attributes>", extension);
        }

        #endregion

        #region IComparable<ClassObject> Members

        public int CompareTo(ClassObject other)
        {
            // A null other counts as smaller, so this instance compares as greater. string.Compare
            // places a null Name before any non-null name and compares names using the current
            // culture.
            return other == null ? 1 : string.Compare(Name, other.Name);
        }

        #endregion

        #region ICloneable Members

        object ICloneable.Clone()
        {
            return Clone();
        }

        // Пришлось сделать метод виртуальным, т.к. клонирование производится внутри методов BackupManager'a
        public virtual ClassObject Clone()
        {
            // Derived classes can override Clone to return a copy of their own type; this base
            // version builds a ClassObject through the copy constructor.
            return new ClassObject(this);
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// A flag counts as set only when all of its bits are present. For example, Options 0x06
        /// with Sealed (0x04) gives 0x04 == 0x04, which is true.
        /// </summary>
        private bool GetOptionValue(ClassObjectOptions option)
        {
            return (Options & option) == option;
        }

        /// <summary>
        /// Sets or clears only the given bits and leaves the others alone. For example, Options
        /// 0x83 with Hidden set to true becomes 0x183, and then clearing 0x01 gives 0x182.
        /// </summary>
        private void SetOptionValue(ClassObjectOptions option, bool value)
        {
            if (value)
                Options |= option;
            else
                Options = Options & ~option;
        }

        #endregion

        #endregion

        #region Enum ClassObjectOptions

        /// <summary>
        /// Each member other than None is a distinct single bit from 0x01 to 0x100, so the members
        /// combine freely within Options.
        /// </summary>
        [DataContract]
        [Flags]
        public enum ClassObjectOptions
        {
            [EnumMember]
            None = 0x00,
            [EnumMember]
            ClassObjectOptions = 0x01,
            [EnumMember]
            UseBaseClassIcon = 0x02,
            [EnumMember]
            Sealed = 0x04,
            [EnumMember]
            Abstract = 0x08,
            [EnumMember]
            CreateFromPrototype = 0x010,
            [EnumMember]
            SupportsSaveAndCreate = 0x020,
            [EnumMember]
            SupportMultiAttachment = 0x040,
            [EnumMember]
            InheritMasterObjectClasses = 0x080,
            [EnumMember]
            Hidden = 0x100,
        }

        #endregion
    }

    #endregion

    #region Class ClassObjectChanges

    /// <summary>
    /// Lists which parameter groups, child, parent, master and swapped-to-self groups were added to
    /// or deleted from a class. Parent classes are identified by int ids; the other lists hold
    /// GUIDs.
    /// </summary>
    [DataContract]
    public class ClassObjectChanges
    {
        #region Constructor(s)

        public ClassObjectChanges()
        {
            AddedParameterGroups = new List<Guid>();
            DeletedParameterGroups = new List<Guid>();

            AddedChildObjectClasses = new List<Guid>();
            DeletedChildObjectClasses = new List<Guid>();

            AddedParentObjectClasses = new List<int>();
            DeletedParentObjectClasses = new List<int>();

            AddedMasterObjectClasses = new List<Guid>();
            DeletedMasterObjectClasses = new List<Guid>();

            AddedSwappedToSelfParameterGroups = new List<Guid>();
            DeletedSwappedToSelfParameterGroups = new List<Guid>();
        }

        // для добавления классового объекта, который был получен из текена
        public ClassObjectChanges(ClassObject source) : this()
        {
            // A null source leaves every list empty but not null, because the chained constructor
            // has already created them.
            if (source == null)
            {
                return;
            }

            // Every membership of the source counts as added. Null lists from a deserialized
            // source are skipped, and AddRange copies the elements into lists this object owns.
            // Parent class ids are never filled from the source.
            if (source.ParameterGroups != null && source.ParameterGroups.Count > 0)
            {
                AddedParameterGroups.AddRange(source.ParameterGroups);
            }

            if (source.ChildObjectClasses != null && source.ChildObjectClasses.Count > 0)
            {
                AddedChildObjectClasses.AddRange(source.ChildObjectClasses);
            }

            if (source.MasterObjectClasses != null && source.MasterObjectClasses.Count > 0)
            {
                AddedMasterObjectClasses.AddRange(source.MasterObjectClasses);
            }

            if (source.SwappedToSelfParameterGroups != null && source.SwappedToSelfParameterGroups.Count > 0)
            {
                AddedSwappedToSelfParameterGroups.AddRange(source.SwappedToSelfParameterGroups);
            }
        }

        #endregion

        #region Properties

        [DataMember(Order = 1, EmitDefaultValue = false)]
        public virtual List<Guid> AddedParameterGroups { get; set; }

        [DataMember(Order = 2, EmitDefaultValue = false)]
        public virtual List<Guid> DeletedParameterGroups { get; set; }

        [DataMember(Order = 3, EmitDefaultValue = false)]
        public virtual List<Guid> AddedChildObjectClasses { get; set; }

        [DataMember(Order = 4, EmitDefaultValue = false)]
        public virtual List<Guid> DeletedChildObjectClasses { get; set; }

        [DataMember(Order = 5, EmitDefaultValue = false)]
        public virtual List<int> AddedParentObjectClasses { get; set; }

        [DataMember(Order = 6, EmitDefaultValue = false)]
        public virtual List<int> DeletedParentObjectClasses { get; set; }

        [DataMember(Order = 7, EmitDefaultValue = false)]
        public virtual List<Guid> AddedMasterObjectClasses { get; set; }

        [DataMember(Order = 8, EmitDefaultValue = false)]
        public virtual List<Guid> DeletedMasterObjectClasses { get; set; }

        [DataMember(Order = 9, EmitDefaultValue = false)]
        public virtual List<Guid> AddedSwappedToSelfParameterGroups { get; set; }

        [DataMember(Order = 10, EmitDefaultValue = false)]
        public virtual List<Guid> DeletedSwappedToSelfParameterGroups { get; set; }

        #endregion
    }

    #endregion

    #region ReferenceClassesInfo

    /// <summary>
    /// Bundles the class list for transfer. Clone copies the lists but shares the ClassObject
    /// instances.
    /// </summary>
    [DataContract]
    public class ReferenceClassesInfo
    {
        /// <summary>
        /// Holds one class together with its computed depth. A depth of -1 marks a value that has
        /// not been computed yet.
        /// </summary>
        private sealed class ClassItem
        {
            #region Public Fields

            public readonly ClassObject ClassObject;
            public int Depth;

            #endregion

            #region Constructor(s)

            public ClassItem(ClassObject obj)
            {
                ClassObject = obj;
                Depth = -1; // равное 0, будем считать особым случаем
            }

            #endregion
        }

        /// <summary>
        /// Dictionary key made of a class id and a group id. The same id in two groups gives two
        /// different keys.
        /// </summary>
        private sealed class ClassKey
        {
            #region Private Fields

            private readonly int _classId;
            private readonly int _groupId;

            #endregion

            #region Constructor(s)

            public ClassKey(int classId, int groupId)
            {
                _classId = classId;
                _groupId = groupId;
            }

            #endregion

            #region Object Overrides

            /// <summary>
            /// Equal keys always produce the same hash, which is all the dictionary requires.
            /// </summary>
            public override int GetHashCode()
            {
                return _classId ^ _groupId;
            }

            public override bool Equals(object obj)
            {
                if (obj is ClassKey key)
                    return key._classId == _classId && key._groupId == _groupId;

                // Anything that is not a ClassKey falls back to reference equality.
                return base.Equals(obj);
            }

            #endregion
        }

        #region Private Methods

        /// <summary>
        /// Returns 0 for a class with no base, or with a base that is not in the map. Otherwise it
        /// returns the base entry's stored Depth, or, if that is still -1, stores the base's own
        /// GetDepth plus one into the base entry and returns that. The base is looked up with the
        /// derived class's GroupId.
        /// </summary>
        private int GetDepth(Dictionary<ClassKey, ClassItem> classes, ClassObject obj)
        {
            if (obj.BaseClassId == 0)
                return 0;

            if (!classes.TryGetValue(new ClassKey(obj.BaseClassId, obj.GroupId), out var item))
                return 0;

            // Reusing a stored value avoids walking the same base chain again for every
            // descendant.
            if (item.Depth != -1)
                return item.Depth;

            item.Depth = GetDepth(classes, item.ClassObject) + 1;
            return item.Depth;
        }

        #endregion

        #region Constructor(s)

        public ReferenceClassesInfo()
        {
            Classes = new List<ClassObject>();
        }

        /// <summary>
        /// The new lists are separate, but the ClassObject and ClassGroupSettings instances inside
        /// them are the same objects as in the source.
        /// </summary>
        private ReferenceClassesInfo(ReferenceClassesInfo source)
        {
            Classes = source.Classes.ToList();
            if (source.GroupSettings != null)
                GroupSettings = source.GroupSettings.ToList();
        }

        #endregion

        #region Properties

        [DataMember(Order = 1, EmitDefaultValue = false)]
        [XmlArrayItem("ClassObject", typeof(ClassObject))]
        [XmlArrayItem("NomenclatureClassObject", typeof(NomenclatureClassObject))]
        public virtual List<ClassObject> Classes { get; set; }


        /// <summary>
        /// Has no DataMember attribute, so the data contract does not serialize it.
        /// </summary>
        public List<ClassGroupSettings> GroupSettings { get; set; }

        #endregion

        #region Methods

        public ReferenceClassesInfo Clone()
        {
            return new ReferenceClassesInfo(this);
        }

        // Выполняем сотрировку классовых объектов перед передачей на клиент
        // Необходимо выстроить классовые объекты таким образом, чтобы сначала шли объекты без предка, потом с предками
        // Если этого не сделать, то на клиенте будут ошибки, т.к. там (иногда) вызывается метод ClassTreeViewItem.CanMoveDown(),
        // который подписан на событие(случай неинтуитивного кода...), которое возникает при создании классового объекта.
        // На этот момент времени ещё нет информации о типе объекта-предка в дереве объектов и т.п.
        public void SortClassesByDepthLevel()
        {
            // The map is keyed by (id, group) so that GetDepth can find a base class from its
            // BaseClassId and GroupId.
            var processedMap = new Dictionary<ClassKey, ClassItem>(Classes.Count);

            int i = 0;
            // Сначала заполним словарь
            foreach (var classObject in Classes)
            {
                i++;
                // A class whose Key.Id is 0 gets its 1-based position as its id. Two classes with
                // the same (id, group) pair make Add throw ArgumentException.
                processedMap.Add(
                    new ClassKey(classObject.Key.Id == 0 ? i : classObject.Key.Id, classObject.GroupId),
                    new ClassItem(classObject));
            }

            // Теперь для каждого определим глубину =) 
            foreach (var item in processedMap)
            {
                // This sets each class's own entry. It can overwrite a value that GetDepth stored
                // earlier for a base class. For example, if C (base A) comes before A, C's pass
                // gives A 1 and C 1, and then A's pass sets A to 0.
                item.Value.Depth = GetDepth(processedMap, item.Value.ClassObject);
            }

            // OrderBy is stable, so classes with equal depth keep the order in which the
            // dictionary enumerates them.
            this.Classes = processedMap
                .OrderBy(c => c.Value.Depth)
                .Select(c => c.Value.ClassObject)
                .ToList();
        }

        #endregion
    }

    #endregion
}
