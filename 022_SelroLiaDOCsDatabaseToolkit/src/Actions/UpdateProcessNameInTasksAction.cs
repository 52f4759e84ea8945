/*
 * Adds ProcessName and StateName attributes to ProcessMailData XML kept in mail task parameters,
 * looking names up by ProcessGuid and StateGuid. Both name groups are found by fixed ids, and
 * their default parameters hold the names. All rows are read first, then each document is parsed,
 * filled in and written back only when it changed, with found names cached by Guid.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.IO;
using System.Text;
using System.Xml;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.ChangingData;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.Database.Terms;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.DatabaseObjects;
using static SelroLia.DOCs.DatabaseObjects.Fields;
using SelroLia.DOCs.DatabaseObjects.Gateways;

namespace SelroLia.DOCs.DatabaseToolkit.Actions
{
	public class UpdateProcessNameInTasksAction : SetupAction
	{
		public UpdateProcessNameInTasksAction()
		{

		}

		protected override void Run(DatabaseSession session)
		{
			var gateway = new ParameterGroupsGateway(Database, DefaultSession);
			var processNames = gateway.GetParameterGroup(new Guid("e0c70b3c-bee1-4321-87b0-c44f3d8b5f68"), true, true);
			var stateNames = gateway.GetParameterGroup(new Guid("de0cdb34-aee3-459a-bf97-74094270cef9"), true, true);

			// When either group or its default parameter is absent, the action does nothing.
			if (processNames == null || stateNames == null)
				return;

			var processNameParameter = processNames.Parameters.Find(processNames.DefaultParameterId);
			var stateNameParameter = stateNames.Parameters.Find(stateNames.DefaultParameterId);
			if (processNameParameter == null || stateNameParameter == null)
				return;

			var query = SelectQueryBuilder.Create(SystemTables.MailTaskParameters, Database);
			query.AddField(MailTaskParameters.PK);

			// On SQL Server the column is converted to NVARCHAR(MAX) and aliased back to its own
			// name, so the reader gets it as a string.
			if (Database.DatabaseServer == DatabaseServerType.SqlServer)
				query.AddField("", string.Format("CONVERT(NVARCHAR(Max), {0})", Field(SystemTables.MailTaskParameters, MailTaskParameters.ExtendedData)), Alias(SystemTables.MailTaskParameters.ToString(), MailTaskParameters.ExtendedData));
			else
				query.AddField(MailTaskParameters.ExtendedData);

			query.Where.AddTerm(MailTaskParameters.ExtendedData, "<>", query.Escape(string.Empty));

			// Rows are queued so the reader is closed before the lookups and updates reuse the
			// database.
			Queue<KeyValuePair<int, string>> list = new Queue<KeyValuePair<int, string>>();

			using (DbDataReader reader = query.ExecuteReader())
			{
				while (reader.Read())
				{
					list.Enqueue(new KeyValuePair<int, string>(reader.GetInt32(0), reader.GetString(1)));
				}
			}

			// One cache serves both lookups and also stores null results, so a Guid with no name
			// is queried only once.
			var cache = new Dictionary<Guid, string>(list.Count * 2);

			while (list.Count > 0)
			{
				var item = list.Dequeue();
				// A row whose text is not valid XML raises XmlException, which is swallowed, and
				// the loop goes on to the next row.
				try
				{
					XmlDocument document = new XmlDocument();
					document.LoadXml(item.Value);

					// Other root elements are left untouched; continue leaves the try and takes
					// the next row.
					if (document.DocumentElement.Name != "ProcessMailData")
						continue;

					bool changed = false;
					// An existing ProcessName is kept; the attribute is added only when missing
					// and ProcessGuid parses as a Guid.
					if (document.DocumentElement.Attributes.GetNamedItem("ProcessName") == null)
					{
						var guidAttribute = document.DocumentElement.Attributes.GetNamedItem("ProcessGuid");
						Guid guid;
						if (guidAttribute != null && Guid.TryParse(guidAttribute.Value, out guid))
						{
							string name;
							if (!cache.TryGetValue(guid, out name))
							{
								query = SelectQueryBuilder.Create(processNames, Database);
								query.Top = 1;
								query.AddField(processNameParameter);
								// The name comes from the first row with that id and ObjectState
								// 1.
								query.Where.AddTerm(SystemFields.Id, "=", query.Escape(guid));
								query.Where.AddTerm(SystemFields.ObjectState, "=", 1);
								name = query.ExecuteScalar<string>();

								cache.Add(guid, name);
							}

							// A name that was not found is stored as an empty attribute, so a
							// later run sees it present and skips the lookup.
							document.DocumentElement.Attributes.Append(document.CreateAttribute("ProcessName")).Value = name ?? string.Empty;
							changed = true;
						}
					}

					// StateName follows the same rules as ProcessName, using StateGuid and the
					// state names group.
					if (document.DocumentElement.Attributes.GetNamedItem("StateName") == null)
					{
						var guidAttribute = document.DocumentElement.Attributes.GetNamedItem("StateGuid");
						Guid guid;
						if (guidAttribute != null && Guid.TryParse(guidAttribute.Value, out guid))
						{
							string name;
							if (!cache.TryGetValue(guid, out name))
							{
								query = SelectQueryBuilder.Create(stateNames, Database);
								query.Top = 1;
								query.AddField(stateNameParameter);
								query.Where.AddTerm(SystemFields.Id, "=", query.Escape(guid));
								query.Where.AddTerm(SystemFields.ObjectState, "=", 1);
								name = query.ExecuteScalar<string>();

								cache.Add(guid, name);
							}

							document.DocumentElement.Attributes.Append(document.CreateAttribute("StateName")).Value = name ?? string.Empty;
							changed = true;
						}
					}

					if (changed)
					{
						StringBuilder builder = new StringBuilder();
						// Only the root element is written, indented and without an XML
						// declaration, and that text replaces the stored value.
						using (var writer = XmlWriter.Create(builder, new XmlWriterSettings() { OmitXmlDeclaration = true, Indent = true }))
						{
							document.DocumentElement.WriteTo(writer);
						}

						var updateQuery = UpdateQueryBuilder.Create(SystemTables.MailTaskParameters, Database);
						updateQuery.SetFieldValue(MailTaskParameters.ExtendedData, updateQuery.Escape(builder.ToString()));
						updateQuery.Where.AddTerm(MailTaskParameters.PK, "=", item.Key);
						updateQuery.ExecuteNonQuery(false);
					}
				}
				catch (XmlException)
				{ }
			}
		}

		public override bool Visible { get { return false; } }
	}
}
