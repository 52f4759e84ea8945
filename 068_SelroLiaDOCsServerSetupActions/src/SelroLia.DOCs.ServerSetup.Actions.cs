#pragma warning disable 1591
#pragma warning disable 1573
#pragma warning disable 0108

namespace SelroLia.DOCs.ServerSetup.Actions
{
	using SelroLia.DOCs.DatabaseToolkit;
	using SelroLia.DOCs.DatabaseToolkit.SystemLogging;
	using System.Data;
	using System.Collections.Generic;
	using System.Linq;
	using SelroLia.DOCs.Database;
	using System;
	using System.Data.Common;
	using System.IO;
	using SelroLia.DOCs.Common;
	using SelroLia.DOCs.Data;
	using SelroLia.DOCs.DatabaseObjects.Gateways;
	using SelroLia.DOCs.Database.Caches;
	using SelroLia.DOCs.DatabaseObjects.Import;
	using SelroLia.DOCs.Database.Exceptions;
	using SelroLia.DOCs.DatabaseObjects;
	using SelroLia.DOCs.Database.ChangingData;
	using SelroLia.DOCs.Database.Terms;
	using NLog;
	using SelroLia.DOCs.ServerResources.Strings;
	using SelroLia.DOCs.Database.Select;
	using static SelroLia.DOCs.DatabaseObjects.Fields;


	/// <summary>
    /// Action на обновление Stages для системного справочника "Комплектующие изделия", а так же его связанных объектов.
    /// </summary>
    public class SynchNomenclatureObjectStagesAction : SetupAction
	{
		public SynchNomenclatureObjectStagesAction()
		{
		}

