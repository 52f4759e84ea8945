/*
 * Reads, saves and deletes application rows in the Applications system table, together with their
 * links in AppConfigurations. GetApplications loads the application rows and filters them by the
 * session's client configuration unless the caller is an administrator and
 * AccessRightsChecksAdmins is false. It then attaches each application's linked configuration
 * Guids from a second query. SaveApplication inserts or updates one application by Guid and
 * rewrites its configuration links inside one DatabaseSession, committing at the end. A Guid.Empty
 * link stands for a row with no client configuration. DeleteApplication removes the application
 * row by Guid.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

using SelroLia.DOCs.Data;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.ChangingData;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.Database.Terms;

using Fields = SelroLia.DOCs.DatabaseObjects.Fields;

namespace SelroLia.DOCs.DatabaseObjects.Gateways
{
	public class ApplicationsGateway : Gateway
	{
		public ApplicationsGateway(DatabaseGateway database, ClientSessionData session) : base(database, session)
		{
		}

		public ApplicationsGateway(Gateway gateway) : base(gateway)
		{
		}

		public List<ApplicationDataObject> GetApplications()
		{
			SelectQueryBuilder applicationsQuery = SelectQueryBuilder.Create<SystemTables>(SystemTables.Applications, Database);

			// The seven fields are added by casting 0 to 6 to the field enum. ReadAppData reads
			// columns by position (0 as the int key, then a Guid, Name, Description, a bool, a
			// Guid and the use type), so the enum's first seven members must stay in that order.
			for (int i = 0; i < 7; i++)
			{
				applicationsQuery.AddField((Fields.Applications)i);
			}

			// Keyed by application PK so the configuration rows below can be matched to their
			// application. The returned list comes out in PK order.
			SortedList<int, ApplicationDataObject> applications = new SortedList<int, ApplicationDataObject>();
			using (new DatabaseSession(Database))
			{
				if (!Session.Access.IsAdministrator || AccessGateway.AccessRightsChecksAdmins)
				{
					SelectQueryBuilder configurationsQuery = SelectQueryBuilder.Create<SystemTables>(SystemTables.AppConfigurations, Database);
					configurationsQuery.AddField(Fields.AppConfigurations.AppID);
					// The subquery yields the AppIDs linked to the session's configuration. A null
					// ClientConfId counts as 0, so links stored without a configuration match a
					// session whose ConfigurationId is 0.
					configurationsQuery.Where.AddTerm(SysFunc.IsNull(Field(Fields.AppConfigurations.ClientConfId), "0"), "=", Session.ConfigurationId);
					TermBlock typeTermBlock = applicationsQuery.Where.AddBlockInversed();

					// Keeps DeniedForConfigurationList applications that are not linked to the
					// session configuration.
					TermBlock defaultTypeTermBlock = typeTermBlock.AddBlockInversed();
					defaultTypeTermBlock.AddTerm(Fields.Applications.ConfigurationUseType, "=", (int)ConfigurationUseType.DeniedForConfigurationList);
					defaultTypeTermBlock.AddOneOfTerm(Fields.Applications.PK, configurationsQuery).Not = true;

					// Keeps AllowedOnlyForConfigurationList applications that are linked to the
					// session configuration.
					TermBlock forSelectedTypeTermBlock = typeTermBlock.AddBlockInversed();
					forSelectedTypeTermBlock.AddTerm(Fields.Applications.ConfigurationUseType, "=", (int)ConfigurationUseType.AllowedOnlyForConfigurationList);
					forSelectedTypeTermBlock.AddOneOfTerm(Fields.Applications.PK, configurationsQuery);
				}
				using (var dataReader = applicationsQuery.ExecuteReader())
				{
					while (dataReader.Read())
					{
						applications.Add(dataReader.GetInt32(0), ReadAppData(dataReader));
					}
				}

				// Reads every AppConfigurations row. The left join leaves the Guid null when a row
				// has no matching client configuration.
				SelectQueryBuilder acQuery = SelectQueryBuilder.Create<SystemTables>(SystemTables.AppConfigurations, "aC", Database);
				acQuery.AddField("aC", Fields.AppConfigurations.AppID);
				acQuery.AddField("cC", Fields.ClientConfigurations.Guid);
				acQuery.AddJoin(SystemTables.ClientConfigurations, "cC", SelroLia.DOCs.Database.Select.JoinType.LeftOuter).On.AddTerm("aC", Fields.AppConfigurations.ClientConfId, "=", "cC", Fields.ClientConfigurations.PK);
				using (var dataReader = acQuery.ExecuteReader())
				{
					while (dataReader.Read())
					{
						// Rows for applications filtered out above are not in the list and are
						// skipped.
						if (applications.TryGetValue(dataReader.GetInt32(0), out ApplicationDataObject applicationData))
						{
							// A null Guid becomes Guid.Empty, the same value SaveApplication
							// treats as the link without a client configuration.
							Guid conf = dataReader.GetGuidNullableAsEmpty(1);
							applicationData.Configurations.Add(conf);
						}
					}
				}
			}

			return applications.Values.ToList();
		}

		public void SaveApplication(ApplicationDataObject applicationDataObject)
		{
			using (DatabaseSession transaction = new DatabaseSession(Database))
			{
				// An empty Guid marks a new application. A non-empty Guid whose row is not found
				// (ExecuteInt returns 0 or less) is also inserted, and it keeps the caller's Guid.
				bool isNew = applicationDataObject.Guid == Guid.Empty;
				int appId = -1;

				if (!isNew)
				{
					SelectQueryBuilder selectQuery = SelectQueryBuilder.Create<SystemTables>(SystemTables.Applications, Database);
					selectQuery.AddField(Fields.Applications.PK);
					selectQuery.Where.AddTerm(Fields.Applications.Guid, "=", selectQuery.Escape(applicationDataObject.Guid));

					isNew = (appId = selectQuery.ExecuteInt(false)) <= 0;
				}
				else 
				{
					// The generated Guid is written back into the caller's object, so after the
					// call it identifies the stored row.
					applicationDataObject.Guid = Guid.NewGuid();
				}

				FieldValuesQueryBuilder objectQuery;
				if (isNew)
				{
					objectQuery = InsertQueryBuilder.Create<SystemTables>(SystemTables.Applications, Database);
					((InsertQueryBuilder)objectQuery).ReturnIdentity = true;
					objectQuery.SetFieldValue(Fields.Applications.Guid, objectQuery.Escape(applicationDataObject.Guid));
				}
				else
				{
					objectQuery = UpdateQueryBuilder.Create<SystemTables>(SystemTables.Applications, Database);
					objectQuery.Where.AddTerm(Fields.Applications.PK, "=", appId);
					// On update, existing links are removed and then rewritten from
					// Configurations. If Configurations is null or empty, the application ends up
					// with no links.
					DeleteQueryBuilder deleteCustomSettingsQuery = DeleteQueryBuilder.Create<SystemTables>(SystemTables.AppConfigurations, Database);
					deleteCustomSettingsQuery.Where.AddTerm(Fields.AppConfigurations.AppID, "=", appId);
					deleteCustomSettingsQuery.ExecuteNonQuery(false);
				}

				objectQuery.SetFieldValue(Fields.Applications.Name, objectQuery.Escape(applicationDataObject.Name));
				objectQuery.SetFieldValue(Fields.Applications.Description, objectQuery.Escape(applicationDataObject.Description));
				objectQuery.SetFieldValue(Fields.Applications.EventServiceApp, objectQuery.Escape(applicationDataObject.EventServiceApplication));
				objectQuery.SetFieldValue(Fields.Applications.FileObjectId, objectQuery.Escape(applicationDataObject.FileObjectId));
				objectQuery.SetFieldValue(Fields.Applications.ConfigurationUseType, objectQuery.Escape((int)applicationDataObject.ConfigurationUseType));
				if (isNew)
				{
					appId = objectQuery.ExecuteInt(false);
				}
				else
				{
					objectQuery.ExecuteNonQuery(false);
				}

				if (applicationDataObject.Configurations != null && applicationDataObject.Configurations.Count > 0)
				{
					// The set drops duplicate Guids. For example, {Empty, A, A} produces one link
					// without a configuration and one link to A.
					HashSet<Guid> configurations = new HashSet<Guid>(applicationDataObject.Configurations);
					if (configurations.Contains(Guid.Empty))
					{
						// Inserts a link with only AppID set and ClientConfId left out, which is
						// read back as Guid.Empty.
						InsertQueryBuilder defaultAppConfigurationsQuery = InsertQueryBuilder.Create<SystemTables>(SystemTables.AppConfigurations, Database);
						defaultAppConfigurationsQuery.SetFieldValue(Fields.AppConfigurations.AppID, appId);
						defaultAppConfigurationsQuery.ExecuteNonQuery(false);

						configurations.Remove(Guid.Empty);
					}
					if (configurations.Count > 0)
					{
						// The insert-select creates one link for each ClientConfigurations row
						// whose Guid is in the set. Guids with no matching row add nothing.
						InsertSelectQueryBuilder appConfigurationsQuery = InsertSelectQueryBuilder.Create(
							Table(SystemTables.AppConfigurations),
							Table(SystemTables.ClientConfigurations),
							Database
						);
						appConfigurationsQuery.SetFieldValue(Fields.AppConfigurations.AppID, appConfigurationsQuery.Escape(appId));
						appConfigurationsQuery.SetFieldValue(Fields.AppConfigurations.ClientConfId, Fields.ClientConfigurations.PK);
						appConfigurationsQuery.Where.AddOneOfTerm(Fields.ClientConfigurations.Guid, configurations);
						appConfigurationsQuery.ExecuteNonQuery(false);
					}
				}

				// Commit is reached only when every step above completed without throwing.
				transaction.Commit();
			}
		}

		public void DeleteApplication(ApplicationDataObject applicationDataObject)
		{
			using (DatabaseSession transaction = new DatabaseSession(Database))
			{

				// Deletes the Applications row matching the Guid. A Guid that matches no row
				// deletes nothing.
				DeleteQueryBuilder deleteCustomSettingsQuery = DeleteQueryBuilder.Create<SystemTables>(SystemTables.Applications, Database);
				deleteCustomSettingsQuery.Where.AddTerm(Fields.Applications.Guid, "=", deleteCustomSettingsQuery.Escape(applicationDataObject.Guid));
				deleteCustomSettingsQuery.ExecuteNonQuery(false);

				transaction.Commit();
			}
		}

		/// <summary>
		/// Maps one reader row by column position, so it depends on the field order built in
		/// GetApplications. Column 0, the PK, is read there as the list key.
		/// </summary>
		private static ApplicationDataObject ReadAppData(System.Data.Common.DbDataReader reader)
		{
			return new ApplicationDataObject
			{
				Guid = reader.GetGuid(1),
				Name = reader.GetString(2),
				Description = reader.GetString(3),
				EventServiceApplication = reader.GetBoolean(4),
				FileObjectId = reader.GetGuid(5),
				ConfigurationUseType = (ConfigurationUseType)reader.GetInt32(6),
			};
		}
	}
}
