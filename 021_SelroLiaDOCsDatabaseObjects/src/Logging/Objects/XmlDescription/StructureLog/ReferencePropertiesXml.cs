/*
 * Holds a snapshot of a reference's settings for the structure log, used by the create, delete,
 * group and link records. The internal constructor copies a few values from the
 * StructureLogReference itself and the rest from its SourceParameterGroup. The public
 * parameterless constructor exists for XmlSerializer, which writes each public property as an
 * element named after it.
 */
using System;
using System.Xml.Serialization;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Model.Structure;
using LinkType = SelroLia.DOCs.Data.LinkType;
using LinkVisibility = SelroLia.DOCs.Data.LinkVisibility;
using ParameterGroupHierarchyType = SelroLia.DOCs.Data.ParameterGroupHierarchyType;
using GroupActivityStatus = SelroLia.DOCs.Data.GroupActivityStatus;
using SystemObjectType = SelroLia.DOCs.Data.SystemObjectType;

namespace SelroLia.DOCs.DatabaseObjects.Logging.Objects.XmlDescription.StructureLog
{
    /// <summary>
    /// The root name ReferenceProperties applies only when this type is serialized on its own. As a
    /// property of the description classes, the element is named by the XmlElement attribute there.
    /// </summary>
    [Serializable]
    [XmlRoot( "ReferenceProperties" )]
    public class ReferencePropertiesXML
    {
        public ReferencePropertiesXML()
        {

        }

        /// <summary>
        /// Both logParameterGroup and its SourceParameterGroup must be non-null, because their
        /// members are read without checks.
        /// </summary>
        internal ReferencePropertiesXML( StructureLogReference logParameterGroup )
        {
            Name = logParameterGroup.Name;
            TableName = logParameterGroup.TableName;
            LogData = logParameterGroup.LogData;
            LogDataTableName = logParameterGroup.LogDataTableName;
            SupportsDesktop = logParameterGroup.SupportsDesktop;
            Comment = logParameterGroup.Comment;
            // From here on, every value comes from SourceParameterGroup rather than from the
            // wrapper.
            Type = logParameterGroup.SourceParameterGroup.GroupType;
            MasterGroupID = logParameterGroup.SourceParameterGroup.MasterGroupId;
            SlaveGroupID = logParameterGroup.SourceParameterGroup.SlaveGroupId;
            LinkType = logParameterGroup.SourceParameterGroup.LinkType;
            LinkVisibility = logParameterGroup.SourceParameterGroup.LinkVisibility;
            ObjectFormat = logParameterGroup.SourceParameterGroup.ObjectFormat;
            Visibility = logParameterGroup.SourceParameterGroup.Visibility;
            HierarchyType = logParameterGroup.SourceParameterGroup.HierarchyType;
            ActivityStatus = logParameterGroup.SourceParameterGroup.ActivityStatus;
            CheckAccess = logParameterGroup.SourceParameterGroup.CheckAccess;
            SupportsClasses = logParameterGroup.SourceParameterGroup.SupportsClasses;
            SupportsRecycleBin = logParameterGroup.SourceParameterGroup.SupportsRecycleBin;
            SupportsSystemObjects = logParameterGroup.SourceParameterGroup.SupportsSystemObjects;
            SupportsPrototype = logParameterGroup.SourceParameterGroup.SupportsPrototype;
            SupportsOwner = logParameterGroup.SourceParameterGroup.SupportsOwner;
            SupportsRevisions = logParameterGroup.SourceParameterGroup.SupportsRevisions;
            SupportsExtendedParameters = logParameterGroup.SourceParameterGroup.SupportsExtendedParameters;
            SupportsOrder = logParameterGroup.SourceParameterGroup.SupportsOrder;
            SupportsConfigurationSettings = logParameterGroup.SourceParameterGroup.SupportsConfigurationSettings;
            SupportsActivityDates = logParameterGroup.SourceParameterGroup.SupportsActivityDates;
            SupportsApplicability = logParameterGroup.SourceParameterGroup.SupportsApplicability;
            SupportsDesignContexts = logParameterGroup.SourceParameterGroup.SupportsDesignContexts;
            SystemType = logParameterGroup.SourceParameterGroup.SystemType;
            SupportsSignature = logParameterGroup.SourceParameterGroup.SupportsSignature;
            UseAllSignatureTypes = logParameterGroup.SourceParameterGroup.UseAllSignatureTypes;
            SupportsStages = logParameterGroup.SourceParameterGroup.SupportsStages;
            UniqueIndexId = logParameterGroup.SourceParameterGroup.UniqueIndexId;
            SchemeId = logParameterGroup.SourceParameterGroup.SchemeId;
            DefaultStageId = logParameterGroup.SourceParameterGroup.DefaultStageId;
            PrivateFolderPrototypeId = logParameterGroup.SourceParameterGroup.PrivateFolderPrototypeId;
            DoubleDirectionLink = logParameterGroup.SourceParameterGroup.DoubleDirectionLink;
            UserControl = logParameterGroup.SourceParameterGroup.UserControl;
            SelectionPath = logParameterGroup.SourceParameterGroup.SelectionPath;
            CanChangeClass = logParameterGroup.SourceParameterGroup.CanChangeClass;
            LinkRequired = logParameterGroup.SourceParameterGroup.LinkRequired;
        }