		protected override void Run(DatabaseSession session)
		{
			ParameterGroupsGateway parameterGroupsGateway = new ParameterGroupsGateway(session.Database, DefaultSession);

			ParameterGroup nomenclatureGroup = parameterGroupsGateway.GetParameterGroup(SystemParameterGroups.Nomenclature, true);

			if (nomenclatureGroup == null)
				return;

			// Unlike the nomenclature group, a missing linked-objects group is treated as an error
			// rather than a reason to skip.
			var linkedObjects = parameterGroupsGateway.GetParameterGroup(new Guid("DE0FD52A-FDE1-4729-89C8-C812911D2C54"), true);

			if (linkedObjects == null)
				throw new NullReferenceException(nameof(linkedObjects));

			//Если таблица не обновлена до нужного состояния, то обновляем.
			if (!nomenclatureGroup.SupportsStages)
			{
				// The reference is switched off before SupportsStages is changed and switched back
				// on afterwards; the save happens only while the reference is inactive.
				parameterGroupsGateway.SetReferenceActivityStatus(
					nomenclatureGroup.Key.Id,
					false
				);

				// The group is re-read after each status change so the object saved and the one
				// used later carry the current database state rather than the copy loaded before
				// the switch.
				nomenclatureGroup = parameterGroupsGateway.GetParameterGroup(SystemParameterGroups.Nomenclature, true);

				nomenclatureGroup.SupportsStages = true;
				parameterGroupsGateway.SaveParameterGroup(nomenclatureGroup);

				parameterGroupsGateway.SetReferenceActivityStatus(
					nomenclatureGroup.Key.Id,
					true
				);

				nomenclatureGroup = parameterGroupsGateway.GetParameterGroup(SystemParameterGroups.Nomenclature, true);
			}

			var linkedClassIdFieldName = Field("LinkedClassID");

			// Distinct keeps a linked table that several nomenclature classes point to from
			// producing the same update more than once.
			var classesSelectQuery = SelectQueryBuilder.Create(SystemTables.Classes, "c", Database);
			classesSelectQuery.Distinct = true;

			classesSelectQuery.AddJoin(SystemTables.Classes, "linkedClass", JoinType.LeftOuter, false).On
				.AddTerm(
					"linkedClass",
					Classes.PK,
					"=",
					"c",
					linkedClassIdFieldName
				);

			classesSelectQuery.AddJoin(SystemTables.ParameterGroups, "linkedClassGroup", JoinType.LeftOuter, false).On
				.AddTerm(
					"linkedClassGroup",
					ParameterGroups.PK,
					"=",
					"linkedClass",
					Classes.GroupID
				);

			classesSelectQuery.AddField("linkedClassGroup", ParameterGroups.PK);
			classesSelectQuery.AddField("linkedClassGroup", ParameterGroups.TableName);

			classesSelectQuery.Where.AddTerm(
				"c",
				Classes.GroupID,
				"=",
				nomenclatureGroup.Key.Id
			);

			// Only linked classes whose group is a reference take part; other group kinds have no
			// Stages column to copy from.
			classesSelectQuery.Where.AddTerm(
				"linkedClassGroup",
				ParameterGroups.Type,
				"=",
				(int)ParameterGroupType.Reference
			);

			// OBJECT_ID(..., 'U') filters out groups whose table does not exist as a user table,
			// so no update below is built against a missing table.
			classesSelectQuery.Where.AddTerm(
				$"OBJECT_ID({classesSelectQuery.Field("linkedClassGroup", ParameterGroups.TableName)}, 'U')",
				"IS NOT",
				"NULL"
			);

			// Updates are collected first and run only after the reader is disposed, so no
			// statement is executed on the connection while the reader is still open.
			var updateQueries = new List<UpdateQueryBuilder>();

			using (DbDataReader reader = classesSelectQuery.ExecuteReader())
			{
				while (reader.Read())
				{
					// Column 1 is the linked group's table name and column 0 (read below) is its
					// Id, in the order the fields were added to the select.
					var tableName = reader.GetString(1);

					var updateQuery = UpdateQueryBuilder.Create(
						nomenclatureGroup,
						session.Database
					);

					updateQuery.FromTable = updateQuery.Table(tableName, "ref");

					updateQuery.SetFieldValue(
						SystemFields.Stages,
						updateQuery.Field("ref", SystemFields.Stages)
					);

					updateQuery.SetFieldValue(
						SystemFields.ModifyDate,
						classesSelectQuery.SysFunc.Now()
					);

					// The join to cross links is restricted to links from the nomenclature
					// reference to the linked-objects reference in this linked group, matched on
					// the nomenclature row's Id.
					var join = updateQuery.AddJoin(updateQuery.Table(SystemTables.CrossLinks, "c"), JoinType.LeftOuter);

					join.On
						.AddTerm(
							"c",
							CrossLinks.MasterGroupID,
							"=",
							nomenclatureGroup.Key.Id
						);
					join.On
						.AddTerm(
							"c",
							CrossLinks.SlaveGroupID,
							"=",
							linkedObjects.Key.Id
						);
					join.On
						.AddTerm(
							"c",
							CrossLinks.LinkID,
							"=",
							reader.GetInt32(0)
						);
					join.On
						.AddTerm(
							"c",
							CrossLinks.MasterID,
							"=",
							"ref",
							SystemFields.Id
						);

					// Each nomenclature row takes its Stages from the linked object's row, and its
					// ModifyDate is set to now.
					updateQuery.Where.AddTerm(
						updateQuery.Table(tableName),
						SystemFields.Id,
						"=",
						"c",
						CrossLinks.SlaveID
					);

					updateQueries.Add(updateQuery);
				}
			}

			if (updateQueries.Count > 0)
			{
				foreach (var updateQuery in updateQueries)
				{
					updateQuery.ExecuteNonQuery();
				}
			}
		}

		public override bool Visible => false;

		public override string ActionComment => Texts.SynchNomenclatureObjectStagesAction;
    }

	/// <summary>
	/// Action на включение параметра "Разрешить обновлять индекс перекрестной ссылки на ссылаемый объект" для главной группы поиска связанных файлов.
	/// </summary>
	public class TurnOnSwappedLinksAction : SetupAction
	{
		public TurnOnSwappedLinksAction()
		{
		}

