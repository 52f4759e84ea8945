/*
 * Migrates nomenclature links from cross-link rows into columns on the nomenclature table and on
 * the tables of the parameter groups its classes reference. It then moves per-class folder
 * settings into each class's Attributes XML and deletes the linked-objects parameter group. Run
 * first prepares integer columns with default 0. For each distinct referenced group, it fills a
 * TableId column from cross links, copies ids back into matching nomenclature rows, and finally
 * flags those groups as supporting nomenclature. Folder settings are read as XML from class group
 * settings and inserted as a DefaultNewObjectFolder element, and the linked-objects group is
 * deleted only after every query that filters by its id has run.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.ChangingData;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.Database.Structure;
using SelroLia.DOCs.DatabaseObjects;
using static SelroLia.DOCs.DatabaseObjects.Fields;
using SelroLia.DOCs.DatabaseObjects.Gateways;

namespace SelroLia.DOCs.DatabaseToolkit.Actions
{
    public class ConvertNomenclatureLinkAction : SetupAction
    {
        public ConvertNomenclatureLinkAction()
        {
        }

        protected override void Run(DatabaseSession session)
        {
            ParameterGroupsGateway parameterGroupsGateway = new ParameterGroupsGateway(session.Database, DefaultSession);
            ParameterGroup nomenclatureGroup = parameterGroupsGateway.GetParameterGroup(Common.SystemParameterGroups.Nomenclature, false, true);

            // With no nomenclature group there is nothing to convert, so the action ends before
            // changing any schema.
            if (nomenclatureGroup == null)
                return;

            ParameterGroup linkedObjects =
                parameterGroupsGateway.GetParameterGroup(new Guid("DE0FD52A-FDE1-4729-89C8-C812911D2C54"), false, true);
            // The linked-objects group is required because its id filters both the cross links and
            // the class group settings below, so its absence stops the run before any column is
            // touched.
            if (linkedObjects == null)
                throw new NullReferenceException("linkedObjects");

            // Each of the two nomenclature columns is defined as Int with default "0".
            var modifier1 = new ModifyFieldQueryBuilder(nomenclatureGroup.TableName,
                Common.SystemFields.RelatedObjectsGroupId.ToString(),
                ParameterTypeId.Int, session.Database);
            modifier1.DefaultValue = "0";
            modifier1.ExecuteNonQuery(false);

            var modifier2 = new ModifyFieldQueryBuilder(nomenclatureGroup.TableName,
                Common.SystemFields.RelatedObjectsTableName.ToString(),
                ParameterTypeId.Int, session.Database);
            modifier2.DefaultValue = "0";
            modifier2.ExecuteNonQuery(false);

            var refClasses = new ClassesGateway(parameterGroupsGateway).GetReferenceClasses(nomenclatureGroup.Key.Id, true).Classes;
            // Only classes with a positive ReferenceId point at a parameter group, and Distinct
            // makes each group's table be processed once; for example, ReferenceIds 7, 7 and 9
            // give the list [7, 9].
            List<int> nomenclatureParameterGroups = refClasses.OfType<NomenclatureClassObject>()
                .Where(c => c.ReferenceId > 0)
                .Select(c => c.ReferenceId)
                .Distinct()
                .ToList();

            var nomenclatureRefGroups = parameterGroupsGateway.GetParameterGroups(nomenclatureParameterGroups, false, true);

            foreach (ParameterGroup nomenclatureRefGroup in nomenclatureRefGroups)
            {
                // The previous builder is used only to format the table and column names, and the
                // builder for this group's TableId column then replaces modifier2 for the next
                // pass.
                var modifier01 = new ModifyFieldQueryBuilder(modifier2.Table(nomenclatureRefGroup),
                    modifier2.Field(Common.SystemFields.TableId),
                    ParameterTypeId.Int, session.Database);
                modifier01.DefaultValue = "0";
                modifier01.ExecuteNonQuery(false);
                modifier2 = modifier01;

                // Fills TableId on rows of this referenced group from cross links of the
                // linked-objects type whose destination table is this group and whose DestObjectId
                // matches the row Id; the link's ObjectId is stored as TableId.
                UpdateQueryBuilder moverel2nomref = UpdateQueryBuilder.Create(nomenclatureRefGroup, Database);
                moverel2nomref.FromTable = moverel2nomref.Table(SystemTables.CrossLinks, "cl");
                moverel2nomref.SetFieldValue(Common.SystemFields.TableId,
                    moverel2nomref.Field("cl", Fields.CrossLinks.ObjectId));

                moverel2nomref.Where.AddTerm("cl", Fields.CrossLinks.LinkTypeId, "=", linkedObjects.Key.Id);
                moverel2nomref.Where.AddTerm("cl", Fields.CrossLinks.DestTableName, "=", nomenclatureRefGroup.Key.Id);
                moverel2nomref.Where.AddTerm("cl", Fields.CrossLinks.DestObjectId, "=", string.Empty, Common.SystemFields.Id);

                moverel2nomref.ExecuteNonQuery(false);

                // Reverse direction: each nomenclature row whose Id equals a referenced row's
                // TableId receives that row's Id and ParameterGroupId, so this has to run after
                // TableId was filled above, or no rows would match.
                UpdateQueryBuilder main2modifierref = UpdateQueryBuilder.Create(nomenclatureGroup, Database);

                main2modifierref.FromTable = main2modifierref.Table(nomenclatureRefGroup.TableName, "ref");

                main2modifierref.SetFieldValue(Common.SystemFields.RelatedObjectsGroupId,
                    main2modifierref.Field("ref", Common.SystemFields.Id));

                main2modifierref.SetFieldValue(Common.SystemFields.RelatedObjectsTableName,
                    main2modifierref.Field("ref", Common.SystemFields.ParameterGroupId));


                main2modifierref.Where.AddTerm(main2modifierref.Table(nomenclatureGroup), Common.SystemFields.Id,
                    "=", "ref", Common.SystemFields.TableId);

                main2modifierref.ExecuteNonQuery(false);

                // Only the in-memory object is flagged here; the stored flag is set for all groups
                // by one update after the loop.
                nomenclatureRefGroup.SupportsNomenclature = true;
            }

            // A single update sets SupportsNomenclature to 1 for every group key collected from
            // the reference classes.
            UpdateQueryBuilder changeGroups = UpdateQueryBuilder.Create(SystemTables.ParameterGroups, Database);
            changeGroups.SetFieldValue(ParameterGroups.SupportsNomenclature, 1);
            changeGroups.Where.AddOneOfTerm(ParameterGroups.PK, nomenclatureParameterGroups);
            changeGroups.ExecuteNonQuery(false);

            Guid fullTypeGuid = new Guid("B03E8129-63D1-4410-9ADD-ED6D17C744D0");

            // Reads the class id and FullTypeSettings XML of settings rows stored under the
            // linked-objects group for the given class type.
            var query = SelectQueryBuilder.Create(SystemTables.ClassGroupSettings, Database);
            query.AddField(Fields.ClassGroupSettings.ObjectId);
            query.AddField(Fields.ClassGroupSettings.FullTypeSettings);

            query.Where.AddTerm(Fields.ClassGroupSettings.GroupId, "=", linkedObjects.Key.Id);
            query.Where.AddTerm(Fields.ClassGroupSettings.ClassType, "=", query.Escape(fullTypeGuid));

            // Ignoring comments, processing instructions and whitespace lets MoveToContent stop on
            // the root element.
            XmlReaderSettings readerSettings = new XmlReaderSettings();
            readerSettings.IgnoreComments = true;
            readerSettings.IgnoreProcessingInstructions = true;
            readerSettings.IgnoreWhitespace = true;

            XmlWriterSettings writerSettings = new XmlWriterSettings();
            writerSettings.Encoding = System.Text.Encoding.UTF8;
            writerSettings.Indent = true;
            writerSettings.OmitXmlDeclaration = true;

            // Classes are indexed by id for lookup, and refClasses is cleared and reused to
            // collect only the classes whose Attributes change; ToDictionary throws if two classes
            // share an id.
            var nomRefClasses = refClasses.ToDictionary(c => c.Key.Id);
            refClasses.Clear();

            using (var reader = query.ExecuteReader())
            {
                while (reader.Read())
                {
                    int classId = reader.GetInt32(0);

                    // Settings for classes not referenced by the nomenclature group are skipped.
                    if (!nomRefClasses.TryGetValue(classId, out var classObject))
                        continue;

                    var oldValues = reader.GetString(1);

                    if (oldValues.Length == 0)
                        continue;

                    try
                    {
                        string defaultFolder = null;
                        bool createUserSubfolder = false;

                        using (StringReader stringReader = new StringReader(oldValues))
                        using (XmlReader xmlReader = XmlReader.Create(stringReader, readerSettings))
                        {
                            xmlReader.MoveToContent();
                            // Only a root named NomenclatureClassAdditionalSettings supplies
                            // values, and CreateUserSubfolder counts only when it equals
                            // bool.TrueString, "True", by ordinal comparison.
                            if (xmlReader.Name == "NomenclatureClassAdditionalSettings")
                            {
                                defaultFolder = xmlReader.GetAttribute("DefaultFolder");
                                createUserSubfolder = xmlReader.GetAttribute("CreateUserSubfolder") == bool.TrueString;
                            }
                        }

                        // With neither a folder nor the subfolder flag, the class Attributes stay
                        // unchanged.
                        if (string.IsNullOrEmpty(defaultFolder) && !createUserSubfolder)
                            continue;

                        // Empty or self-closed attribute XML is rewritten with explicit open and
                        // close tags so that a closing tag exists to insert before.
                        if (string.IsNullOrEmpty(classObject.Attributes) || classObject.Attributes == "<Attributes />")
                            classObject.Attributes = string.Format("<Attributes></Attributes>");

                        int index = classObject.Attributes.IndexOf("</Attributes>");

                        // The new element goes right before the closing tag, and a missing
                        // "</Attributes>" (index -1) leaves the class untouched; for
                        // "<Attributes></Attributes>" the index is 12, giving
                        // "<Attributes><DefaultNewObjectFolder…/></Attributes>".
                        if (index > 0)
                        {
                            StringBuilder newValuesBuilder = new StringBuilder();
                            using (XmlWriter writer = XmlWriter.Create(newValuesBuilder, writerSettings))
                            {

                                // The flag is written as an attribute and the folder as element
                                // text, and OmitXmlDeclaration keeps the output an insertable
                                // fragment.
                                writer.WriteStartElement("DefaultNewObjectFolder");

                                if (createUserSubfolder)
                                    writer.WriteAttributeString("CreateUserSubfolder", bool.TrueString);

                                if (!string.IsNullOrEmpty(defaultFolder))
                                    writer.WriteValue(defaultFolder);
                                
                                writer.WriteEndElement();
                            }

                            classObject.Attributes = classObject.Attributes.Insert(index, newValuesBuilder.ToString());

                            refClasses.Add(classObject);
                        }
                    }
                    catch (Exception ex)
                    {
                        // A malformed settings row is logged and skipped, so the remaining classes
                        // are still converted.
                        ToolkitLogger.NLog.Error(ex);
                        Trace.WriteLine(ex.Message);
                    }
                }
            }

            // Each changed class is saved with its own update keyed by its id, writing the escaped
            // Attributes text.
            foreach (var classObject in refClasses)
            {
                var updateQuery = UpdateQueryBuilder.Create(SystemTables.Classes, Database);
                updateQuery.SetFieldValue(Classes.Attributes, updateQuery.Escape(classObject.Attributes));
                updateQuery.Where.AddTerm(Classes.Id, "=", classObject.Key.Id);
                updateQuery.ExecuteNonQuery(false);
            }

            // Deletion comes last because the cross-link updates and the settings query above
            // filter by this group's id.
            parameterGroupsGateway.DeleteParameterGroup(linkedObjects.Key.Id, true);
        }

        /// <summary>
        /// Reports the action as not visible.
        /// </summary>
        public override bool Visible
        {
            get
            {
                return false;
            }
        }
    }
}
