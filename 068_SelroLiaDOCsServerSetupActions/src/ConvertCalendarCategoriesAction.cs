/*
 * Rewrites the XML value of the calendar settings record in the Settings table into a newer
 * layout. Run reads every row whose Key equals one fixed Guid, passes each Value through
 * GetNewXmlString and keeps the result in a Guid-keyed dictionary. It then writes each entry back
 * and sets ParentBinaryKey to 0. The conversion copies the old document node by node, drops two
 * predefined event categories and some setting children, normalises each setting's Type attribute
 * and hands its data to a parser that fills the new setting element.
 */
namespace SelroLia.DOCs.ServerSetup.Actions
{
    using System.Collections.Generic;
    using System.Data.Common;
    using System.IO;
    using System.Text;
    using System.Xml;

    using SelroLia.DOCs.Database;
    using SelroLia.DOCs.Database.ChangingData;
    using SelroLia.DOCs.Database.Select;
    using SelroLia.DOCs.DatabaseObjects;
    using SelroLia.DOCs.DatabaseObjects.Add;
    using static SelroLia.DOCs.DatabaseObjects.Fields;

    using ParserBase = SelroLia.DOCs.ServerSetup.Actions.Convert.Parsers.ParserBase;
    using ReferenceSettingParser = SelroLia.DOCs.ServerSetup.Actions.Convert.Parsers.ReferenceSettingParser;
    using ReminderSettingParser = SelroLia.DOCs.ServerSetup.Actions.Convert.Parsers.ReminderSettingParser;
    using MailFolderSettingParser = SelroLia.DOCs.ServerSetup.Actions.Convert.Parsers.MailFolderSettingParser;
    using OldReferenceSettingParser = SelroLia.DOCs.ServerSetup.Actions.Convert.Parsers.OldReferenceSettingParser;
    using ResourceStrings = SelroLia.DOCs.ServerResources.Strings;

    /// <remarks>
    /// Конвертирует записи с настройками учетных записей почтового календаря.
    /// </remarks>
    public class ConvertCalendarCategoriesAction : SetupAction
    {
        #region Приватные поля

        // Columns of the older Settings table this step converts.
        private const string _fieldKey = "Key";
        private const string _fieldParentBinaryKey = "ParentBinaryKey";
        private const string _fieldValue = "Value";

        /// <summary>
        /// Element and type names used in the settings XML. The three setting type names also serve
        /// as the normalised values of the Type attribute.
        /// </summary>
        private const string _calendarReminderSetting = "CalendarReminderSetting";
        private const string _calendarSettingDescription = "CalendarSettingDescription";
        private const string _calendarMailFolderSetting = "CalendarMailFolderSetting";
        private const string _calendarCategoryDescription = "CalendarCategoryDescription";
        /// <summary>
        /// Category names whose CalendarCategoryDescription elements are dropped during conversion.
        /// </summary>
        private const string _events = "События";
        private const string _publicEvents = "Общие события";

        private const string _calendarReferenceSetting = "CalendarReferenceSetting";
        private const string _typeAttribute = "Type";
        private const string _dataAttribute = "Data";

        #endregion

        #region Методы

        /// <summary>
        /// Конвертирует записи настроек календаря в таблице настроек.
        /// </summary>
        /// <param name="session">Сессия операции.</param>
        protected override void Run(DatabaseSession session)
        {
            Dictionary<global::System.Guid, string> dictionary = new Dictionary<global::System.Guid, string>();
            ProcessDataFromSelectQuery(GetSQueryFromSettingsTable(), dictionary);
            UpdateSettingsTableFromDictionary(dictionary);
        }

        /// <summary>
        /// Заполняет словарь, с данными из базы.
        /// </summary>
        /// <param name="selectQueryBuilder">Построитель запроса.</param>
        /// <param name="dictionary">Словарь, куда записывать данные.</param>
        private void ProcessDataFromSelectQuery(SelectQueryBuilder selectQueryBuilder, Dictionary<global::System.Guid, string> dictionary)
        {
            // The key is read from the first column and the XML value from the fourth, which
            // relies on the column order returned by AddAllFields. If a key repeats, the last
            // converted value is kept.
            using (DbDataReader reader = selectQueryBuilder.ExecuteReader())
            {
                while (reader.Read())
                {
                    global::System.Guid key = reader.GetGuid(0);
                    string value = GetNewXmlString(reader.GetString(3));
                    dictionary[key] = value;
                }
            }
        }

