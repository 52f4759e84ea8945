/*
 * Registers a default scheduler setting during setup. Run first inserts a name row of interface
 * type into the setting parameter names table and reads back its identity. It then inserts a
 * settings row whose Data is an XML document built by GenerateXml and whose InterfaceID is that
 * identity. The order matters because the second insert needs the id returned by the first.
 * GenerateXml builds three CalendarCategoryDescription entries, each with an Id child element and
 * a Settings child that holds one CalendarSettingDescription. The base Run is called last.
 */
using SelroLia.DOCs.Database.ChangingData;
using SelroLia.DOCs.DatabaseObjects;
using static SelroLia.DOCs.DatabaseObjects.Fields;
using SelroLia.DOCs.ServerResources;
using Strings = SelroLia.DOCs.ServerResources.Strings;

namespace SelroLia.DOCs.ServerSetup.Actions
{
    public class AddSchedulerDefaultSettingsAction : SetupAction
    {
        protected override void Run(SelroLia.DOCs.Database.DatabaseSession session)
        {
            var builder = InsertQueryBuilder.Create(SystemTables.SettingParameterNames, this.Database);
            // With ReturnIdentity on, ExecuteInt below yields the identity of the inserted row;
            // the settings insert needs that value as its InterfaceID.
            builder.ReturnIdentity = true;

            // The name literal written here must stay the same as the one repeated in the
            // exception message below, or the message will report a different name from the one
            // inserted.
            builder.SetFieldValue(SettingParameterNames.Name, builder.Escape("CalendarCategories_AllUsersOnly", 255));
            builder.SetFieldValue(SettingParameterNames.Type, this.Database.Escape((int) SettingParameterNameType.Interface));

            // nameId is the only link between the two inserts; nothing else ties the settings row
            // to the name row.
            var nameId = builder.ExecuteInt();
            // A zero or negative id is treated as a failed insert. Throwing here keeps the
            // settings row from being written with an unusable InterfaceID.
            if (nameId <= 0) throw new System.InvalidOperationException(string.Format("Name '{0}' of type {1} not added in SettingParameterNames", "CalendarCategories_AllUsersOnly", (int) SettingParameterNameType.Interface));

            // UserID, GroupID and ObjectID are written as 0. The Guid is new on every run, so a
            // repeated run inserts both a further name row and a further settings row.
            InsertQueryBuilder.Create(SystemTables.Settings, Database)
                .SetFieldValue(Settings.Guid, Database.Escape(System.Guid.NewGuid()))
                .SetFieldValue(Settings.UserID, 0)
                .SetFieldValue(Settings.GroupID, 0)
                .SetFieldValue(Settings.ObjectID, 0)
                .SetFieldValue(Settings.Data, Database.Escape(GenerateXml()))
                .SetFieldValue(Settings.InterfaceID, Database.Escape(nameId))
                .ExecuteNonQuery();

            // Reached only when both inserts succeed, because any exception above skips it.
            base.Run(session);
        }

        public override bool Visible => false;
        public override string ActionComment => Strings.Texts.AddSchedulerDefaultSettingsAction;

