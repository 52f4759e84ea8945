/*
 * Builds the XML record of an update to a reference class, storing a property-by-property diff
 * rather than one snapshot. The internal constructor turns the class state before and after the
 * change into two ReferenceClassPropertiesXML snapshots. BuildDiff then feeds each pair of values
 * into ClassPropertiesDiff. The parameterless constructor, which XmlSerializer needs, only sets
 * the action.
 */
using System;
using System.Xml.Serialization;
using SelroLia.DOCs.DatabaseObjects.Logging.XmlDescription;

namespace SelroLia.DOCs.DatabaseObjects.Logging.Objects.XmlDescription.StructureLog
{
    [Serializable]
    [XmlRoot( "Reference" )]
    public class ReferenceClassUpdateXMLDescription : StructureLogBaseXMLDescription
    {
        /// <summary>
        /// Initialised here so that a record made by the parameterless constructor still has a diff
        /// object to add to or serialize.
        /// </summary>
        [XmlElement( "ClassPropertiesDiff" )]
        public PropertiesDiffXMLDescription ClassPropertiesDiff { get; set; } = new PropertiesDiffXMLDescription();

        public ReferenceClassUpdateXMLDescription()
        {
            Action = "UPDATE_CLASS";
        }

        /// <summary>
        /// Runs this() first, so Action is UPDATE_CLASS before anything else is set.
        /// previousReferenceClass is the state before the change and referenceClass the state
        /// after. Swapping them would swap the old and new values passed to every AddDiffValue
        /// call.
        /// </summary>
        internal ReferenceClassUpdateXMLDescription( StructureLogReference logReference, StructureLogReferenceClass previousReferenceClass, StructureLogReferenceClass referenceClass )
            : this()
        {
            ReferenceGuid = logReference.Guid;
            ReferenceCaption = logReference.Name;

            // Both states go through the same snapshot constructor. As a result, enum-backed
            // members become strings in the same way on each side, and the compared values match
            // in form.
            ReferenceClassPropertiesXML previousClassProps = new ReferenceClassPropertiesXML( previousReferenceClass );
            ReferenceClassPropertiesXML classProps = new ReferenceClassPropertiesXML( referenceClass );
            BuildDiff( previousClassProps, classProps );
        }

        /// <summary>
        /// For example, this yields "Type: ReferenceClassUpdateXMLDescription;", then a new line,
        /// then "Base dump: " followed by the base dump text.
        /// </summary>
        public override String GetDump()
        {
            String baseDump = base.GetDump();
            return $"Type: {GetType().Name};{Environment.NewLine}Base dump: {baseDump}";
        }

        #region Private Methods

        /// <summary>
        /// Each call passes the property name, then the old value, then the new one. A property
        /// left out of this list never reaches the diff, so a field added to
        /// ReferenceClassPropertiesXML must also be added here to be logged.
        /// </summary>
        private void BuildDiff( ReferenceClassPropertiesXML previousClassXmlDescription, ReferenceClassPropertiesXML classXmlDescription )
        {
            // nameof keeps the recorded names in step with the property names if a property is
            // renamed.
            ClassPropertiesDiff.AddDiffValue( nameof( ReferenceClassPropertiesXML.ClassGuid ), previousClassXmlDescription.ClassGuid, classXmlDescription.ClassGuid );
            ClassPropertiesDiff.AddDiffValue( nameof( ReferenceClassPropertiesXML.Name ), previousClassXmlDescription.Name, classXmlDescription.Name );
            ClassPropertiesDiff.AddDiffValue( nameof( ReferenceClassPropertiesXML.Description ), previousClassXmlDescription.Description, classXmlDescription.Description );
            ClassPropertiesDiff.AddDiffValue( nameof( ReferenceClassPropertiesXML.BaseClassId ), previousClassXmlDescription.BaseClassId, classXmlDescription.BaseClassId );
            ClassPropertiesDiff.AddDiffValue( nameof( ReferenceClassPropertiesXML.ClassObjectOptions ), previousClassXmlDescription.ClassObjectOptions, classXmlDescription.ClassObjectOptions );
            ClassPropertiesDiff.AddDiffValue( nameof( ReferenceClassPropertiesXML.GroupId ), previousClassXmlDescription.GroupId, classXmlDescription.GroupId );
            ClassPropertiesDiff.AddDiffValue( nameof( ReferenceClassPropertiesXML.SystemType ), previousClassXmlDescription.SystemType, classXmlDescription.SystemType );
            ClassPropertiesDiff.AddDiffValue( nameof( ReferenceClassPropertiesXML.PropertiesDisplayType ), previousClassXmlDescription.PropertiesDisplayType, classXmlDescription.PropertiesDisplayType );
            ClassPropertiesDiff.AddDiffValue( nameof( ReferenceClassPropertiesXML.UniqueIndexId ), previousClassXmlDescription.UniqueIndexId, classXmlDescription.UniqueIndexId );
            ClassPropertiesDiff.AddDiffValue( nameof( ReferenceClassPropertiesXML.SchemeId ), previousClassXmlDescription.SchemeId, classXmlDescription.SchemeId );
            ClassPropertiesDiff.AddDiffValue( nameof( ReferenceClassPropertiesXML.DefaultStageId ), previousClassXmlDescription.DefaultStageId, classXmlDescription.DefaultStageId );
            ClassPropertiesDiff.AddDiffValue( nameof( ReferenceClassPropertiesXML.LinkedClassId ), previousClassXmlDescription.LinkedClassId, classXmlDescription.LinkedClassId );
            ClassPropertiesDiff.AddDiffValue( nameof( ReferenceClassPropertiesXML.Attributes ), previousClassXmlDescription.Attributes, classXmlDescription.Attributes );
            ClassPropertiesDiff.AddDiffValue( nameof( ReferenceClassPropertiesXML.CanChange ), previousClassXmlDescription.CanChange, classXmlDescription.CanChange );
            // The list properties are passed as whole List<Guid> objects, and how they are
            // compared is up to AddDiffValue.
            ClassPropertiesDiff.AddDiffValue( nameof( ReferenceClassPropertiesXML.ParameterGroups ), previousClassXmlDescription.ParameterGroups, classXmlDescription.ParameterGroups );
            ClassPropertiesDiff.AddDiffValue( nameof( ReferenceClassPropertiesXML.ChildObjectClasses ), previousClassXmlDescription.ChildObjectClasses, classXmlDescription.ChildObjectClasses );
            ClassPropertiesDiff.AddDiffValue( nameof( ReferenceClassPropertiesXML.MasterObjectClasses ), previousClassXmlDescription.MasterObjectClasses, classXmlDescription.MasterObjectClasses );
            ClassPropertiesDiff.AddDiffValue( "ObjectFormat ", previousClassXmlDescription.ObjectFormat, classXmlDescription.ObjectFormat );
            ClassPropertiesDiff.AddDiffValue( nameof( ReferenceClassPropertiesXML.Icon ), previousClassXmlDescription.Icon, classXmlDescription.Icon );
        }

        #endregion Private Methods
    }
}