        /// <summary>
        /// Обновляет таблицу новыми данными.
        /// </summary>
        /// <param name="dictionary">Словарь, из которого брать данные для обновления таблицы.</param>
        private void UpdateSettingsTableFromDictionary(Dictionary<global::System.Guid, string> dictionary)
        {
            foreach (KeyValuePair<global::System.Guid, string> item in dictionary)
            {
                // Issues one update per dictionary entry, matched on Key, with the new XML escaped
                // as a value.
                UpdateQueryBuilder updateQueryBuilder = UpdateQueryBuilder.Create(SystemTables.Settings, Database);

                updateQueryBuilder.SetFieldValue(updateQueryBuilder.Field(_fieldParentBinaryKey), 0);
                updateQueryBuilder.SetFieldValue(updateQueryBuilder.Field(_fieldValue), updateQueryBuilder.Escape(item.Value));
                updateQueryBuilder.Where.AddTerm(Database.Naming.GetFieldName(_fieldKey), "=", updateQueryBuilder.Escape(item.Key));

                updateQueryBuilder.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Составляет SQL - запрос для выборки данных из таблицы для дальнейшей сборки из них XML документа.
        /// </summary>
        /// <returns>Составленный SQL - запрос для выборки данных из таблицы для XML.</returns>
        private SelectQueryBuilder GetSQueryFromSettingsTable()
        {
            SelectQueryBuilder selectQueryBuilder = SelectQueryBuilder.Create(SystemTables.Settings, Database);

            selectQueryBuilder.AddAllFields();
            // Only rows with this fixed Key are selected, so a database without that record is
            // left unchanged.
            selectQueryBuilder.Where.AddTerm(Database.Naming.GetFieldName(_fieldKey), "=", Database.Escape(new global::System.Guid("{77B669EE-59DA-45A6-AB1C-DB67F78D8B7B}")));

            return selectQueryBuilder;
        }

        /// <summary>
        /// Опрашивает текущий элемент xml для заполнения нового элемента и переходит к его вложенным ветвям.
        /// </summary>
        /// <param name="oldElement">Текущий узел старого документа.</param>
        /// <param name="newElement">Новый узел нового документа, в который будет производиться копирование старого.</param>
        /// <param name="newXmlDocument">XML документ, в котором создаются все элементы новой версии стурктуры данных.
        /// Служит для создания новых узлов в паре с помощью которых можно изменять xml документ.</param>
        private void CreateNewDocumentRecursive(XmlNode oldElement, XmlNode newElement, XmlDocument newXmlDocument)
        {
            // Each child is copied shallowly, with its attributes but without its children, and
            // this method then recurses into it. A skipped child therefore drops its whole
            // subtree.
            foreach (XmlNode oldChild in oldElement.ChildNodes)
            {
                if (oldChild.Name == _calendarCategoryDescription)
                {
                    string textInsert = oldChild.Attributes["Text"].Value;

                    if (textInsert == _events || textInsert == _publicEvents)
                    {
                        continue;
                    }
                }

                // Id, Reference and RootReferenceObject children directly under a setting
                // description are not carried over.
                if (oldChild.ParentNode != null
                    && oldChild.ParentNode.Name == _calendarSettingDescription
                    && (oldChild.Name == "Id" || oldChild.Name == "Reference" || oldChild.Name == "RootReferenceObject"))
                {
                    continue;
                }

                XmlNode newChild = newXmlDocument.ImportNode(oldChild, false);

                if (newChild.Name == _calendarSettingDescription)
                {
                    ParserBase oldTypeParser = null;

                    string settingType = newChild.Attributes[_typeAttribute]?.Value;

                    // Type is matched by substring in the order reference, reminder, mail folder,
                    // and is replaced by the bare name. A missing Type is treated as a reference
                    // setting. Example: a Type containing "CalendarReminderSetting" plus other
                    // text becomes exactly "CalendarReminderSetting" and gets
                    // ReminderSettingParser.
                    if (settingType == null || settingType.Contains(_calendarReferenceSetting))
                    {
                        if (settingType == null)
                            newChild.Attributes.Append(newXmlDocument.CreateAttribute(_typeAttribute));
                        newChild.Attributes[_typeAttribute].Value = _calendarReferenceSetting;
                        oldTypeParser = new ReferenceSettingParser();
                    }
                    else if (settingType.Contains(_calendarReminderSetting))
                    {
                        newChild.Attributes[_typeAttribute].Value = _calendarReminderSetting;
                        oldTypeParser = new ReminderSettingParser();
                    }
                    else if (settingType.Contains(_calendarMailFolderSetting))
                    {
                        newChild.Attributes[_typeAttribute].Value = _calendarMailFolderSetting;
                        oldTypeParser = new MailFolderSettingParser();
                    }

                    // If a Data attribute exists, its value is parsed by the type's parser and the
                    // attribute is removed from the copy. If it does not, the whole old element is
                    // parsed by OldReferenceSettingParser, whatever its Type.
                    string value = newChild?.Attributes[_dataAttribute]?.Value;

                    if (value == null)
                    {
                        value = oldChild.OuterXml;
                        oldTypeParser = new OldReferenceSettingParser();
                    }
                    else
                    {
                        XmlAttribute dataAttribute = newChild.Attributes[_dataAttribute];
                        newChild.Attributes.Remove(dataAttribute);
                    }

                    // Reached only when Data is present and Type matched none of the three names.
                    if (oldTypeParser == null)
                    {
                        throw new global::System.InvalidOperationException("It is impossible to create parser for XML settings");
                    }

                    // The parser output fills the new setting element before the recursive call
                    // below copies its remaining children into it.
                    oldTypeParser.Parse(value).FillElement(newChild, newXmlDocument);
                }

                newElement.AppendChild(newChild);

                CreateNewDocumentRecursive(oldChild, newChild, newXmlDocument);
            }
        }

        /// <summary>
        /// Получает строку с обновленной XML записью.
        /// </summary>
        /// <param name="oldXmlString">Строка с XML записью, формат которой следует обновить.</param>
        /// <returns>Строка с обновленной XML записью.</returns>
        private string GetNewXmlString(string oldXmlString)
        {
            // Builds a fresh document from a shallow copy of the old root, fills it recursively
            // and serialises it indented, without an XML declaration.
            XmlDocument oldXmlDocument = new XmlDocument();
            oldXmlDocument.LoadXml(oldXmlString);

            XmlDocument newXmlDocument = new XmlDocument();
            XmlElement newDocumentElement = (XmlElement)newXmlDocument.ImportNode(oldXmlDocument.DocumentElement, false);

            CreateNewDocumentRecursive(oldXmlDocument.DocumentElement, newDocumentElement, newXmlDocument);
            newXmlDocument.AppendChild(newDocumentElement);

            string resultValue;

            using (Utf8StringWriter stringWriter = new Utf8StringWriter())
            {
                using (XmlWriter xmlWriter =
                    XmlWriter.Create(stringWriter, new XmlWriterSettings { OmitXmlDeclaration = true, Indent = true }))
                {
                    newXmlDocument.Save(xmlWriter);
                }

                resultValue = stringWriter.ToString();
            }

            return resultValue;
        }

        #endregion

        #region Общедоступные свойства

        /// <summary> Имя действия. </summary>
        public override string ActionComment { get { return ResourceStrings.Texts.ConvertCalendarCategoriesAction; } }

        #endregion

        /// <summary>
        /// Вложенный класс, который работает со строками в кодировке utf-8.
        /// </summary>
        private sealed class Utf8StringWriter : StringWriter
        {
            /// <summary>
            /// StringWriter reports UTF-16 by default. This override makes it report UTF-8 to the
            /// XmlWriter instead.
            /// </summary>
            public override Encoding Encoding => Encoding.UTF8;
        }
    }
}