		protected override void Run(DatabaseSession session)
		{
			// Only relation groups that are their own main group are changed, because the Id
			// column is compared with the MainGroup column.
			var query = UpdateQueryBuilder.Create(SystemTables.ParameterGroups, Database)
				.SetFieldValue("SwappedLinks", 3)
				.WithTerm(Database.Naming.GetFieldName(ParameterGroups.PK), "=", Database.Naming.GetFieldName("MainGroup"))
				.WithTerm(ParameterGroups.Type, "=", (int)ParameterGroupType.Link);

			query.QueryName = nameof(TurnOnSwappedLinksAction);
			using (new DatabaseSession(Database))
			{
				query.ExecuteNonQuery();
			}
		}

		public override bool Visible => false;

		public override string ActionComment => Texts.TurnOnSwappedLinksAction;
	}

	/// <summary>
	/// Undoes check-out for the objects listed per reference, together with the linked objects they
	/// point to.
	/// </summary>
	public class UndoCheckOutAction : SetupAction
	{
		private readonly List<UndoCheckOutInfo> _references;

		public UndoCheckOutAction(List<UndoCheckOutInfo> references)
		{
			_references = references;
		}

		protected override void Run(DatabaseSession session)
		{
			DesktopUndoCheckOutGateway gateway = new DesktopUndoCheckOutGateway(Database, DefaultSession);

			PacketOperationInfo packetOperationInfo = new PacketOperationInfo();

			foreach (var reference in _references)
			{
				// Objects.Add is keyed by reference Id, so two entries with the same ReferenceID
				// in the list would fail here.
				packetOperationInfo.Objects.Add(
					reference.ReferenceID,
					new HashSet<int>(
						reference.Objects.Select(o => o.Id)
					)
				);
				// Objects with LinkedObjectId of zero or below have no linked object and are not
				// added.
				foreach (var linkedObject in reference.Objects.Where(o => o.LinkedObjectId > 0))
				{
					packetOperationInfo.AddObject(
						linkedObject.LinkedGroupId,
						linkedObject.LinkedObjectId
					);
				}
			}

			gateway.UndoCheckOut(
				packetOperationInfo
			);
		}

		public override string ToString()
		{
			// With one reference the singular caption is used; otherwise all captions are joined
			// with ", ".
			if (_references.Count == 1)
			{
				return Texts.UndoCheckOutForReference + " " + _references[0].ReferenceCaption;
			}
			return $"{Texts.UndoCheckOutForReferences} {string.Join(", ", _references.Select(info => info.ReferenceCaption))}";
		}

		public override bool Visible => true;

		public override string ActionComment => Texts.UndoCheckOutAction;
	}

	/// <summary>
	/// Fills in the empty reference link in association parameters according to the file type.
	/// </summary>
	internal class UpdateAssociationParametersInApplicationsRelationsAction : SetupAction
	{
		private static readonly Guid _parametersAssociationReference = new Guid("45850a49-23eb-4002-acd1-a917fbd1bc3d");
		private static readonly Guid _fileReference = new Guid("a0fcd27d-e0f2-4c5a-bba3-8a452508e6b3");
		private static readonly Guid _espReference = new Guid("853d0f07-9632-42dd-bc7a-d91eae4b8e83");

		private static readonly Guid _referenceParameter = new Guid("061168e7-27aa-4812-a9d8-a983fecf413b");
		private static readonly Guid _docsParameterType = new Guid("84735c16-1d51-4d9f-9059-f5e218793814");

