/*
 * Writes a mail folder's settings as XML attributes. The base class writes the shared attributes
 * and the calculated-parameter child elements first, and this class then adds the account and
 * folder guids, the task-folder flag and the names of the time, header, comment and all-day
 * fields.
 */
using System.Xml;

namespace SelroLia.DOCs.ServerSetup.Actions.Convert.Entities
{
	internal class MailFolderSetting : SettingWithCalcParametersAndFilter
	{
		public string Account { get; set; }

		public string Folder { get; set; }

		public string IsTaskFolder { get; set; }

		public string StartTimeField { get; set; }

		public string EndTimeField { get; set; }

		public string HeaderField { get; set; }

		public string CommentField { get; set; }

		public string AllDayField { get; set; }

		public override void FillElement(XmlNode newXmlElement, XmlDocument xmlDoc)
		{
			// Run first so that the base null checks happen before anything is appended.
			base.FillElement(newXmlElement, xmlDoc);

			// The property names differ from the attribute names: Account becomes MailAccountGuid,
			// and each ...Field property becomes ...Parameter.
			AddNewAttribute(xmlDoc, newXmlElement, "MailAccountGuid", Account);
			AddNewAttribute(xmlDoc, newXmlElement, "MailFolderGuid", Folder);
			AddNewAttribute(xmlDoc, newXmlElement, "IsTaskFolder", IsTaskFolder);
			AddNewAttribute(xmlDoc, newXmlElement, "StartTimeParameter", StartTimeField);
			AddNewAttribute(xmlDoc, newXmlElement, "EndTimeParameter", EndTimeField);
			AddNewAttribute(xmlDoc, newXmlElement, "HeaderParameter", HeaderField);
			AddNewAttribute(xmlDoc, newXmlElement, "CommentParameter", CommentField);
			AddNewAttribute(xmlDoc, newXmlElement, "AllDayParameter", AllDayField);
		}
	}
}
