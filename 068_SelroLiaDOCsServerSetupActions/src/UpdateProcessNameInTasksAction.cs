/*
 * Fills in missing ProcessName and StateName attributes in stored process mail task data. It reads
 * every MailTaskParameters row with non-empty ExtendedData into a queue, then parses each row as
 * XML. For a ProcessMailData root lacking a name, it looks up the name by the matching Guid
 * attribute in the process or state parameter group, caching each result. Only changed documents
 * are serialized and written back under a row lock; rows that fail to parse are left untouched. If
 * either group or its default parameter is missing, nothing is changed.
 */
namespace SelroLia.DOCs.ServerSetup.Actions
{
	using Common;
	using Data;
	using Database;
	using Database.ChangingData;
	using Database.Select;
	using DatabaseObjects;
	using static DatabaseObjects.Fields;
	using DatabaseObjects.Gateways;
	using System;
	using System.Collections.Generic;
	using System.Data;
	using System.IO;
	using System.Text;
	using System.Xml;

	public class UpdateProcessNameInTasksAction : SetupAction
	{
		public UpdateProcessNameInTasksAction()
		{
		}

		protected override void Run(Database.DatabaseSession session)
		{
            ParameterGroupsGateway gateway = new ParameterGroupsGateway(this.Database, this.DefaultSession);
            ParameterGroup processParameterGroup = gateway.GetParameterGroup(new Guid("e0c70b3c-bee1-4321-87b0-c44f3d8b5f68"), true, true, true, true);
            ParameterGroup stateParameterGroup = gateway.GetParameterGroup(new Guid("de0cdb34-aee3-459a-bf97-74094270cef9"), true, true, true, true);

            if (processParameterGroup == null || stateParameterGroup == null)
                return;
                
            // The default parameter of each group is the column read later as the process or state
            // name.
            ParameterInfo processParameterInfo = processParameterGroup.Parameters.Find(processParameterGroup.DefaultParameterId);
            ParameterInfo stateParameterInfo = stateParameterGroup.Parameters.Find(stateParameterGroup.DefaultParameterId);

            if (processParameterInfo == null || stateParameterInfo == null)
                return;

            var query = SelectQueryBuilder.Create(SystemTables.MailTaskParameters, this.Database);
            query.AddField(MailTaskParameters.PK);

            // The converted column is aliased back to ExtendedData, and the reader reads it by
            // ordinal 1 in both branches.
            if (this.Database.DatabaseServer == DatabaseServerType.SqlServer)
            {
                // В MSSQL параметр Data имеет тип NTEXT, поэтому его нельзя сравнивать со строкой
                query.AddField("", $"CONVERT(NVARCHAR(Max), {Field(SystemTables.MailTaskParameters, MailTaskParameters.ExtendedData)})",
                    DatabaseEntityNameCreator.Alias(SystemTables.MailTaskParameters.ToString(), MailTaskParameters.ExtendedData));
            }
            else
            {
                // В других СУБД данные с типом TEXT можно сравнивать со строкой
                query.AddField(MailTaskParameters.ExtendedData);
            }

            // In SQL, NULL <> '' is not true, so both NULL and empty data are excluded and
            // GetString(1) never meets a null value.
            query.Where.AddTerm(MailTaskParameters.ExtendedData, "<>", query.Escape(string.Empty));

            // All rows are buffered first so the reader is closed before any lookup or update
            // query runs against the database.
            Queue<KeyValuePair<int, string>> mailData = new Queue<KeyValuePair<int, string>>();

            using( IDataReader reader = query.ExecuteReader() )
            {
                while( reader.Read() )
                {
                    mailData.Enqueue(new KeyValuePair<int, string> (reader.GetInt32(0), reader.GetString(1) ) );
                }
            }

            // One cache serves both process and state lookups, keyed only by Guid. Null results
            // are cached too, so an unknown guid is queried once and written as an empty name.
            Dictionary<Guid, string> processStoredParameters = new Dictionary<Guid, string>(mailData.Count * 2);
            // A single builder is reused for every serialized document and cleared before each
            // use.
            StringBuilder builder = new StringBuilder();

            while( mailData.Count > 0 )
            {
                var kvp = mailData.Dequeue();

                // Malformed XML ends processing of this row only: that row keeps its stored text
                // and the loop moves to the next one.
                try
                {
                    // Если информация будет искажена то XmlException
                    
                    var document = new XmlDocument() {XmlResolver = null};

                    using( var stringReader = new StringReader(kvp.Value) )
                    using( var xmlReader = XmlReader.Create(stringReader, new XmlReaderSettings {XmlResolver = null}) )
                    {
                        document.Load(xmlReader);
                    }

                    // Documents with any other root element are skipped without an update.
                    if( document.DocumentElement.Name != ("ProcessMailData") )
                        continue;

                    bool updated = false;

                    // Existing names are never overwritten, so a rerun finds nothing to add for
                    // rows already processed.
                    if( document.DocumentElement.Attributes.GetNamedItem("ProcessName") == null )
                    {
                        var value = document.DocumentElement.Attributes.GetNamedItem("ProcessGuid");
                        // A missing or malformed ProcessGuid leaves the attribute absent and the
                        // row unchanged, unless the state part below adds a name.
                        if(value != null && Guid.TryParse(value.Value, out Guid guid))
                        {
                            String processName;
                            if( !processStoredParameters.TryGetValue(guid, out processName) )
                            {
                                // The outer query variable is reused. The lookup takes one row
                                // matching the guid with Version 1.
                                query = SelectQueryBuilder.Create(processParameterGroup, this.Database);
                                query.Top = 1;
                                query.AddField(processParameterInfo);
                                query.Where.AddTerm(SystemFields.Guid, "=", query.Escape(guid));
                                query.Where.AddTerm(SystemFields.Version, "=", 1);

                                processName = query.ExecuteScalar<string>();

                                processStoredParameters.Add(guid, processName);
                            }

                            // The new attribute is appended after existing ones, with an empty
                            // value when no name was found.
                            document.DocumentElement.Attributes.Append(document.CreateAttribute("ProcessName")).Value = processName ?? String.Empty;
                            updated = true;
                        }
                    }

                    if( document.DocumentElement.Attributes.GetNamedItem("StateName") == null )
                    {
                        var value = document.DocumentElement.Attributes.GetNamedItem("StateGuid");
                        // Same steps as for the process, against the state parameter group.
                        if(value != null && Guid.TryParse(value.Value, out Guid guid))
                        {
                            String stateName;
                            if( !processStoredParameters.TryGetValue(guid, out stateName) )
                            {
                                query = SelectQueryBuilder.Create(stateParameterGroup, this.Database);
                                query.Top = 1;
                                query.AddField(stateParameterInfo);
                                query.Where.AddTerm(SystemFields.Guid, "=", query.Escape(guid));
                                query.Where.AddTerm(SystemFields.Version, "=", 1);

                                stateName = query.ExecuteScalar<string>();

                                processStoredParameters.Add(guid, stateName);
                            }

                            document.DocumentElement.Attributes.Append(document.CreateAttribute("StateName")).Value = stateName ?? String.Empty;
                            updated = true;
                        }
                    }

                    if( updated )
                    {
                        builder.Clear();

                        // Only the root element is written, with no XML declaration and with
                        // indentation, so the stored text is reformatted and loses any declaration
                        // it had.
                        using( var stringWriter = new StringWriter(builder) )
                        using( var xmlWriter = XmlWriter.Create(stringWriter, new XmlWriterSettings { OmitXmlDeclaration = true, Indent = true } ) )
                        {
                            document.DocumentElement.WriteTo(xmlWriter);
                        }

                        // Each changed row is updated separately under a row lock, matched by its
                        // primary key.
                        var updateQuery = UpdateQueryBuilder
                            .Create(SystemTables.MailTaskParameters, this.Database)
                            .UpdateWithRowLock();

                        updateQuery.SetFieldValue(MailTaskParameters.ExtendedData, updateQuery.Escape(builder.ToString()));
                        updateQuery.Where.AddTerm(MailTaskParameters.PK, "=", kvp.Key);

                        updateQuery.ExecuteNonQuery();
                    }
                }
                catch(XmlException)
                {
                }
            }
		}

		public override bool Visible { get { return false; } }

		public override String ActionComment => ServerResources.Strings.Texts.UpdateProcessNameInTasksAction;
	}
}