        /// <summary>
        /// This is the same value the description classes store as ReferenceCaption, since both
        /// read the reference's Name.
        /// </summary>
        public String Name { get; set; }

        public String TableName { get; set; }

        public Boolean LogData { get; set; }

        public String LogDataTableName { get; set; }

        public Boolean SupportsDesktop { get; set; }

        public String Comment { get; set; }

        /// <summary>
        /// Enum-typed properties like this one keep their enum type, so XmlSerializer writes the
        /// member name, not a number. ReferenceClassPropertiesXML instead stores such values as
        /// ToString() strings.
        /// </summary>
        public ParameterGroupType Type { get; set; }

        /// <summary>
        /// Master and slave group ids are plain integers, and their element names keep the
        /// upper-case ID spelling.
        /// </summary>
        public Int32 MasterGroupID { get; set; }

        public Int32 SlaveGroupID { get; set; }

        /// <summary>
        /// LinkType, LinkVisibility, HierarchyType, ActivityStatus and SystemType resolve to the
        /// SelroLia.DOCs.Data types through the using aliases at the top. These aliases take
        /// precedence over same-named types in the imported namespaces.
        /// </summary>
        public LinkType LinkType { get; set; }

        public LinkVisibility LinkVisibility { get; set; }

        public String ObjectFormat { get; set; }

        public ParameterGroupVisibility Visibility { get; set; }

        public ParameterGroupHierarchyType HierarchyType { get; set; }

        public GroupActivityStatus ActivityStatus { get; set; }

        /// <summary>
        /// This is an integer rather than a flag, copied unchanged from the source group.
        /// </summary>
        public Int32 CheckAccess { get; set; }

        public Boolean SupportsClasses { get; set; }

        public Boolean SupportsRecycleBin { get; set; }

        public Boolean SupportsSystemObjects { get; set; }

        public Boolean SupportsPrototype { get; set; }

        public Boolean SupportsOwner { get; set; }

        public Boolean SupportsRevisions { get; set; }

        public Boolean SupportsExtendedParameters { get; set; }

        public Boolean SupportsOrder { get; set; }

        public Boolean SupportsNomenclature { get; set; }

        public Boolean SupportsConfigurationSettings { get; set; }

        public Boolean SupportsActivityDates { get; set; }

        public Boolean SupportsApplicability { get; set; }

        public Boolean SupportsDesignContexts { get; set; }

        public SystemObjectType SystemType { get; set; }

        public Boolean SupportsSignature { get; set; }

        public Boolean UseAllSignatureTypes { get; set; }

        public Boolean SupportsStages { get; set; }

        /// <summary>
        /// UniqueIndexId, SchemeId and DefaultStageId are also recorded for classes in
        /// ReferenceClassPropertiesXML, where they are taken from the class rather than the group.
        /// </summary>
        public Int32 UniqueIndexId { get; set; }

        public Int32 SchemeId { get; set; }

        public Int32 DefaultStageId { get; set; }

        public Int32 PrivateFolderPrototypeId { get; set; }

        public Boolean DoubleDirectionLink { get; set; }

        /// <summary>
        /// UserControl and SelectionPath are strings copied as they are. XmlSerializer leaves out
        /// the element when a string is null.
        /// </summary>
        public String UserControl { get; set; }

        public String SelectionPath { get; set; }

        public Boolean CanChangeClass { get; set; }

        /// <summary>
        /// LinkRequired has no alias, so its type resolves through the namespace imports. Like
        /// LinkType, it is copied from the source group.
        /// </summary>
        public LinkRequired LinkRequired { get; set; }
    }
}
