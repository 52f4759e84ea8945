/*
 * Builds a log record for a change of an object's stage, tagged UPDATE_OBJECT_STAGE, storing the
 * stage name and GUID.
 */
using System;
using System.Xml.Serialization;
using SelroLia.DOCs.Data.Stages;


namespace SelroLia.DOCs.DatabaseObjects.Logging
{
    [Serializable]
    [XmlRoot("Object")]
    public class UpdateObjectStageXmlDescription : DataLogBaseXMLDescription
	{
        public UpdateObjectStageXmlDescription() { }

        public UpdateObjectStageXmlDescription(Stage stage) 
            : base()
        {
            // A null stage still gets an empty stage description, so this constructor never leaves
            // Stage null.
            Stage = stage is null ? new XmlDescription.DataLog.Stage.StagePropertiesXmlDescription() : new XmlDescription.DataLog.Stage.StagePropertiesXmlDescription(stage);
        }

        protected override void Init()
        {
            Action = "UPDATE_OBJECT_STAGE";
        }
    }
}
