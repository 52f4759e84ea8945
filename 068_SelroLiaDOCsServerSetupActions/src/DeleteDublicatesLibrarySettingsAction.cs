/*
 * Cleans up duplicated library settings in five steps that Run calls in a fixed order. The steps
 * remove library records and usage rules tied to standard products, collapse duplicated
 * underdetermined parameters in two groups, and drop extra udc link groups between the NSI
 * classifier and standard products. Each step loads its group through one shared
 * ParameterGroupsGateway and returns early when that group is absent, so a missing group skips
 * only that step. Records are found with distinct select queries and deleted by ID through
 * ReferenceGateway.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Data.Search;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.ChangingData;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.Database.Terms;
using SelroLia.DOCs.Database.Caches;
using SelroLia.DOCs.DatabaseObjects;
using SelroLia.DOCs.DatabaseObjects.Gateways;
using SelroLia.DOCs.DatabaseObjects.Import;
using static SelroLia.DOCs.DatabaseObjects.Fields;
using SelroLia.DOCs.ServerResources.Strings;


namespace SelroLia.DOCs.ServerSetup.Actions
{
	internal class DeleteDublicatesLibrarySettingsAction : SetupAction
	{
		protected override void Run(DatabaseSession session)
		{
			var parameterGroupsGateway = new ParameterGroupsGateway(Database, DefaultSession);
			DeleteLibrary(parameterGroupsGateway);
			DeleteLibraryElementsUsageRules(parameterGroupsGateway);
			DeleteParameterDublicate(parameterGroupsGateway, SystemParameterGroups.StandartPruducts, Guids.STI.UnderdeterminedParam);
			DeleteParameterDublicate(parameterGroupsGateway, SystemParameterGroups.Nomenclature, Guids.Nomenclature.UnderdeterminedParam);
			DeleteLinkDublicate(parameterGroupsGateway);
		}



		/// <summary>
		/// Finds library records whose library parameter holds the standard products group guid,
		/// except the record named by the library delivery object guid, and deletes them by ID. An
		/// empty result deletes nothing.
		/// </summary>
		private void DeleteLibrary(ParameterGroupsGateway groupsGateway)
		{
			ParameterGroup desctiptionsParameterGroup = groupsGateway.GetParameterGroup(SystemParameterGroups.Libraries, true, false, true);
			if (desctiptionsParameterGroup is null)
			{
				return;
			}
			var libraryParam = desctiptionsParameterGroup.Parameters.Find(Guids.Library.LibraryParam);
			var selectQueryBuilder = SelectQueryBuilder.Create(desctiptionsParameterGroup, Database);
			selectQueryBuilder.AddField(SystemFields.ID);
			selectQueryBuilder.Where.AddTerm(libraryParam, OperationType.Equal, selectQueryBuilder.Escape(SystemParameterGroups.StandartPruducts));
			selectQueryBuilder.Where.AddTerm(SystemFields.Name, OperationType.NotEqual, selectQueryBuilder.Escape(Guids.Library.DeliveryObject));

			var deletedIds = selectQueryBuilder.Distinct().Get<List<int>>();
			if (deletedIds.Count == 0)
			{
				return;
			}
			ReferenceGateway referenceGateway = new ReferenceGateway(Database, DefaultSession, desctiptionsParameterGroup.Key.Id);
			referenceGateway.DeleteRecords(deletedIds);
		}
		private void DeleteLibraryElementsUsageRules(ParameterGroupsGateway groupsGateway)
		{
			// Local helper that collects distinct LinkIds from the usage rule link group whose
			// MasterID is one of the given rule IDs, then deletes the records with those IDs from
			// the master data bindings group.
			void DeleteDataBindings(ParameterGroupsGateway gateway, List<int> masterIds)
			{
				var selectQueryBuilder = SelectQueryBuilder.Create(gateway.GetParameterGroup(Guids.LibraryElementsUsageRules.UsageRuleLink, true, false, true), Database);
				selectQueryBuilder.AddField(SystemFields.LinkId);
				// The IDs are joined into a literal list, so rule IDs 3 and 7 become "(3, 7)". The
				// caller passes only a non-empty list, so the parentheses are never empty.
				selectQueryBuilder.Where.AddTerm(LinkSystemFields.MasterID, OperationType.IsOneOf, $"({string.Join(", ", masterIds)})");
				var linksids = selectQueryBuilder.Distinct().Get<List<int>>();
				if (linksids.Count == 0)
				{
					return;
				}
				ParameterGroup dataBindings = gateway.GetParameterGroup(SystemParameterGroups.MasterDataBindings, true);
				ReferenceGateway referenceGateway = new ReferenceGateway(Database, DefaultSession, dataBindings.Key.Id);
				referenceGateway.DeleteRecords(linksids);

			}
			// Selects usage rules that link the standard products library to the nomenclature
			// target, leaving out the rule named by the usage rules delivery object guid.
			ParameterGroup desctiptionsParameterGroup = groupsGateway.GetParameterGroup(SystemParameterGroups.LibraryElementsUsageRules, true, false, true);
			if (desctiptionsParameterGroup is null)
			{
				return;
			}
			var libraryreferenceParam = desctiptionsParameterGroup.Parameters.Find(Guids.LibraryElementsUsageRules.LibraryReferenceParam);
			var targetreferenceParam = desctiptionsParameterGroup.Parameters.Find(Guids.LibraryElementsUsageRules.TargetReferenceParam);
			var selectQueryBuilder = SelectQueryBuilder.Create(desctiptionsParameterGroup, Database);
			selectQueryBuilder.AddField(SystemFields.ID);
			selectQueryBuilder.Where.AddTerm(libraryreferenceParam, OperationType.Equal, selectQueryBuilder.Escape(SystemParameterGroups.StandartPruducts));
			selectQueryBuilder.Where.AddTerm(targetreferenceParam, OperationType.Equal, selectQueryBuilder.Escape(SystemParameterGroups.Nomenclature));
			selectQueryBuilder.Where.AddTerm(SystemFields.Name, OperationType.NotEqual, selectQueryBuilder.Escape(Guids.LibraryElementsUsageRules.DeliveryObject));

			var deletedIds = selectQueryBuilder.Distinct().Get<List<int>>();
			if (deletedIds.Count == 0)
			{
				return;
			}
			ReferenceGateway referenceGateway = new ReferenceGateway(Database, DefaultSession, desctiptionsParameterGroup.Key.Id);
			// Data bindings reached through the rules' links are removed first, then the rule
			// records themselves; both steps use the same ID list.
			DeleteDataBindings(groupsGateway, deletedIds);
			referenceGateway.DeleteRecords(deletedIds);
		}

		/// <summary>
		/// Keeps one underdetermined parameter per group. Every parameter whose field name contains
		/// "UnderdeterminedParam" is a candidate, and the one whose guid matches
		/// underdeterminedParamGuid is kept. For example, with fields "UnderdeterminedParam" and
		/// "UnderdeterminedParam_1", where the guid belongs to the second, the first is deleted and
		/// the second is renamed to "UnderdeterminedParam".
		/// </summary>
		private void DeleteParameterDublicate(ParameterGroupsGateway groupsGateway, Guid parameterGroupGuid, Guid underdeterminedParamGuid) 
		{
			ParameterGroup desctiptionsParameterGroup = groupsGateway.GetParameterGroup(parameterGroupGuid, true, false, true);
			if (desctiptionsParameterGroup is null)
			{
				return;
			}
			List<ParameterInfo> deletedParams = desctiptionsParameterGroup.Parameters.FindAll(pi => pi.FieldName.Contains(_underdeterminedParamTableName));
			ParameterInfo defaultParameterInfo = deletedParams.Find(pi => pi.Key.Guid == underdeterminedParamGuid);
			// If no candidate has the guid, Find returns null and nothing is removed, because the
			// FindAll predicate already rules out null entries; every candidate is then deleted.
			deletedParams.Remove(defaultParameterInfo);
			if (deletedParams.Count == 0)
			{
				return;
			}
			// The group's reference is made inactive before its parameters change, and is made
			// active again only after the kept parameter is saved.
			groupsGateway.SetReferenceActivityStatus(desctiptionsParameterGroup, null, false);
			var gateway = new ParametersGateway(Database, DefaultSession);
			foreach (var parameterInfo in deletedParams)
			{
				gateway.DeleteParameterInfo(parameterInfo.Key.Id);
			}
			if(defaultParameterInfo is null)
			{
				return;
			}
			// Renaming comes after the deletions, so the base field name is no longer held by a
			// removed duplicate when the kept parameter takes it.
			defaultParameterInfo.FieldName = _underdeterminedParamTableName;
			gateway.SaveParameterInfo(defaultParameterInfo);
			groupsGateway.SetReferenceActivityStatus(desctiptionsParameterGroup, null, true);
		}
		/// <summary>
		/// Deletes extra link groups with the NSI classifier as master and standard products as
		/// slave. These are groups with hierarchy type None whose table name matches "udc_link_%",
		/// except the DeliveryUnderdeterminedSTILink group. Each group is reloaded by guid and
		/// deleted through the gateway.
		/// </summary>
		private void DeleteLinkDublicate(ParameterGroupsGateway gateway)
		{
			ParameterGroup masterGroup = gateway.GetParameterGroup(SystemParameterGroups.NSIClassifier, true, false, true);
			ParameterGroup detailGroup = gateway.GetParameterGroup(SystemParameterGroups.StandartPruducts, true, false, true);
			if (masterGroup is null || detailGroup is null)
			{
				return;
			}
			var selectQuery = SelectQueryBuilder.Create(SystemTables.ParameterGroups, Database);
			selectQuery.AddField(ParameterGroups.Guid);
			selectQuery.Where.AddTerm(ParameterGroups.MasterGroupID, OperationType.Equal, masterGroup.Key.Id);
			selectQuery.Where.AddTerm(ParameterGroups.SlaveGroupID, OperationType.Equal, detailGroup.Key.Id);
			selectQuery.Where.AddTerm(ParameterGroups.HierarchyType, OperationType.Equal, (int)ParameterGroupHierarchyType.None);
			selectQuery.Where.AddTerm(ParameterGroups.Guid, OperationType.NotEqual, selectQuery.Escape(Guids.NSI.DeliveryUnderdeterminedSTILink));
			selectQuery.Where.AddTerm(ParameterGroups.TableName, OperationType.Like, selectQuery.Escape(_udcLinkTableName));
			var deletedIds = selectQuery.Distinct().Get<List<Guid>>();
			foreach (var guid in deletedIds)
			{
				ParameterGroup group = gateway.GetParameterGroup(guid, true, false, true);
				gateway.DeleteParameterGroup(group, true);
			}
		}
		/// <summary>
		/// Fixed guids of the parameters, records and groups that the cleanup steps match against,
		/// grouped by area.
		/// </summary>
		private static class Guids
		{
			public static class Library
			{
				public static readonly Guid LibraryParam = new Guid("f48ff251-ca36-4c62-9969-1d49d6d2be7a");

				public static readonly Guid DeliveryObject = new Guid("4d527152-0563-4c80-a5d6-2a76f69fda1c");
			}
			public static class LibraryElementsUsageRules
			{
				public static readonly Guid LibraryReferenceParam = new Guid("428ed38a-ca05-46c5-8a52-91705a33a967");

				public static readonly Guid TargetReferenceParam = new Guid("924096cb-3db9-47d2-b866-5f6eef79e727");

				public static readonly Guid UsageRuleLink = new Guid("e9edf390-87c8-498a-ab09-4e42c7b738b7");
				
				public static readonly Guid DeliveryObject = new Guid("c327a844-364e-4f9c-a831-d32a4c93b38b");

			}
			public static class STI
			{
				public static readonly Guid UnderdeterminedParam = new Guid("00c8b229-1e7e-4ad6-8ab8-607e22b5b563");
			}
			public static class Nomenclature
			{
				public static readonly Guid UnderdeterminedParam = new Guid("e478c84f-7300-4b9b-8950-0eecdb0668eb");
			}
			public static class NSI
			{
				public static Guid DeliveryUnderdeterminedSTILink = new Guid("9d4b8a83-14a0-4dea-a02b-50a008240398");
			}
		}
		/// <summary>
		/// Serves both as the substring that marks candidate parameters and as the field name given
		/// to the kept one.
		/// </summary>
		private readonly string _underdeterminedParamTableName = "UnderdeterminedParam";
		/// <summary>
		/// LIKE pattern in which % matches any suffix.
		/// </summary>
		private readonly string _udcLinkTableName = "udc_link_%";
	}
}