        /// <summary>
        /// Builds an element tree that is created by doc but never appended to it, and returns the
        /// element's OuterXml. The result therefore starts at CalendarCategories and carries no XML
        /// declaration.
        /// </summary>
        private static string GenerateXml()
        {
            var doc = new System.Xml.XmlDocument();
            var categories = doc.CreateElement("CalendarCategories");
            var category = doc.CreateElement("CalendarCategoryDescription");
            // Display texts are read from resource strings while setup runs, and the resulting
            // text is stored in the XML as it is then.
            category.SetAttribute("Text", Strings.Texts.Tasks);
            categories.AppendChild(category);
            var id = doc.CreateElement("Id");
            // Category ids are stored as the text of an Id child element, while each setting's id
            // below is an attribute.
            id.InnerText = "357828ce-e334-4aff-b9d6-73f4f123af19";
            category.AppendChild(id);
            var description = doc.CreateElement("Settings");
            category.AppendChild(description);
            var calendarSettingDescription = doc.CreateElement("CalendarSettingDescription");
            // The name is two resource texts joined by a colon. If Mail were "M" and TaskBodyText
            // "T", the attribute would be "M:T".
            calendarSettingDescription.SetAttribute("Name", Strings.Texts.Mail + ":" + Strings.Texts.TaskBodyText);
            calendarSettingDescription.SetAttribute("Type", "CalendarMailFolderSetting");
            calendarSettingDescription.SetAttribute("Id", "9b713eb4-d396-44ca-b515-bb0c7e767033");
            calendarSettingDescription.SetAttribute("Color", "-8768");
            calendarSettingDescription.SetAttribute("AllDay", "1");
            calendarSettingDescription.SetAttribute("MailAccountGuid", "de7e295e-303d-43b2-8486-f39da3d4eee0");
            calendarSettingDescription.SetAttribute("MailFolderGuid", "c4a07480-0c48-4439-ac04-37158b99aed2");
            // All attribute values are strings. Flags appear both as "1" (AllDay) and as "true"
            // (IsTaskFolder), and each stays in the form written here.
            calendarSettingDescription.SetAttribute("IsTaskFolder", "true");
            calendarSettingDescription.SetAttribute("StartTimeParameter", "StartDate");
            calendarSettingDescription.SetAttribute("EndTimeParameter", "EndDate");
            calendarSettingDescription.SetAttribute("HeaderParameter", "Subject");
            description.AppendChild(calendarSettingDescription);

            // category, id and description are reassigned to fresh elements. The earlier ones are
            // already appended, so the reuse does not alter them.
            category = doc.CreateElement("CalendarCategoryDescription");
            category.SetAttribute("Text", Strings.Texts.Reminders);
            categories.AppendChild(category);
            id = doc.CreateElement("Id");
            id.InnerText = "5ae336d4-e004-4afc-ab71-98b1aaa43faa";
            category.AppendChild(id);
            description = doc.CreateElement("Settings");
            category.AppendChild(description);
            calendarSettingDescription = doc.CreateElement("CalendarSettingDescription");
            calendarSettingDescription.SetAttribute("Name", Strings.Texts.Reminders);
            calendarSettingDescription.SetAttribute("Type", "CalendarReminderSetting");
            calendarSettingDescription.SetAttribute("Id", "32c3b3b6-ebe0-4eba-abe9-182bc9fb420d");
            calendarSettingDescription.SetAttribute("Color", "-4128852");
            calendarSettingDescription.SetAttribute("AllDay", "1");
            description.AppendChild(calendarSettingDescription);

            category = doc.CreateElement("CalendarCategoryDescription");
            // This category text also joins two resource texts with a colon, in the same form as
            // the Name attribute above.
            category.SetAttribute("Text", Strings.Texts.Reference + ":" + Strings.Texts.Assignments);
            categories.AppendChild(category);
            id = doc.CreateElement("Id");
            id.InnerText = "181b68dc-4cf3-4ff4-9d0f-2936f86c4cfb";
            category.AppendChild(id);
            description = doc.CreateElement("Settings");
            category.AppendChild(description);
            calendarSettingDescription = doc.CreateElement("CalendarSettingDescription");
            // This setting reuses the first category's Name text but has Type
            // CalendarReferenceSetting and a Reference attribute.
            calendarSettingDescription.SetAttribute("Name", Strings.Texts.Mail + ":" + Strings.Texts.TaskBodyText);
            calendarSettingDescription.SetAttribute("Type", "CalendarReferenceSetting");
            calendarSettingDescription.SetAttribute("Id", "ecb06a7d-2695-4807-88ab-f6c4c75cb6bf");
            calendarSettingDescription.SetAttribute("Color", "-1376320");
            calendarSettingDescription.SetAttribute("AllDay", "1");
            calendarSettingDescription.SetAttribute("Reference", "23b96dac-400b-44cd-b7f0-36512062db01");
            // Reference-based settings name their parameters in a "[reference].[field]" bracket
            // form whose first part equals the Reference attribute value. The first category
            // instead uses plain names such as StartDate.
            calendarSettingDescription.SetAttribute("StartTimeParameter", "[23b96dac-400b-44cd-b7f0-36512062db01].[f7b027e7-c3ec-485f-8d3b-4d4ad9dbdca5]");
            calendarSettingDescription.SetAttribute("EndTimeParameter", "[23b96dac-400b-44cd-b7f0-36512062db01].[1d00a251-4a07-4495-98fd-fad17e59c58e]");
            calendarSettingDescription.SetAttribute("HeaderParameter", "[23b96dac-400b-44cd-b7f0-36512062db01].[4b890b76-6478-4476-a928-d9e738615d57]");
            calendarSettingDescription.SetAttribute("CommentParameter", "[23b96dac-400b-44cd-b7f0-36512062db01].[3e6639ab-1905-4743-83ff-c0fc956ba293]");
            description.AppendChild(calendarSettingDescription);

            // Only the categories subtree is returned, since doc itself stays empty.
            return categories.OuterXml;
        }
    }
}