		protected override void Run(DatabaseSession session)
		{
			var gateway = new ParameterGroupsGateway(Database, DefaultSession);
			var group = gateway.GetParameterGroup(_parametersAssociationReference, true, true, true, true);
			if (group == null)
				return;
			var referenceParameter = group.Parameters.Find(_referenceParameter);
			var docsParameterType = group.Parameters.Find(_docsParameterType);
			// If either parameter is missing from the group, nothing is changed.
			if (referenceParameter == null || docsParameterType == null)
				return;

			// Для записей с FileType == 0 и пустой ссылкой на справочник проставляем справочник файлов.
			var fileQuery = UpdateQueryBuilder.Create(group, Database);
			fileQuery.SetFieldValue(Field(referenceParameter), fileQuery.Escape(_fileReference))
				.WithTerm(Field(docsParameterType), "=", 0)
				.WithTerm(Field(referenceParameter), "=", fileQuery.Escape(Guid.Empty));
			fileQuery.ExecuteNonQuery();

			// Для записей с FileType == 1 и пустой ссылкой на справочник проставляем идентификатор ЭСП.
			var espQuery = UpdateQueryBuilder.Create(group, Database);
			espQuery.SetFieldValue(Field(referenceParameter), espQuery.Escape(_espReference))
				.WithTerm(Field(docsParameterType), "=", 1)
				.WithTerm(Field(referenceParameter), "=", espQuery.Escape(Guid.Empty));
			espQuery.ExecuteNonQuery();
		}

		public override bool Visible => false;

		public override string ActionComment => Texts.UpdateAssociationParametersInApplicationsRelationsAction;
	}

	public class UpdateAsymmetricAndDesktopLinksPrimaryKeysAction : SetupAction
	{
		public UpdateAsymmetricAndDesktopLinksPrimaryKeysAction()
		{
		}

		protected override void Run(DatabaseSession session)
		{
			var gateway = new ParameterGroupsGateway(Database, DefaultSession);
			var relationGroups = gateway.GetParameterGroups(
				ParameterGroupType.Link, 
				0,
				false,
				true
			);
			// Only relation groups whose link table still has one of the asymmetric or desktop
			// primary key columns get their clustered index rebuilt.
			var relationGroupsToUpdate = relationGroups.Where(NeedUpdateIndex).ToList();

			foreach (var group in relationGroupsToUpdate)
			{
				// Each group runs in its own batch, so if one fails the groups before it have
				// already been rebuilt.
				var packet = new Batch(Database);
				ParameterGroupIndexesBuilder.BuildLinkClusteredIndex(Database, group, packet);
				packet.Execute();
			}
		}

		private bool NeedUpdateIndex(ParameterGroup group)
		{
			return TableColumnsExistCache.Instance.CheckColumnExists(Database, group.TableName, "AsymmetricAndDesktopLinkFilePrimaryKeyId", true) ||
				TableColumnsExistCache.Instance.CheckColumnExists(Database, group.TableName, "AsymmetricAndDesktopLinkXMLPrimaryKeyId", true) ||
				TableColumnsExistCache.Instance.CheckColumnExists(Database, group.TableName, "AsymmetricAndDesktopLinkSignaturesPrimaryKeyId", true);
		}

		public override bool Visible => false;

		public override string ActionComment => Texts.UpdateAsymmetricAndDesktopLinksPrimaryKeysAction;
	}

	public class UpdateCatalogFolderCustomIconFieldAction : SetupAction
	{
		public UpdateCatalogFolderCustomIconFieldAction()
		{
		}

		protected override void Run(DatabaseSession session)
		{
			// Every folder that has an icon name gets CustomIcon set to 1; folders without one
			// keep their current value.
			var query = UpdateQueryBuilder.Create(SystemTables.Catalogs, Database)
				.SetFieldValue(CatalogFolders.CustomIcon, 1)
				.WhenIsNotNull("IconName");

			query.ExecuteNonQuery();

			// The base Run is called after the update, so whatever it does runs only once
			// CustomIcon has been set.
			base.Run(session);
		}

		public override bool Visible => false;

		public override string ActionComment => Texts.UpdateCatalogFolderCustomIconFieldAction;
	}
}
