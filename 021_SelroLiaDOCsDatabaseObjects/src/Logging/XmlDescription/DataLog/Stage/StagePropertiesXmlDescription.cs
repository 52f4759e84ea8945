/*
 * Holds a stage name and GUID for the data log, passed to the GuidNameElement base either from a
 * Stage entity, whose GUID comes from its key, or from an ObjectStageGuidNameDescription.
 */
using System;
using System.Xml.Serialization;
using SelroLia.DOCs.Data.Stages;
using SelroLia.DOCs.DatabaseObjects.Logging.XmlDescription.Common;

namespace SelroLia.DOCs.DatabaseObjects.Logging.XmlDescription.DataLog.Stage
{
	[Serializable]
	public class StagePropertiesXmlDescription :GuidNameElement
	{
		public StagePropertiesXmlDescription() { }

		public StagePropertiesXmlDescription(SelroLia.DOCs.Data.Stages.Stage stage) : base(stage.Name,stage.Key.Guid) { }

		public StagePropertiesXmlDescription(ObjectStageGuidNameDescription stageDescription) : base(stageDescription.Name, stageDescription.Guid) { }
	}
}
